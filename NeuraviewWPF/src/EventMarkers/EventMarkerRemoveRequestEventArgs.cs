/*
 * Carries the marker whose editor remove button was clicked, so the remove request handler knows
 * which marker it concerns; the button fills it in after closing its editor popup.
 */
using System.Windows;

using Cyriza;


namespace NeuraviewWPF.EventMarkers
{
    public class EventMarkerRemoveRequestEventArgs : RoutedEventArgs
    {
        private NeuraviewEventMarker _eventMarker;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EventMarkerRemoveRequestEventArgs()
        {

        }

        public NeuraviewEventMarker EventMarker
        {
            get
            {
                return _eventMarker;
            }
            set
            {
                _eventMarker = value;
            }
        }
    }
}
