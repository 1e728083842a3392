/*
 * A row of event markers above the plots: an EventMarkerButton for each marker of its event file
 * in the visible window, placed at its timestamp. A button can be dragged to move its marker and
 * asks the manager to remove it. The row with the EventFileName "" holds the markers the user
 * adds; an event file's row can be closed, which closes the file.
 */
namespace NeuraviewWPF
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Cyriza;
    using NeuraviewWPF.EventMarkers;

    /// <summary>
    /// Interaction logic for EventMarkerPlot.xaml
    /// </summary>
    public partial class EventMarkerPlot : UserControl, INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Half the width of a marker button, so its point sits on the marker's timestamp.
        /// </summary>
        private const double MARKER_BUTTON_HALF_WIDTH = 8;

        private string _eventFileName = "";
        private readonly EventMarkerDisplayUpdater _eventMarkerDisplayUpdater;
        private ulong _startTimestamp = 0;
        private ulong _endTimestamp = 0;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public EventMarkerPlot()
        {
            InitializeComponent();
            _eventMarkerDisplayUpdater = new EventMarkerDisplayUpdater(Dispatcher, RefreshEventMarkers);
        }

        #region Properties

        /// <summary>
        /// The event file whose markers this row shows; "" is the row of the user's own markers.
        /// </summary>
        public string EventFileName
        {
            get { return _eventFileName; }
            set
            {
                _eventFileName = value ?? "";
                bool isUserRow = _eventFileName.Length == 0;
                _fileNameText.Text = isUserRow ? "Event markers" : Path.GetFileName(_eventFileName);
                _fileNameText.ToolTip = _eventFileName;
                _closeButton.Visibility = isUserRow ? Visibility.Collapsed : Visibility.Visible;
                OnPropertyChanged("EventFileName");
                RefreshEventMarkers();
            }
        }

        /// <summary>
        /// The row follows the manager's added, removed and refresh events.
        /// </summary>
        public NeuraviewEventMarkerManager EventMarkerManager
        {
            get { return _eventMarkerDisplayUpdater.EventMarkerManager; }
            set { _eventMarkerDisplayUpdater.EventMarkerManager = value; }
        }

        /// <summary>
        /// First visible timestamp; the buttons' positions follow it.
        /// </summary>
        public ulong StartTimestamp
        {
            get { return _startTimestamp; }
            set
            {
                if (value != _startTimestamp)
                {
                    _startTimestamp = value;
                    OnPropertyChanged("StartTimestamp");
                }
            }
        }

        public ulong EndTimestamp
        {
            get { return _endTimestamp; }
            set
            {
                if (value != _endTimestamp)
                {
                    _endTimestamp = value;
                    OnPropertyChanged("EndTimestamp");
                }
            }
        }

        #endregion

        /// <summary>
        /// Shows the markers of the new visible window.
        /// </summary>
        public void SetVisibleTime(ulong startTime, ulong endTime)
        {
            StartTimestamp = startTime;
            EndTimestamp = endTime;
            RefreshEventMarkers();
        }

        #region Event Marker Display

        private void RefreshEventMarkers()
        {
            _markerCanvas.Children.Clear();
            NeuraviewEventMarkerManager eventMarkerManager = EventMarkerManager;
            if (eventMarkerManager == null || _endTimestamp <= _startTimestamp)
            {
                return;
            }

            foreach (NeuraviewEventMarker eventMarker in eventMarkerManager.GetEventMarkersBetweenTimestampsForFile(_eventFileName, _startTimestamp, _endTimestamp))
            {
                EventMarkerButton button = new EventMarkerButton(eventMarker);
                if (eventMarker.EventMarkerBrush != null)
                {
                    button.ButtonBrush = eventMarker.EventMarkerBrush;
                }
                button.Margin = new Thickness(-MARKER_BUTTON_HALF_WIDTH, 0, 0, 0);
                button.EventMarkerButtonMoved += (sender, e) => ShowDragOffset(e.EventMarker, button, e.NewXOffset);
                button.EventMarkerMoveComplete += (sender, e) => MoveEventMarkerByDragOffset(e.EventMarker, button, _markerCanvas.ActualWidth, _startTimestamp, _endTimestamp);
                button.EventMarkerRemoveRequest += (sender, e) => eventMarkerManager.RemoveEventMarker(e.EventMarker);
                PlaceAtEventMarkerTimestamp(button, eventMarker, _markerCanvas, this, "StartTimestamp", "EndTimestamp");
                _markerCanvas.Children.Add(button);
            }
        }

        /// <summary>
        /// Binds the element's Canvas.Left to the X coordinate of the marker's timestamp within the
        /// area's width, for the visible window that windowSource holds under the two paths.
        /// </summary>
        internal static void PlaceAtEventMarkerTimestamp(UIElement element, NeuraviewEventMarker eventMarker, FrameworkElement area,
                                                         object windowSource, string startPath, string endPath)
        {
            MultiBinding xCoordinate = new MultiBinding { Converter = new TimestampToXCoordinateValueConverter() };
            xCoordinate.Bindings.Add(new Binding("ActualWidth") { Source = area });
            xCoordinate.Bindings.Add(new Binding(startPath) { Source = windowSource });
            xCoordinate.Bindings.Add(new Binding(endPath) { Source = windowSource });
            xCoordinate.Bindings.Add(new Binding("EventMarkerTimestamp") { Source = eventMarker });
            BindingOperations.SetBinding(element, Canvas.LeftProperty, xCoordinate);
        }

        /// <summary>
        /// Shows a marker being dragged at its new offset; a locked marker does not move.
        /// </summary>
        internal static void ShowDragOffset(NeuraviewEventMarker eventMarker, UIElement element, double xOffset)
        {
            if (eventMarker != null && !eventMarker.IsLocked)
            {
                element.RenderTransform = new TranslateTransform(xOffset, 0);
            }
        }

        /// <summary>
        /// Moves the marker by the dragged offset, turned from pixels of the area into
        /// microseconds of the visible window, and clears the offset.
        /// </summary>
        internal static void MoveEventMarkerByDragOffset(NeuraviewEventMarker eventMarker, UIElement element, double areaWidth, ulong startTime, ulong endTime)
        {
            TranslateTransform dragOffset = element.RenderTransform as TranslateTransform;
            if (eventMarker != null && dragOffset != null && areaWidth > 0)
            {
                double newTimestamp = eventMarker.EventMarkerTimestamp + dragOffset.X / areaWidth * (endTime - startTime);
                eventMarker.EventMarkerTimestamp = (ulong)Math.Max(0, newTimestamp);
            }
            element.RenderTransform = Transform.Identity;
        }

        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            NeuraviewEventMarkerManager eventMarkerManager = EventMarkerManager;
            EventMarkerManager = null;
            if (eventMarkerManager != null)
            {
                eventMarkerManager.CloseEventMarkerFile(_eventFileName);
            }

            Overlay.Close(this);
        }
    }
}
