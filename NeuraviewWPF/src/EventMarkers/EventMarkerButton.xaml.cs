using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;

using Cyriza;


namespace NeuraviewWPF.EventMarkers
{
    /// <summary>
    /// Interaction logic for EventMarkerButton.xaml
    /// </summary>
    public partial class EventMarkerButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency property for ButtonBrush property
        /// </summary>
        public static readonly DependencyProperty ButtonBrushProperty = DependencyProperty.Register(
            "ButtonBrush",
            typeof(Brush),
            typeof(EventMarkerButton),
            new FrameworkPropertyMetadata(new SolidColorBrush((Color)Application.Current.FindResource("CyrizaDefaultEventMarkerColor")))
        );

        /// <summary>
        /// Set only between a left-button press and its release or a mouse leave; while false,
        /// mouse moves never raise EventMarkerButtonMoved.
        /// </summary>
        private bool _mouseLeftButtonDown = false;
        /// <summary>
        /// Window-relative position at press time, because GetPosition(null) is used on both press
        /// and move.
        /// </summary>
        private Point _dragStartPoint = new Point(0, 0);
        /// <summary>
        /// The marker's TranslateTransform X at press time, so each move reports an absolute offset
        /// rather than a delta.
        /// </summary>
        private double _dragStartXOffset = 0;

        private const int EVENT_MARKER_EDITOR_CLOSE_DELAY = 250;        // delay in ms to allow user to put mouse over the event marker's editor popup, increase this number if you want the delay to be longer
        /// <summary>
        /// Delays closing the editor after the pointer leaves, giving it time to reach the popup,
        /// which sits outside this control's bounds.
        /// </summary>
        private DispatcherTimer _mouseLeaveTimer = new DispatcherTimer();

        /// <summary>
        /// Property changed notification chain
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property changes
        /// </summary>
        /// <param name="name">property that changed</param>
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The Neuraview event marker instance associated with 
        /// this visual element.
        /// </summary>
        public NeuraviewEventMarker EventMarker
        {
            get => _eventMarker;
            set
            {
                if (_eventMarker != value)
                {
                    _eventMarker = value;
                    OnPropertyChanged("EventMarker");
                }
            }
        }

        /// <summary>
        /// Brush element used to paint event marker button
        /// </summary>
        public Brush ButtonBrush
        {
            get { return (Brush)this.GetValue(EventMarkerButton.ButtonBrushProperty); }
            set 
            {
                // The PropertyChanged notice is raised only through this wrapper; a SetValue from
                // styles or bindings raises no notice.
                this.SetValue(EventMarkerButton.ButtonBrushProperty, value);
                OnPropertyChanged("ButtonBrush");
            }
        }

        /// <summary>
        /// Event fired when the user moves the mouse over this visual element while
        /// the cursor button is depressed.
        /// </summary>
        public event EventMarkerButtonMovedRoutedEventHandler EventMarkerButtonMoved;

        /// <summary>
        /// Event fired when the user clicks on the remove button in the
        /// expanded visual element.
        /// </summary>
        public event EventMarkerRemoveRequestRoutedEventHandler EventMarkerRemoveRequest;

        /// <summary>
        /// Event fired when the user has completed moving the event marker.
        /// </summary>
        public event EventMarkerButtonMovedRoutedEventHandler EventMarkerMoveComplete;    

        /// <summary>
        /// Replaced by the constructor argument, which may be null; mouse enter and release then
        /// leave the editor closed.
        /// </summary>
        private NeuraviewEventMarker _eventMarker = new NeuraviewEventMarker();

        /// <summary>
        /// Creates a button for the given event marker
        /// </summary>
        /// <param name="eventMarkerSource"></param>
        public EventMarkerButton(NeuraviewEventMarker eventMarkerSource)
        {
            InitializeComponent();

            EventMarker = eventMarkerSource;

            // Days, hours, minutes, seconds and milliseconds, so this is a 250 ms interval.
            _mouseLeaveTimer.Interval = new TimeSpan(
                0,
                0,
                0,
                0,
                EVENT_MARKER_EDITOR_CLOSE_DELAY
            );
            _mouseLeaveTimer.Tick += new EventHandler(closeTimer_Tick);

            EventEditor.RemoveButtonClicked += new System.Windows.RoutedEventHandler(EventEditor_RemoveButtonClicked);
            EventEditor.DoneEditingEventMarkerClicked += new System.Windows.RoutedEventHandler(EventEditor_DoneEditingEventMarkerClicked);
        }

        void EventEditor_DoneEditingEventMarkerClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.EventMarkerEditorPopup.IsOpen = false;
        }

        void EventEditor_RemoveButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {

            // With no subscriber the popup stays open and nothing happens, since nobody can remove
            // the marker.
            if (EventMarkerRemoveRequest != null)
            {
                EventMarkerEditorPopup.IsOpen = false;

                EventMarkerRemoveRequestEventArgs args = new EventMarkerRemoveRequestEventArgs();
                args.EventMarker = this.EventMarker;

                // notify the parent of the event,
                // i.e. notify the parent of the click
                EventMarkerRemoveRequest(this, args);
            }
        }

        /// <summary>
        /// Event fired when the editor popup timer tick event is issued
        /// 
        /// Stops the timer if the mouse is over the popup.
        /// Otherwise closes the popup window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void closeTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;

            // While the pointer or keyboard focus is in the popup it stays open, and the timer
            // restarts to check again after another interval.
            if (EventMarkerEditorPopup.IsMouseOver ||
                EventMarkerEditorPopup.IsKeyboardFocusWithin)
            {
                timer.Start();
            }
            else
            {
                timer.IsEnabled = false;
                EventMarkerEditorPopup.IsOpen = false;

                // Frees any capture still held from a press that was never released over this
                // control.
                ImageGrid.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Event fires when the user presses the mouse button while over the event marker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseLeftButtonDown = true;            // flag to indicate we're tracking mouse movements to move the event marker
            // Stored in window coordinates so the reference point stays fixed while the marker
            // itself moves under the pointer.
            this._dragStartPoint = e.GetPosition(null);

            TranslateTransform transform = this.RenderTransform as TranslateTransform;

            // Any render transform other than a TranslateTransform is treated as offset 0.
            if (transform != null)
            {
                _dragStartXOffset = transform.X;
            }
            else
            {
                _dragStartXOffset = 0;
            }

            // Capture keeps moves and the release routed here when the pointer outruns the marker.
            ImageGrid.CaptureMouse();

            // Marked handled so the press does not reach the timeline beneath the marker.
            e.Handled = true;
        }

        private void ImageGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseLeftButtonDown = false;
            _dragStartXOffset = 0;
            _dragStartPoint = new Point(0, 0);

            ImageGrid.ReleaseMouseCapture();

            if (this.IsMouseOver)
            {
                // Drops any local IsOpen value set during the drag before opening the popup again.
                EventMarkerEditorPopup.ClearValue(Popup.IsOpenProperty);

                EventMarkerEditorPopup.IsOpen = (EventMarker != null);
            }

            // Raised on every release, even when the marker never moved.
            if (EventMarkerMoveComplete != null)
            {
                EventMarkerButtonMovedEventArgs eArgs = new EventMarkerButtonMovedEventArgs();

                eArgs.EventMarker = this.EventMarker;

                EventMarkerMoveComplete(this, eArgs);
            }
        }

        private void ImageGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseLeftButtonDown == true)
            {
                // The editor is hidden while dragging so it does not trail the moving marker.
                EventMarkerEditorPopup.IsOpen = false;

                Point currentPosition = e.GetPosition(null);

                // move the event marker by calling the parent and 
                // requesting the position be changed.
                EventMarkerButtonMovedEventArgs eArgs = new EventMarkerButtonMovedEventArgs();

                eArgs.EventMarker = this.EventMarker;
                // For example, a start offset of 100 with the press at X=40 and the pointer now at
                // X=65 gives 125.
                eArgs.NewXOffset = _dragStartXOffset + (currentPosition.X - _dragStartPoint.X);

                if (EventMarkerButtonMoved != null)
                {
                    EventMarkerButtonMoved(this, eArgs);
                }

                e.Handled = true;
            }
        }

        private void EventMarkerButton_MouseEnter(object sender, MouseEventArgs e)
        {
            NeuraviewEventMarker marker = EventMarker;

            if (marker != null)
            {
                this.EventEditor.CurrentEventMarker = marker;

                // Cancels a pending close when the pointer comes back within the delay.
                _mouseLeaveTimer.IsEnabled = false;

                EventMarkerEditorPopup.IsOpen = true;

                marker.IsCurrent = true;
            }
        }

        private void EventMarkerButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving ends any drag, even with capture held, so a later move without a new press
            // reports nothing.
            _mouseLeftButtonDown = false;
            _dragStartXOffset = 0;
            _dragStartPoint = new Point(0, 0);


            _mouseLeaveTimer.IsEnabled = true;
            _mouseLeaveTimer.Start();
        }
    }
}
