/*
 * Wraps one event marker in a bar that shows an editor popup on hover and reports drags to
 * listeners rather than moving itself. Mouse enter hands the marker to the embedded editor and
 * opens the popup, while mouse leave starts a timer whose tick closes it once neither the mouse
 * nor keyboard focus is inside. Left button down records the start point and current horizontal
 * offset and captures the mouse. Each move then raises EventMarkerBarMoved with the proposed
 * offset, and button up raises EventMarkerMoveComplete. Editor remove and done events become a
 * remove request and a popup close.
 */
namespace NeuraviewWPF.EventMarkers
{
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Cyriza;

    /// <summary>
    /// Interaction logic for EventMarkerBar.xaml
    /// </summary>
    public partial class EventMarkerBar : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the interval of the hide timer, so the popup stays open for 250 ms after the
        /// mouse leaves and the pointer can cross into it.
        /// </summary>
        private const int EVENT_MARKER_EDITOR_CLOSE_DELAY = 250; //miliseconds

        private NeuraviewEventMarker _eventMarker = new NeuraviewEventMarker();
        public NeuraviewEventMarker EventMarker
        {
            get { return _eventMarker; }
            set 
            {
                // Reference comparison, so assigning the same marker again raises no change
                // notification.
                if (_eventMarker != value)
                {
                    _eventMarker = value;
                    
                    OnPropertyChanged("EventMarker");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region event marker editor stuff
        /// <summary>
        /// Fired when the bar has been moved by the user and needs to readjust it's position on the run slider
        /// </summary>
        public event EventMarkerBarMovedRoutedEventHandler EventMarkerBarMoved;

        public event EventMarkerBarMovedRoutedEventHandler EventMarkerMoveComplete;

        public event EventMarkerRemoveRequestRoutedEventHandler EventMarkerRemoveRequest;
        #endregion

        #region moving logic

        /// <summary>
        /// Drag state shared by the mouse handlers; button up and mouse leave both reset it to
        /// these starting values.
        /// </summary>
        bool _mouseLeftButtonDown = false;
        Point _dragStartPoint = new Point(0.0, 0.0);
        double _dragStartXOffset = 0.0;

        /// <summary>
        /// This timer runs to delay the closing of the editor popup when the mouse leaves
        /// </summary>
        private DispatcherTimer _mouseLeaveTimer = new DispatcherTimer();

        #endregion
        
        #region constructors
        /// <param name="eventMarkerSource">The event marker that we're wrapping meta-ui around</param>
        public EventMarkerBar(NeuraviewEventMarker eventMarkerSource)
        {
            this.InitializeComponent();
            this.EventMarker = eventMarkerSource;

            
            // The five-argument TimeSpan takes days, hours, minutes, seconds and milliseconds,
            // giving 0.25 seconds here.
            this._mouseLeaveTimer.Interval = new TimeSpan(0, 0, 0, 0, EVENT_MARKER_EDITOR_CLOSE_DELAY);
            this._mouseLeaveTimer.Tick += new EventHandler(closeTimer_Tick);
            
            // The bar only listens to the editor; removal is passed on as a request and done
            // editing closes the popup.
            this.EventEditor.RemoveButtonClicked += new RoutedEventHandler(EventEditor_RemoveButtonClicked);
            this.EventEditor.DoneEditingEventMarkerClicked += new RoutedEventHandler(EventEditor_DoneEditingEventMarkerClicked);
        }
        #endregion

        #region ui event handlers
        /// <summary>
        /// The editor raises this from its done toggle, its dummy button and when it unloads, so
        /// any of these closes the popup.
        /// </summary>
        private void EventEditor_DoneEditingEventMarkerClicked(object sender, RoutedEventArgs e)
        {
            this.EventMarkerEditorPopup.IsOpen = false;
        }

        private void EventEditor_RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            // The bar never removes itself; without a subscriber the remove button does nothing.
            if (this.EventMarkerRemoveRequest != null)
            {
                EventMarkerRemoveRequestEventArgs args = new EventMarkerRemoveRequestEventArgs();
                args.EventMarker = this.EventMarker;
                this.EventMarkerRemoveRequest(this, args);
            }
        }


        #region display timer
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            // Only _mouseLeaveTimer has this handler, so the cast holds.
            DispatcherTimer timer = (DispatcherTimer)sender;
            
            //only actually close (and stop the timer) if there's nothing focused in the editor
            if (this.EventMarkerEditorPopup.IsMouseOver || this.EventMarkerEditorPopup.IsKeyboardFocusWithin)
            {
                //if something is focused, restart the counter
                timer.Start();
            }
            else
            {
                // Disabling stops further ticks until mouse leave enables the timer again.
                timer.IsEnabled = false;
                this.EventMarkerEditorPopup.IsOpen = false;

                // Releases any capture still held on the rectangle when the popup closes.
                this.BarRectangle.ReleaseMouseCapture();
            }
        }
        #endregion

        #region dragging
        private void EventMarkerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._mouseLeftButtonDown = true;
            // Passing null measures against the window root, so the drag delta doesn't shift as
            // the bar itself is repositioned during the drag.
            this._dragStartPoint = e.GetPosition(null);

            // A RenderTransform that is not a TranslateTransform counts as a starting offset of 0.
            TranslateTransform xform = this.RenderTransform as TranslateTransform;

            if (xform != null)
            {
                this._dragStartXOffset = xform.X;
            }
            else
            {
                //assume we haven't moved anywhere
                this._dragStartXOffset = 0;
            }

            // Capturing keeps move and button up events coming to the bar even when the pointer
            // gets ahead of it.
            this.BarRectangle.CaptureMouse();
            e.Handled = true;

        }

