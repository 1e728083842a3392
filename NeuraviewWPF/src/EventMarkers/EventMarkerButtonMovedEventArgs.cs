/*
 * Carries a dragged event marker and its proposed horizontal offset; the button raises it on every
 * drag move, and again on release with the offset left unset at zero.
 */
using System.Windows;


using Cyriza;


namespace NeuraviewWPF.EventMarkers
{
    public class EventMarkerButtonMovedEventArgs : RoutedEventArgs
    {
        private NeuraviewEventMarker _eventMarker;
        private double _newXOffset;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EventMarkerButtonMovedEventArgs()
        {

        }

        public NeuraviewEventMarker EventMarker
        {
            get {
                return _eventMarker; 
            }
            set {
                _eventMarker = value;
            }
        }

        /// <summary>
        /// Drag start offset plus horizontal mouse travel, e.g. a marker at X 10 dragged 25 pixels
        /// right yields 35.
        /// </summary>
        public double NewXOffset
        {
            get
            {
                return _newXOffset;
            }
            set
            {
                _newXOffset = value;
            }
        }
    }
}
