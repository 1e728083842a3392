/*
 * One plot on the shared timeline: the data source drawn by its TimelineDataD3DImageControl, with
 * its file name, Y-axis maximum, the values under the pointer and a line for each event marker in
 * the visible window. Its buttons change the plot colour, ask for the source's details and close
 * the plot.
 */
namespace NeuraviewWPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Cyriza;
    using Cyriza.SystemMessages;
    using CyrizaWPF.Controls;
    using NeuraviewWPF.EventMarkers;

    /// <summary>
    /// Interaction logic for TimelineDataPlot.xaml
    /// </summary>
    public partial class TimelineDataPlot : UserControl
    {
        #region Private Variables

        private const double POINTER_DOT_SIZE = 6;
        private const double EVENT_MARKER_BAR_WIDTH = 3;

        private TimeManager _timeManager = null;
        private IDataSourceInfo _dataSource = null;
        private readonly EventMarkerDisplayUpdater _eventMarkerDisplayUpdater;

        #endregion

        #region Events

        public event DataPlotClosedRoutedEventHandler DataPlotClosed;
        public event ShowDataDetailsRoutedEventHandler ShowDataDetails;

        #endregion

        public TimelineDataPlot()
        {
            InitializeComponent();
            _eventMarkerDisplayUpdater = new EventMarkerDisplayUpdater(Dispatcher, RefreshEventMarkerBars);
        }

        #region Properties

        /// <summary>
        /// The plot shows this manager's visible window.
        /// </summary>
        public TimeManager DataPlotTimeWindowControl
        {
            get { return _timeManager; }
            set
            {
                if (_timeManager != null)
                {
                    _timeManager.TimeWindowChanged -= TimeManager_TimeWindowChanged;
                }
                _timeManager = value;
                if (_timeManager != null)
                {
                    _timeManager.TimeWindowChanged += TimeManager_TimeWindowChanged;
                    UpdateVisibleTime();
                }
            }
        }

        /// <summary>
        /// The source this plot draws; its messages are shown in the plot.
        /// </summary>
        public IDataSourceInfo DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                if (_dataSource != null)
                {
                    _dataSource.SystemMessageEvent += DataSource_SystemMessageEvent;
                    _fileNameText.Text = _dataSource.AnnotatedFilePath;
                    _imgCtrl.AddDataSource(_dataSource);
                }
            }
        }

        /// <summary>
        /// The plot draws a line for each of this manager's markers in the visible window.
        /// </summary>
        public NeuraviewEventMarkerManager EventMarkerManager
        {
            get { return _eventMarkerDisplayUpdater.EventMarkerManager; }
            set { _eventMarkerDisplayUpdater.EventMarkerManager = value; }
        }

        #endregion

        #region Time Window and Event Markers

        /// <summary>
        /// The manager may raise this from another thread, so the plot updates on the UI thread.
        /// </summary>
        private void TimeManager_TimeWindowChanged(object sender, TimeWindowChangedRoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateVisibleTime));
        }

        private void UpdateVisibleTime()
        {
            _imgCtrl.SetVisibleTime(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
            RefreshEventMarkerBars();
        }

        private void RefreshEventMarkerBars()
        {
            _eventMarkerCanvas.Children.Clear();
            NeuraviewEventMarkerManager eventMarkerManager = EventMarkerManager;
            if (eventMarkerManager == null || _timeManager == null)
            {
                return;
            }

            ulong startTime = _timeManager.StartTimeWindowTimestamp;
            ulong endTime = _timeManager.EndTimeWindowTimestamp;
            foreach (NeuraviewEventMarker eventMarker in eventMarkerManager.GetEventMarkersBetweenTimestamps(startTime, endTime))
            {
                EventMarkerBar bar = new EventMarkerBar(eventMarker);
                bar.BarRectangle.Width = EVENT_MARKER_BAR_WIDTH;
                bar.BarRectangle.Fill = eventMarker.EventMarkerBrush ?? new SolidColorBrush((Color)Application.Current.FindResource("CyrizaDefaultEventMarkerColor"));
                bar.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = _eventMarkerCanvas });
                bar.EventMarkerBarMoved += (sender, e) => EventMarkerPlot.ShowDragOffset(e.EventMarker, bar, e.NewXOffset);
                bar.EventMarkerMoveComplete += (sender, e) => EventMarkerPlot.MoveEventMarkerByDragOffset(e.EventMarker, bar, _eventMarkerCanvas.ActualWidth, startTime, endTime);
                bar.EventMarkerRemoveRequest += (sender, e) => eventMarkerManager.RemoveEventMarker(e.EventMarker);
                EventMarkerPlot.PlaceAtEventMarkerTimestamp(bar, eventMarker, _eventMarkerCanvas, _timeManager, "StartTimeWindowTimestamp", "EndTimeWindowTimestamp");
                _eventMarkerCanvas.Children.Add(bar);
            }
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Shows the value of each source under the pointer, with a dot at its height.
        /// </summary>
        private void PlotArea_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point position = e.GetPosition(_plotArea);
            _pointerCanvas.Children.Clear();
            _pointerValueText.Text = "";
            foreach (MPlottedPointInfo pointInfo in _imgCtrl.GetPlotInfoAtXCoordinate((int)position.X))
            {
                _pointerValueText.Text += pointInfo.DataValueText + " at " + pointInfo.DataTimestamp + "\n";
                Ellipse dot = new Ellipse { Width = POINTER_DOT_SIZE, Height = POINTER_DOT_SIZE, Fill = new SolidColorBrush(_imgCtrl.DataColor) };
                Canvas.SetLeft(dot, position.X - POINTER_DOT_SIZE / 2);
                Canvas.SetTop(dot, pointInfo.DataYCoordinate - POINTER_DOT_SIZE / 2);
                _pointerCanvas.Children.Add(dot);
            }
        }

        private void PlotArea_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _pointerCanvas.Children.Clear();
            _pointerValueText.Text = "";
        }

        /// <summary>
        /// Opens the ColorPicker over the main window; its chosen colour becomes the plot colour.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            Grid windowRoot = (window != null) ? window.Content as Grid : null;
            if (windowRoot == null)
            {
                return;
            }

            ColorPicker colorPicker = new ColorPicker(_imgCtrl.DataColor);
            colorPicker.DataColorChanged += ColorPicker_DataColorChanged;
            Grid.SetRowSpan(colorPicker, Math.Max(1, windowRoot.RowDefinitions.Count));
            windowRoot.Children.Add(colorPicker);
            colorPicker.Focus();
        }

        private void ColorPicker_DataColorChanged(object sender, DataColorChangedRoutedEventArgs e)
        {
            _imgCtrl.DataColor = e.DataColor;
        }

        private void DetailsButton_Click(object sender, RoutedEventArgs e)
        {
            if (ShowDataDetails != null)
            {
                ShowDataDetails(this, new ShowDataDetailsRoutedEventArgs { DataSourceInfo = _dataSource });
            }
        }

        /// <summary>
        /// Stops following the time and the markers, then asks the owner to remove the plot and
        /// close its source.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DataPlotTimeWindowControl = null;
            EventMarkerManager = null;
            if (_dataSource != null)
            {
                _dataSource.SystemMessageEvent -= DataSource_SystemMessageEvent;
            }
            _imgCtrl.Shutdown();

            if (DataPlotClosed != null)
            {
                DataPlotClosed(this, new DataPlotClosedRoutedEventArgs { DataSourceInfo = _dataSource, DataPlotThatClosed = this });
            }
        }

        /// <summary>
        /// Shows the source's message inside the plot, e.g. a warning about a cut-off file.
        /// </summary>
        private void DataSource_SystemMessageEvent(SystemMessage message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SystemMessageDisplay messageDisplay = new SystemMessageDisplay();
                messageDisplay.DataContext = message;
                messageDisplay.Background = Brushes.Black;
                _plotArea.Children.Add(messageDisplay);
            }));
        }

        #endregion
    }
}