        private void EventMarkerBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._mouseLeftButtonDown = false;
            this._dragStartXOffset = 0;
            this._dragStartPoint = new Point(0.0, 0.0);

            this.BarRectangle.ReleaseMouseCapture();

            // The editor reopens only if the pointer is still over the bar after the drop.
            if (this.IsMouseOver)
            {
                this.EventMarkerEditorPopup.ClearValue(Popup.IsOpenProperty);
                this.EventMarkerEditorPopup.IsOpen = true;
            }

            // Raised on every button up, including a click without any drag, and NewXOffset keeps
            // its default of 0 here.
            if (this.EventMarkerMoveComplete != null)
            {
                EventMarkerBarMovedEventArgs args = new EventMarkerBarMovedEventArgs();
                args.EventMarker = this.EventMarker;

                this.EventMarkerMoveComplete(this, args);
            }
        }

        private void EventMarkerBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._mouseLeftButtonDown)
            {
                //close the editor so we can move our little guy
                this.EventMarkerEditorPopup.IsOpen = false;

                Point currentPoint = e.GetPosition(null);

                EventMarkerBarMovedEventArgs args = new EventMarkerBarMovedEventArgs();
                args.EventMarker = this.EventMarker;
                // Start offset plus horizontal mouse travel; with a start offset of 40, a press at
                // x 100 and the pointer now at 130, the new offset is 40 + 30 = 70.
                args.NewXOffset = this._dragStartXOffset + (currentPoint.X - this._dragStartPoint.X);

                if (this.EventMarkerBarMoved != null)
                {
                    this.EventMarkerBarMoved(this, args);
                }

                e.Handled = true;
            }
        }
        #endregion

        #region mouse
        private void EventMarkerBar_MouseEnter(object sender, MouseEventArgs e)
        {
            NeuraviewEventMarker em = this.EventMarker;

            if (em != null)
            {
                // Only unlocked markers get the horizontal-resize cursor.
                if (!em.IsLocked)
                {
                    this.Cursor = Cursors.SizeWE;
                }

                // The editor rebinds its timestamp box so that box's conversion errors go to this
                // marker's callback.
                this.EventEditor.CurrentEventMarker = em;

                // Cancels a close that is pending from an earlier mouse leave, so moving back in
                // keeps the popup open.
                this._mouseLeaveTimer.IsEnabled = false;//stop the hide timer
                this.EventMarkerEditorPopup.IsOpen = true; //show the editor

                em.IsCurrent = true;
            }

        }

        private void EventMarkerBar_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            
            // Leaving the bar ends any drag in progress by clearing the drag state.
            this._mouseLeftButtonDown = false;
            this._dragStartXOffset = 0;
            this._dragStartPoint = new Point(0.0, 0.0);

            // The popup is not closed here; the tick decides once the delay has passed.
            this._mouseLeaveTimer.IsEnabled = true;
            this._mouseLeaveTimer.Start();
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Carries the marker and the proposed offset to move listeners; NewXOffset is only set for
    /// EventMarkerBarMoved.
    /// </summary>
    public class EventMarkerBarMovedEventArgs : RoutedEventArgs
    {
        private NeuraviewEventMarker _eventMarker;
        public NeuraviewEventMarker EventMarker
        {
            get { return _eventMarker; }
            set { _eventMarker = value; }
        }

        private double _newXOffset;
        public double NewXOffset
        {
            get { return _newXOffset; }
            set { _newXOffset = value; }
        }

        public EventMarkerBarMovedEventArgs()
            : base()
        {

        }
    }

}
