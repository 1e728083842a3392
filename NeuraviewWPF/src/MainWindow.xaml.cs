/*
 * Main window of a viewer for timestamped data. It turns key gestures, menu clicks, dropped files
 * and command-line paths into calls on three shared objects: a data source manager, a time manager
 * and an event marker manager. Opened files are sorted by data type into subchannel pickers, event
 * marker plots or timeline plots. A timeline plot is shown empty at once, and a task pair later
 * opens its source away from the UI thread and sends it back through the dispatcher. Every
 * TimeWindowChanged from the time manager runs SetVisibleTime, which updates all event marker
 * plots and re-chooses the current marker, while a change of current marker can in turn recenter
 * the window. Dialogs, pickers and error messages are overlays added as children that span every
 * row of the root grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Cyriza;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;


namespace NeuraviewWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Constants

        /// <summary>
        /// Fractional step for the Y-axis commands: 0.1 scales the visible maximum by 1.1 on
        /// increase and by 0.9 on decrease.
        /// </summary>
        private const double YAXIS_ADJUST_PERCENTAGE = 0.1;
        /// <summary>
        /// Megabytes assumed per plot when MemoryFailPoint checks whether a batch fits, so opening
        /// 4 plots checks for 60 MB.
        /// </summary>
        private const int MB_PER_PLOT_ESTIMATE = 15;

        #endregion

        #region Private Variables

        /// <summary>
        /// Owns the opened sources and supplies the time manager that every plot and dialog here
        /// shares. Its OpenedDataSources collection is observed to refresh the details panel.
        /// </summary>
        private DataSourceManager mManager = new DataSourceManager();
        private NeuraviewEventMarkerManager mEventMarkerManager = null;        //assigns event markers to open event marker plots
        /// <summary>
        /// Holds the same object as mManager.TimeManagerObject. All navigation, zoom, go-to and
        /// centering calls in this class go through it.
        /// </summary>
        private TimeManager _timeManager = null;
        /// <summary>
        /// Holds the first path of the most recent OpenFilesAsync call. Continuations compare
        /// against it when they finish, so they see whatever value the latest call stored.
        /// OpenSubchannelsAsync also reads it to decide whether a subchannel belongs to that first
        /// file.
        /// </summary>
        private String _firstFileBeingOpened = "";
        /// <summary>
        /// Created on first use and then reused, so the same dialog instance is shown again each
        /// time.
        /// </summary>
        private GoToTimestamp _gotoTimestampUI = null;
        private ChangeVisibleTimeframe _changeTimeWindowLengthUI = null;

        /// <summary>
        /// Each command gets its key gesture and a class binding in the constructor. Each handler
        /// only forwards to a private method of this class.
        /// </summary>
        private RoutedCommand _navigateTimeForwardCommand = new RoutedCommand();
        private RoutedCommand _navigateTimeBackwardCommand = new RoutedCommand();
        private RoutedCommand _increaseVisibleTimeCommand = new RoutedCommand();
        private RoutedCommand _decreaseVisibleTimeCommand = new RoutedCommand();
        private RoutedCommand _increaseAllMaxVisibleYAxisValuesCommand = new RoutedCommand();
        private RoutedCommand _decreaseAllMaxVisibleYAxisValuesCommand = new RoutedCommand();
        private RoutedCommand _openFilesCommand = new RoutedCommand();
        private RoutedCommand _newEventMarkerCommand = new RoutedCommand();
        private RoutedCommand _nextEventMarkerCommand = new RoutedCommand();
        private RoutedCommand _previousEventMarkerCommand = new RoutedCommand();
        private RoutedCommand _showDataDetailsCommand = new RoutedCommand();
        private RoutedCommand _gotoTimestampCommand = new RoutedCommand();
        private RoutedCommand _changeTimeWinowLengthCommand = new RoutedCommand();

        #endregion

        #region Constructors

        /// <summary>
        /// The order of wiring matters. Commands and gestures come first, then InitializeComponent,
        /// then the handlers on the named elements. A final SetVisibleTime is queued so the marker
        /// plots start on the manager's window.
        /// </summary>
        public MainWindow()
        {
            // Created before InitializeComponent because the initial event marker plot and every
            // later plot receive this same manager. Its current-marker event can move the time
            // window.
            mEventMarkerManager = new NeuraviewEventMarkerManager(mManager);
            mEventMarkerManager.OnCurrentEventMarkerChanged += EventMarkerManager_OnCurrentEventMarkerChanged;

            //define key bindings
            _navigateTimeForwardCommand.InputGestures.Add(new KeyGesture(Key.Right));
            // Right and Left step the window. With Control they change the window length instead,
            // and Control with Up or Down scales every plot's Y axis.
            _navigateTimeBackwardCommand.InputGestures.Add(new KeyGesture(Key.Left));
            _increaseVisibleTimeCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control));
            _decreaseVisibleTimeCommand.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control));
            _openFilesCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            // Control+Shift+N adds a marker, and Control with the bracket keys steps between
            // markers. Control with D, G or T opens the details, go-to-timestamp or window-length
            // overlays.
            _newEventMarkerCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift));
            _nextEventMarkerCommand.InputGestures.Add(new KeyGesture(Key.OemCloseBrackets, ModifierKeys.Control));
            _previousEventMarkerCommand.InputGestures.Add(new KeyGesture(Key.OemOpenBrackets, ModifierKeys.Control));
            _increaseAllMaxVisibleYAxisValuesCommand.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Control));
            _decreaseAllMaxVisibleYAxisValuesCommand.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Control));
            _showDataDetailsCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            _gotoTimestampCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
            _changeTimeWinowLengthCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));

            // setup key bindings
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_navigateTimeForwardCommand, NavigateTimeForwardCommand_Executed));
            // Class bindings on both Window and Control let a gesture reach its handler whichever
            // control has keyboard focus. Every command here is registered for the two types as a
            // pair.
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_navigateTimeForwardCommand, NavigateTimeForwardCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_navigateTimeBackwardCommand, NavigateTimeBackwardCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_navigateTimeBackwardCommand, NavigateTimeBackwardCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_increaseVisibleTimeCommand, IncreaseVisibleTimeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_increaseVisibleTimeCommand, IncreaseVisibleTimeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_decreaseVisibleTimeCommand, DecreaseVisibleTimeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_decreaseVisibleTimeCommand, DecreaseVisibleTimeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_openFilesCommand, OpenFilesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_openFilesCommand, OpenFilesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_newEventMarkerCommand, NewEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_newEventMarkerCommand, NewEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_nextEventMarkerCommand, NextEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_nextEventMarkerCommand, NextEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_previousEventMarkerCommand, PreviousEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_previousEventMarkerCommand, PreviousEventMarkerCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_increaseAllMaxVisibleYAxisValuesCommand, IncreaseAllMaxVisibleYAxisValuesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_increaseAllMaxVisibleYAxisValuesCommand, IncreaseAllMaxVisibleYAxisValuesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_decreaseAllMaxVisibleYAxisValuesCommand, DecreaseAllMaxVisibleYAxisValuesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_decreaseAllMaxVisibleYAxisValuesCommand, DecreaseAllMaxVisibleYAxisValuesCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_showDataDetailsCommand, ShowDataDetailsCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_showDataDetailsCommand, ShowDataDetailsCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_gotoTimestampCommand, GotoTimestampCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_gotoTimestampCommand, GotoTimestampCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(_changeTimeWinowLengthCommand, ChangeTimeWinowLengthCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(_changeTimeWinowLengthCommand, ChangeTimeWinowLengthCommand_Executed));

            // Named elements such as _timelineBar, _mainMenu and the plot containers exist only
            // after this call, so all wiring that touches them has to follow it.
            InitializeComponent();
            
            //add event marker plot to view
            EventMarkerPlot tmpEventMarkerPlot = new EventMarkerPlot();
            tmpEventMarkerPlot.EventFileName = ""; //this is the initial event marker plot that is also used when the new marker button is pressed
            tmpEventMarkerPlot.EventMarkerManager = mEventMarkerManager;
            // Nothing in this class removes this first plot. The plots created for event files are
            // appended after it in the same container.
            _eventMarkerPlotContainer.Children.Add(tmpEventMarkerPlot);

            // update time manager output to data plot time window control API
            _timeManager = mManager.TimeManagerObject;
            // The timeline bar shows and edits the same window that all plots follow, and its
            // change-window click opens the window-length overlay.
            _timelineBar.TimeManagerObject = _timeManager;
            _timelineBar.ChangeTimeWindowClicked += _timelineBar_ChangeTimeWindowClicked;

            // subscribe to main menu events
            _mainMenu.OpenFilesButtonClicked += _mainMenu_OpenFilesButtonClicked;
            _mainMenu.NavigateForwardButtonClicked += _mainMenu_NavigateForwardButtonClicked;
            _mainMenu.NavigateBackwardButtonClicked += _mainMenu_NavigateBackwardButtonClicked;
            // The names run opposite to the effect: ZoomIn calls DecreaseVisibleTime and ZoomOut
            // calls IncreaseVisibleTime.
            _mainMenu.ZoomInButtonClicked += _mainMenu_ZoomInButtonClicked;
            _mainMenu.ZoomOutButtonClicked += _mainMenu_ZoomOutButtonClicked;
            _mainMenu.AboutButtonClicked += _mainMenu_AboutButtonClicked;
            _mainMenu.IncreaseAllMaxVisibleYAxisButtonClicked += _mainMenu_IncreaseAllMaxVisibleYAxisButtonClicked;
            _mainMenu.DecreaseAllMaxVisibleYAxisButtonClicked += _mainMenu_DecreaseAllMaxVisibleYAxisButtonClicked;
            _mainMenu.AddEventMarkerClicked += _mainMenu_AddEventMarkerClicked;
            _mainMenu.NextEventMarkerClicked += _mainMenu_NextEventMarkerClicked;
            _mainMenu.PreviousEventMarkerClicked += _mainMenu_PreviousEventMarkerClicked;
            _mainMenu.SaveEventMarkersClicked += _mainMenu_SaveEventMarkersClicked;
            _mainMenu.SplitFilesClicked += _mainMenu_SplitFilesClicked;
            _mainMenu.ShowDataDetailsClicked += _mainMenu_ShowDataDetailsClicked;
            _mainMenu.GotoTimestampClicked += _mainMenu_GotoTimestampClicked;
            
            // subscribe to time manager events for coordinated time window updating
            _timeManager.TimeWindowChanged += TimeManager_TimeWindowChanged;     // subscribe to change in the current time window parameters

            // register for updates from the data source manager
            mManager.OpenedDataSources.CollectionChanged += OpenedDataSources_CollectionChanged;

            // update timeline view to match starting time and window length
            SetVisibleTime(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
        }

        #endregion

        #region UIEvent Handlers

        /// <summary>
        /// Called when main window has loaded and is displayed on the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // parse command line arguments and open any given at startup
            String[] args = Environment.GetCommandLineArgs();    // we always get at least one.
            // args[0] is the executable itself, so only a count above one means paths or switches
            // were passed.
            if (args.Count() > 1) // we have some command line arguments besides the application itself.
            {
                // If the first argument is the -Embedding or /embedding switch (compared ignoring
                // case), nothing is opened. Otherwise every argument after the executable is
                // treated as a file path.
                if (!(String.Equals(args[1], "-Embedding", StringComparison.OrdinalIgnoreCase) 
                    || String.Equals(args[1], "/embedding", StringComparison.OrdinalIgnoreCase)))
                {
                    var argsAfterApplication = args.Skip(1).ToArray(); // remove application name/(path)
                    if (argsAfterApplication.Count() > 0)
                    {
                        // The boolean result is ignored. A refused batch has already queued its
                        // own out-of-memory message.
                        OpenFilesAsync(argsAfterApplication);
                    }
                }
            }
        }

        private void _mainMenu_AboutButtonClicked(object sender, RoutedEventArgs e)
        {
            // Each click creates a new about box that spans all root rows and so overlays the
            // whole window. Its close handler removes it again.
            AboutBox aboutBox = new AboutBox();
            aboutBox.CloseButtonClicked += about_CloseButtonClicked;

            Grid.SetRowSpan(aboutBox, _mainWindowRoot.RowDefinitions.Count);

            _mainWindowRoot.Children.Add(aboutBox);
        }

        private void _mainMenu_AddEventMarkerClicked(object sender, RoutedEventArgs e)
        {
            AddEventMarker();
        }

        private void _mainMenu_NextEventMarkerClicked(object sender, RoutedEventArgs e)
        {
            MoveToNextEventMarker();
        }

        private void _mainMenu_PreviousEventMarkerClicked(object sender, RoutedEventArgs e)
        {
            MoveToPreviousEventMarker();
        }

        private void _mainMenu_SaveEventMarkersClicked(object sender, RoutedEventArgs e)
        {
            // A new overlay is made per click and given the shared marker manager, so it works on
            // the same markers the plots show.
            SaveEventMarkersWindow saveEventMarkersWindow = new SaveEventMarkersWindow();
            saveEventMarkersWindow.EventMarkerManager = mEventMarkerManager;
            Grid.SetRowSpan(saveEventMarkersWindow, _mainWindowRoot.RowDefinitions.Count);
            _mainWindowRoot.Children.Add(saveEventMarkersWindow);
        }

        private void _mainMenu_SplitFilesClicked(object sender, RoutedEventArgs e)
        {
            // The split overlay gets the open file list and a separate list of the markers active
            // at this moment. Markers added afterwards do not show up in that list.
            var files = mManager.GetListOfOpenFiles();
            SplitFilesWindow splitFilesWindow = new SplitFilesWindow();
            splitFilesWindow.FileList = files;
            splitFilesWindow.EventMarkerList = new List<NeuraviewEventMarker>(mEventMarkerManager.ActiveEventMarkers);
            Grid.SetRowSpan(splitFilesWindow, _mainWindowRoot.RowDefinitions.Count);
            _mainWindowRoot.Children.Add(splitFilesWindow);
        }

        private void _mainMenu_NavigateForwardButtonClicked(object sender, RoutedEventArgs e)
        {
            NavigateTimeForward();
        }

        private void _mainMenu_ZoomOutButtonClicked(object sender, RoutedEventArgs e)
        {
            // Lengthens the visible span to the time manager's next preset length.
            IncreaseVisibleTime();
        }

        private void _mainMenu_ZoomInButtonClicked(object sender, RoutedEventArgs e)
        {
            // Shortens the visible span to the time manager's previous preset length.
            DecreaseVisibleTime();
        }

        private void _mainMenu_IncreaseAllMaxVisibleYAxisButtonClicked(object sender, RoutedEventArgs e)
        {
            IncreaseAllMaxVisibleYAxisValues();
        }

        private void _mainMenu_DecreaseAllMaxVisibleYAxisButtonClicked(object sender, RoutedEventArgs e)
        {
            DecreaseAllMaxVisibleYAxisValues();
        }

        private void _mainMenu_NavigateBackwardButtonClicked(object sender, RoutedEventArgs e)
        {
            NavigateTimeBackward();
        }

        private void _mainMenu_OpenFilesButtonClicked(object sender, RoutedEventArgs e)
        {
            // This runs the same way whether the dialog was cancelled or the batch was refused.
            // The boolean from SelectAndOpenFiles is discarded and focus goes back to the window.
            SelectAndOpenFiles();            
            this.Focus();
        }

        private void _mainMenu_ShowDataDetailsClicked(object sender, RoutedEventArgs e)
        {
            ShowDataDetails();
        }

        private void _mainMenu_GotoTimestampClicked(object sender, RoutedEventArgs e)
        {
            ShowGotoTimestamp();
        }

        /// <summary>
        /// Runs when the user confirms the picker that ShowSubchannelSelectUI opened for a
        /// multi-subchannel file. The combined source the picker was built from is closed first.
        /// Each selected subchannel is then opened as its own source and plot, and the picker
        /// overlay is removed.
        /// </summary>
        private void subchannelSelect_SubchannelsSelected(object sender, SubchannelsSelectedRoutedEventArgs e)
        {
            var selectedSubchannels = e.SelectedSubchannels;
            
            // Get file name from data source

            var filePath = e.DataSourceInfo.GetDataSourcePath();

            // close data source manager's handle to the current source since we open the 1-subchannel versions next
            mManager.CloseDataSource(e.DataSourceInfo);

            // Open each subchannel separately
            OpenSubchannelsAsync(filePath, selectedSubchannels.ToArray()); 

            //Remove the subchannel selection control
            _mainWindowRoot.Children.Remove(e.SubchannelSelectUI);

            // OpenSubchannelsAsync has already added the empty plots synchronously, so this layout
            // pass measures them together with the removed picker before focus returns.
            UpdateLayout();
            this.Focus();
        }

        private void about_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            // The sender is cast to AboutBox, so this handler may only be attached to AboutBox
            // events, as _mainMenu_AboutButtonClicked does.
            AboutBox aboutBox = (AboutBox)sender;
            _mainWindowRoot.Children.Remove(aboutBox);
            this.Focus();
        }

        /// <summary>
        /// Raised by a timeline plot's close action. The details panel drops the source first if it
        /// is showing it, then the plot leaves the view. Only after both does the manager close the
        /// source.
        /// </summary>
        private void OnDataPlotClosed(object sender, DataPlotClosedRoutedEventArgs e)
        {
            if (_dataDetailsDisplay.DataSource == e.DataSourceInfo)
            {
                _dataDetailsDisplay.DataSource = null;
            }
            
            _plotViewContainer.Children.Remove(e.DataPlotThatClosed);

            mManager.CloseDataSource(e.DataSourceInfo);
        }

        private void OnShowDataDetails(object sender, ShowDataDetailsRoutedEventArgs e)
        {
            // The plot's source becomes the one shown in the panel, and ShowDataDetails then
            // reloads the list and makes the panel visible.
            _dataDetailsDisplay.DataSource = e.DataSourceInfo;
            ShowDataDetails();
        }

        private void _timelineBar_ChangeTimeWindowClicked(object sender, RoutedEventArgs e)
        {
            ShowChangeTimeWindowLength();
        }

        private void TimeManager_TimeWindowChanged(object sender, TimeWindowChangedRoutedEventArgs e)
        {
            // Every window change, from keys, menu, timeline bar, go-to dialog or marker
            // centering, funnels through here into SetVisibleTime.
            SetVisibleTime(e.NewStartTime, e.NewEndTime);
        }

        private void EventMarkerManager_OnCurrentEventMarkerChanged(NeuraviewEventMarker eventMarker)
        {
            // Stepping to another marker moves the time window only when that marker is not
            // strictly inside the current window.
            ScrollToEventMarker(eventMarker);
        }

        private void OpenedDataSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the manager's ObservableCollection is handled; any other sender is ignored.
            var openedDataSources = sender as ObservableCollection<Cyriza.IDataSourceInfo>;
            if (openedDataSources != null)
            {
                #region Handle list of opened data sources changes (open and close events)

                // While the panel is hidden nothing is pushed, because ShowDataDetails reloads the
                // list each time the panel is shown.
                if (_dataDetailsDisplay.IsVisible)
                {
                    // OpenDataSource is called from task continuations, so this handler may run
                    // off the UI thread. Queuing the work on the dispatcher keeps the control
                    // update on its own thread, and the list copy is taken when the queued work
                    // runs.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _dataDetailsDisplay.OpenedDataSources = openedDataSources.ToList();
                    }));
                }

                #endregion
            }
        }

        #endregion

        #region UI Related Code

        /// <summary>
        /// Runs when data files are dropped onto the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlotViewContainerDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled. Other drag data leaves e.Handled false so other
            // handlers can take it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] fileList = (String[])e.Data.GetData(DataFormats.FileDrop);
                // Dropped paths go through the same memory check and data-type sorting as paths
                // from the open dialog.
                OpenFilesAsync(fileList);
                e.Handled = true;
            }
        }

        #endregion

        #region Commands

        private void NavigateTimeForwardCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateTimeForward();
        }

        private void NavigateTimeBackwardCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateTimeBackward();
        }

        private void IncreaseVisibleTimeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IncreaseVisibleTime();
        }

        private void DecreaseVisibleTimeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DecreaseVisibleTime();
        }

        private void OpenFilesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAndOpenFiles();
        }

        private void NewEventMarkerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AddEventMarker();
        }

        private void NextEventMarkerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MoveToNextEventMarker();
        }


        private void PreviousEventMarkerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MoveToPreviousEventMarker();
        }


        private void IncreaseAllMaxVisibleYAxisValuesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IncreaseAllMaxVisibleYAxisValues();
        }

        private void DecreaseAllMaxVisibleYAxisValuesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DecreaseAllMaxVisibleYAxisValues();
        }

        private void ShowDataDetailsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowDataDetails();
        }

        private void GotoTimestampCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGotoTimestamp();
        }

        private void ChangeTimeWinowLengthCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowChangeTimeWindowLength();
        }

        #endregion

        #region MainWindow Private functions

        /// <summary>
        /// Places a marker at the midpoint of the visible window. For example, start 1000 and
        /// length 501 give 1000 + 250.5, which the ulong cast turns into 1250. The marker has no
        /// event file path and takes the application's default marker color resource.
        /// </summary>
        private void AddEventMarker()
        {
            // for now we just place the event marker at the center timestamp of the current window.
            ulong timestamp = (ulong)(_timeManager.StartTimeWindowTimestamp + (_timeManager.TimeWindowLength / 2.0));

            // create the new event marker
            NeuraviewEventMarker newEventMarker = new NeuraviewEventMarker();
            newEventMarker.EventMarkerTimestamp = timestamp;                   //sets timestamp for current event marker
            newEventMarker.EventFilePath = "";
            // The count is read before AddEventMarker runs, so with two markers active the new
            // label is the marker's default text followed by " 2", and the very first marker gets
            // " 0".
            int numMarkers = mEventMarkerManager.ActiveEventMarkers.Count;
            // FindResource throws if the resource key is missing from the application resources.
            newEventMarker.EventMarkerBrush = new SolidColorBrush((Color)App.Current.FindResource("CyrizaDefaultEventMarkerColor"));
            newEventMarker.EventMarkerText = newEventMarker.EventMarkerText + " " + numMarkers;
            mEventMarkerManager.AddEventMarker(newEventMarker);
        }

        private void IncreaseAllMaxVisibleYAxisValues()
        {
            // Only TimelineDataPlot children are scaled; any other child in the container is
            // skipped.
            foreach (Object Ob in _plotViewContainer.Children)
            {
                var dataPlot = Ob as TimelineDataPlot;
                if (dataPlot != null)
                {
                    // Grows the visible maximum by 10% but never past the plot's MaxYAxisValue.
                    // For example, visible 100 with a maximum of 105 gives min(105, 110) = 105.
                    float adjustedMaxYAxisValue = (float)Math.Min(dataPlot._imgCtrl.MaxYAxisValue, dataPlot._imgCtrl.MaxVisibleYAxisValue * (1.0 + YAXIS_ADJUST_PERCENTAGE));
                    dataPlot._imgCtrl.MaxVisibleYAxisValue = adjustedMaxYAxisValue;
                }
            }
        }

        private void DecreaseAllMaxVisibleYAxisValues()
        {
            foreach (Object Ob in _plotViewContainer.Children)
            {
                var dataPlot = Ob as TimelineDataPlot;
                if (dataPlot != null)
                {
                    // Shrinks the visible maximum by 10% with a floor of 1. So 100 becomes 90,
                    // while 1.05 would give 0.945 and is raised to 1.
                    float adjustedMaxYAxisValue = (float)Math.Max(1.0, dataPlot._imgCtrl.MaxVisibleYAxisValue * (1.0 - YAXIS_ADJUST_PERCENTAGE));
                    dataPlot._imgCtrl.MaxVisibleYAxisValue = adjustedMaxYAxisValue;
                }
            }
        }

        private void ShowDataDetails()
        {
            // A fresh copy of the opened sources is handed over each time, so the panel reflects
            // opens and closes that happened while it was hidden.
            _dataDetailsDisplay.OpenedDataSources = mManager.OpenedDataSources.ToList();
            _dataDetailsDisplay.Visibility = System.Windows.Visibility.Visible;
        }

        private void ShowGotoTimestamp()
        {
            // create dialog if it has not yet been created
            if (_gotoTimestampUI == null)
            {
                // Built once and bound to the shared time manager. The row span makes it cover the
                // whole root grid.
                _gotoTimestampUI = new GoToTimestamp();
                _gotoTimestampUI.TimeManagerObject = _timeManager;
                Grid.SetRowSpan(_gotoTimestampUI, _mainWindowRoot.RowDefinitions.Count);
            }

            // if already open, remove and re-add to move to front.
            if (_mainWindowRoot.Children.Contains(_gotoTimestampUI))
            {
                // Removing and re-adding puts the overlay last among the root grid's children,
                // which draws it above siblings in the same cells.
                _mainWindowRoot.Children.Remove(_gotoTimestampUI);
            }
            _mainWindowRoot.Children.Add(_gotoTimestampUI);
            // Focus moves into the overlay so typed input reaches it rather than the window's
            // gestures.
            _gotoTimestampUI.Focus();
        }

        private void ShowChangeTimeWindowLength()
        {
            // create dialog if it has not yet been created
            if (_changeTimeWindowLengthUI == null)
            {
                // Created once and tied to the shared time manager like the go-to dialog, and
                // brought to the front the same way below.
                _changeTimeWindowLengthUI = new ChangeVisibleTimeframe();

                _changeTimeWindowLengthUI.TimeManagerObject = _timeManager;
                Grid.SetRowSpan(_changeTimeWindowLengthUI, _mainWindowRoot.RowDefinitions.Count);
            }

            // if already open, remove and re-add to move to front.
            if (_mainWindowRoot.Children.Contains(_changeTimeWindowLengthUI))
            {
                _mainWindowRoot.Children.Remove(_changeTimeWindowLengthUI);
            }
            _mainWindowRoot.Children.Add(_changeTimeWindowLengthUI);
            _changeTimeWindowLengthUI.Focus();
        }

        private void NavigateTimeForward()
        {
            // Moves the window by the time manager's standard navigation percentage.
            // NavigateTimeBackward uses the same step in the other direction.
            _timeManager.MoveTimeWindowByPercentage(TimeManager.NAVIGATE_TIME_PERCENTAGE, TimeWindowMoveDirection.FORWARD);
        }

        private void NavigateTimeBackward()
        {
            _timeManager.MoveTimeWindowByPercentage(TimeManager.NAVIGATE_TIME_PERCENTAGE, TimeWindowMoveDirection.BACKWARD);
        }

        private void IncreaseVisibleTime()
        {
            // Steps to the next preset length in the time manager's list; DecreaseVisibleTime
            // steps to the previous one.
            _timeManager.ChangeTimeWindowLengthToNextAutoValue();
        }

        private void DecreaseVisibleTime()
        {
            _timeManager.ChangeTimeWindowLengthToPreviousAutoValue();
        }

        /// <summary>
        /// Called for each window change and once from the constructor. The work is queued on the
        /// dispatcher, so it runs after the caller returns and reads start and end from the time
        /// manager at that moment. Every event marker plot gets the window, then the current marker
        /// is re-chosen if it has fallen outside.
        /// </summary>
        private void SetVisibleTime(ulong startTime, ulong stopTime)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // update all event markers
                foreach (var Ob in _eventMarkerPlotContainer.Children)
                {
                    // Only EventMarkerPlot children are updated, including the initial one added
                    // in the constructor.
                    var eventMarkerPlot = Ob as EventMarkerPlot;
                    if (eventMarkerPlot != null)
                    {
                        eventMarkerPlot.SetVisibleTime(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
                    }
                }

                // request the current event marker
                var currentEventMarker = mEventMarkerManager.GetCurrentEventMarker();
                ICollection<NeuraviewEventMarker> eventMarkers;
                // With no current marker, nothing is re-chosen here.
                if (currentEventMarker != null)
                {
                    // Example: for window 1000–2000, with the current marker at 500 and markers at
                    // 1200 and 1800 in range, the marker at 1200 becomes current. If no marker
                    // lies in the window, the old one stays current.
                    if (currentEventMarker.EventMarkerTimestamp < _timeManager.StartTimeWindowTimestamp)
                    {
                        // we moved a time frame we are behind our current event marker, so try to reset the current event marker
                        // to the first event marker in the new time window.
                        eventMarkers = mEventMarkerManager.GetEventMarkersBetweenTimestamps(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
                        if (eventMarkers.Count > 0)
                        {
                            eventMarkers.First().IsCurrent = true;
                        }
                    }
                    else if (currentEventMarker.EventMarkerTimestamp > _timeManager.EndTimeWindowTimestamp)
                    {
                        // we moved a time frame we are ahead our current event marker, so try to reset the current event marker
                        // to the last event marker in the new time window.
                        eventMarkers = mEventMarkerManager.GetEventMarkersBetweenTimestamps(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
                        // Mirror case: a current marker at 2500 for window 1000–2000 makes 1800,
                        // the last marker in range, current.
                        if (eventMarkers.Count > 0)
                        {
                            eventMarkers.Last().IsCurrent = true;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Shows a Windows Forms multi-select dialog. Cancelling returns true without opening
        /// anything. After OK the result is that of OpenFilesAsync, which is false only when the
        /// memory check refused the batch.
        /// </summary>
        private Boolean SelectAndOpenFiles()
        {
            var fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Multiselect = true;
            // The filter lists only files whose extension begins with n.
            fileDialog.Filter = "Ixnovio Data Files (*.n*)|*.n*";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return OpenFilesAsync(fileDialog.FileNames);
            }

            return true;
        }

        private void MoveToNextEventMarker()
        {
            // The manager does the stepping. Any change it makes to the current marker reaches
            // ScrollToEventMarker through OnCurrentEventMarkerChanged.
            mEventMarkerManager.MoveToNextEventMarker();
        }

        private void MoveToPreviousEventMarker()
        {
            mEventMarkerManager.MoveToPreviousEventMarker();
        }

        /// <summary>
        /// A null marker moves nothing.
        /// </summary>
        private void ScrollToEventMarker(NeuraviewEventMarker eventMarker)
        {
            if (eventMarker != null)
            {
                // The comparisons are strict, so a marker exactly on an edge counts as outside.
                // With window 1000–2000, a marker at 2000 makes the window recenter on 2000.
                if (eventMarker.EventMarkerTimestamp > _timeManager.StartTimeWindowTimestamp && eventMarker.EventMarkerTimestamp < _timeManager.EndTimeWindowTimestamp)
                {
                    return;
                }

                _timeManager.CenterCurrentTimeWindowOnTimestamp(eventMarker.EventMarkerTimestamp);
            }
        }

        #endregion

        #region Data Source Opening Related Functions

        /// <summary>
        /// This is a non-blocking call that will ask the data source manager to open the given file list. This should be the only way files are opened.
        /// NOTE: This function must be called from the UI thread in Control MFC app
        /// </summary>
        /// <param name="fileList">File list array to open all at once.</param>
        /// <returns>true on success; false on failure e.g. out of memory</returns>
        public Boolean OpenFilesAsync(String[] fileList)
        {
            // Continuation task to be called after opening of data sources
            if (fileList.Length == 0)
            {
                // An empty list opens nothing and counts as success.
                return true;
            }

            // The check counts every path, including event files and subchannel files that do not
            // become timeline plots here. A refusal opens nothing and returns false.
            if (WillOpeningNumPlotsHitMemoryLimit(fileList.Length))
            {
                return false;
            }

            // taskList keeps the unstarted setup tasks, which are started together after the loop.
            // plotSetupTasks collects their continuations.
            var plotSetupTasks = new List<Task>();
            var taskList = new List<Task<TimelineDataPlot>>();

            // Iterate through the file list
            _firstFileBeingOpened = fileList[0];   // need to open the first file in the list first since it's the one closest to the main window's callling dispatcher
            // Captures this window's dispatcher. The continuations run on the default task
            // scheduler, not the UI thread, so they send their results back through it.
            var myDispSync = new DispatcherSynchronizationContext(this.Dispatcher);
            // Plots are created in reverse and each one is inserted at index 0, so they end up in
            // the original order. For A, B, C the container goes [C], then [B, C], then [A, B, C],
            // with the first file on top.
            var tmpFileList = fileList.Reverse();

            foreach (var filePath in tmpFileList)
            {
                #region Setup coloring based on data source type asynchronously - differentiate file type and setup plot
                // The type is decided from the path alone, before any source is opened.
                var dataType = DataSourceManager.GetDataTypeFromPath(filePath);
                switch (dataType)
                {
                    case CyrizaDataTypeManaged.AD_SUBCHANNEL:
                    case CyrizaDataTypeManaged.TETRODE_SPIKE:
                        // A multi-subchannel file is opened here on the UI thread only to build a
                        // picker. Its plots are made after the user chooses subchannels.
                        ShowSubchannelSelectUI(filePath);
                        break;

                    case CyrizaDataTypeManaged.CYRIZA_EVENTS:
                    case CyrizaDataTypeManaged.TT_EVENTS:
                        // Add event markers
                        EventMarkerPlot tmpEventMarkerPlot = new EventMarkerPlot();
                        // An event file gets its own marker plot bound to the current window. Its
                        // markers go into the shared manager that every plot reads.
                        tmpEventMarkerPlot.EventMarkerManager = mEventMarkerManager;
                        tmpEventMarkerPlot.StartTimestamp = _timeManager.StartTimeWindowTimestamp;
                        tmpEventMarkerPlot.EndTimestamp = _timeManager.EndTimeWindowTimestamp;
                        tmpEventMarkerPlot.EventFileName = filePath;
                        _eventMarkerPlotContainer.Children.Add(tmpEventMarkerPlot);

                        //read in event marker files here.
                        // send event markers to the event marker manager
                        mEventMarkerManager.AddEventMarkersFromEventFile(filePath);
                        break;

                    default:  // all channels or subchannels
                        // The wait cursor is set for each timeline plot and cleared by whichever
                        // completion runs first, whether it succeeds or fails.
                        Mouse.OverrideCursor = Cursors.Wait;

                        // Create data source of type source info
                        var newPlot = new TimelineDataPlot();
                        // The plot shows empty straight away, and its source is attached when the
                        // continuation finishes.
                        newPlot.DataPlotTimeWindowControl = _timeManager;
                        // make plot view appear on top of old plot views in plot view container
                        _plotViewContainer.Children.Insert(0, newPlot);

                        // need to do open source into plot object on the plot objects thread.
                        var plotSetupTask = new Task<TimelineDataPlot>((newPlotObj) =>
                        {
                            // The setup task wires the plot's close and details events to this
                            // window and hands it the shared marker manager. Its result is the
                            // same plot object, which the continuation reads back.
                            var dataPlot = newPlotObj as TimelineDataPlot;
                            dataPlot.DataPlotClosed += OnDataPlotClosed;
                            dataPlot.ShowDataDetails += OnShowDataDetails;

                            // Send the event marker manager to the plot
                            dataPlot.EventMarkerManager = mEventMarkerManager;

                            return dataPlot;
                        }, newPlot);
                        
                        // Runs after the setup task and opens the source away from the UI thread,
                        // so a slow open does not block the window.
                        var plotSetupContinuation = plotSetupTask.ContinueWith((Task<TimelineDataPlot> plotSetupTaskContinuation) =>
                        {
                            
                            // filePath is the foreach variable, which C# 5 and later capture per
                            // iteration, so each continuation opens its own path.
                            var tmpSource = mManager.OpenDataSource(filePath);
                            if (tmpSource != null)
                            {
                                // are we the first file in the list and are we still displayed at the beginning of the data?

                                if (filePath == _firstFileBeingOpened)
                                {
                                    // Only the first file of the batch may move the timeline.
                                    // Unless the lookup reports EQUAL for the current window, the
                                    // window is recentered on that source's first timestamp.
                                    var firstCyrizaData = tmpSource.FindDataRelativeToTimestampRange(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
                                    if (firstCyrizaData.ReleativeDataLocationToRange != CyrizaRelativeDataLocationToRange.EQUAL)
                                    {
                                        _timeManager.CenterCurrentTimeWindowOnTimestamp(tmpSource.GetFirstTimestamp());
                                    }
                                }

                                // post message to the UI thread that we've got a new data source
                                myDispSync.Send((obj) =>
                                {
                                    // Send blocks this continuation until the dispatcher has run
                                    // the delegate, so the plot receives its source on the UI
                                    // thread before the task ends.
                                    plotSetupTaskContinuation.Result.DataSource = tmpSource;
                                    Mouse.OverrideCursor = null;

                                    // on the first file, make sure it gets drawn
                                    if (filePath == _firstFileBeingOpened)
                                    {
                                        // Only the first file's plot is scrolled into view and
                                        // closes the main menu; the other plots just appear.
                                        plotSetupTaskContinuation.Result.BringIntoView();
                                        _mainMenu.CloseMenuWithAnimation();
                                    }
                                }, null);
                            }
                            else
                            {
                                // post message to the UI thread that we had a problem
                                var newErrorMessage = new Cyriza.SystemMessages.SystemMessage();
                                // On failure the message is built here off the UI thread, using
                                // the manager's LastErrorMessage as details. The UI changes are
                                // sent to the dispatcher.
                                newErrorMessage.MessageType = Cyriza.SystemMessages.SystemMessageType.ERROR;
                                newErrorMessage.MessageText = "Failed to open " + filePath;
                                newErrorMessage.MessageDetails = mManager.LastErrorMessage;
                                myDispSync.Send((obj) =>
                                {
                                    var systemMessageWindow = new Cyriza.SystemMessages.SystemMessageWindow();
                                    systemMessageWindow.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    systemMessageWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    Grid.SetRowSpan(systemMessageWindow, _mainWindowRoot.RowDefinitions.Count);
                                    systemMessageWindow.DataContext = newErrorMessage;
                                    // The empty plot inserted earlier is removed, so a failed file
                                    // leaves no blank plot behind.
                                    _plotViewContainer.Children.Remove(plotSetupTaskContinuation.Result);
                                    // Error windows go to _errorDisplayGrid, not to the root grid
                                    // that holds the dialogs.
                                    _errorDisplayGrid.Children.Add(systemMessageWindow);
                                    Mouse.OverrideCursor = null;
                                }, null);
                            }
                        });                        

                        // Append plotSetupContinuation to the list
                        plotSetupTasks.Add(plotSetupContinuation);
                        // Only the setup tasks are kept for starting. Each continuation starts by
                        // itself when its setup task completes.
                        taskList.Add(plotSetupTask);
                        break;
                    }
                }
                #endregion
            
            foreach (var task in taskList)
            {
                // Tasks start in reversed file order, so the first file's task starts last. This
                // code does not fix the order in which they complete.
                task.Start();
            }

            if (taskList.Count == 0)
            {
                // No timeline plot was queued, so nothing will clear an override cursor later, and
                // it is cleared here instead.
                Mouse.OverrideCursor = null;
            }
            
            // True means the batch was accepted. Failures of single files appear later as messages
            // and do not change this value.
            return true;
        }

        /// <summary>
        /// Opens the combined source on the UI thread so SubchannelSelect can list its subchannels.
        /// The picker's SubchannelsSelected event later hands control to
        /// subchannelSelect_SubchannelsSelected. On failure an error overlay is queued on the
        /// dispatcher and the cursor cleared. The result is always 0.
        /// </summary>
        private int ShowSubchannelSelectUI(String filePath)
        {
            var tmpAdSource = mManager.OpenDataSource(filePath);
            if (tmpAdSource != null)
            {
                var subchannelWindow = new SubchannelSelect(tmpAdSource);
                subchannelWindow.SubchannelsSelected += subchannelSelect_SubchannelsSelected;
                _mainWindowRoot.Children.Add(subchannelWindow);
                Grid.SetRowSpan(subchannelWindow, _mainWindowRoot.RowDefinitions.Count);
            }
            else
            {
                // post message to the UI thread that we had a problem
                var newErrorMessage = new Cyriza.SystemMessages.SystemMessage();
                newErrorMessage.MessageType = Cyriza.SystemMessages.SystemMessageType.ERROR;
                newErrorMessage.MessageText = "Failed to open " + filePath;
                newErrorMessage.MessageDetails = mManager.LastErrorMessage;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    var systemMessageWindow = new Cyriza.SystemMessages.SystemMessageWindow();
                    systemMessageWindow.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    systemMessageWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    Grid.SetRowSpan(systemMessageWindow, _mainWindowRoot.RowDefinitions.Count);
                    systemMessageWindow.DataContext = newErrorMessage;
                    _errorDisplayGrid.Children.Add(systemMessageWindow);
                    Mouse.OverrideCursor = null;
                }));
            }
            return 0;
        }

        /// <summary>
        /// Opens each chosen subchannel of one file as its own source and plot, using the same
        /// setup-then-open task pair as OpenFilesAsync. An empty list returns true and a refused
        /// memory check returns false; otherwise it returns true once the tasks are started.
        /// </summary>
        private Boolean OpenSubchannelsAsync(string file, uint[] subChannelList)
        {
            if (subChannelList.Length == 0)
            {
                return true;
            }

            if (WillOpeningNumPlotsHitMemoryLimit(subChannelList.Length))
            {
                return false;
            }

            // Set once before the loop; the first completion, success or failure, clears it.
            Mouse.OverrideCursor = Cursors.Wait;

            var plotSetupTasks = new List<Task>();
            var taskList = new List<Task<TimelineDataPlot>>();

            // Iterate through the subchannel list

            var myDispSync = new DispatcherSynchronizationContext(this.Dispatcher);

            foreach (var subChannel in subChannelList)
            {
                // Create data source of type source info

                var newPlot = new TimelineDataPlot();
                newPlot.DataPlotTimeWindowControl = _timeManager;

                // Appended rather than inserted at the top, so subchannels [2, 5, 7] appear in
                // that order after the plots already shown.
                _plotViewContainer.Children.Add(newPlot);

                // need to do open source into plot object on the plot objects thread.
                var plotSetupTask = new Task<TimelineDataPlot>((newPlotObj) =>
                {
                    var dataPlot = newPlotObj as TimelineDataPlot;
                    dataPlot.DataPlotClosed += OnDataPlotClosed;
                    dataPlot.ShowDataDetails += OnShowDataDetails;

                    dataPlot.EventMarkerManager = mEventMarkerManager;

                    return dataPlot;
                }, newPlot);

                var plotSetupContinuation = plotSetupTask.ContinueWith((Task<TimelineDataPlot> plotSetupTaskContinuation) =>
                {
                    // Each source covers a single subchannel of the same file. subChannel is the
                    // foreach variable, which is captured per iteration.
                    var tmpSource = mManager.OpenDataSource(file, subChannel);
                    if (tmpSource != null)
                    {

                        // are we the first file in the list and are we still displayed at the beginning of the data?
                        if (subChannel == subChannelList[0] && file == _firstFileBeingOpened)
                        {
                            var firstCyrizaData = tmpSource.FindDataRelativeToTimestampRange(_timeManager.StartTimeWindowTimestamp, _timeManager.EndTimeWindowTimestamp);
                            if (firstCyrizaData.ReleativeDataLocationToRange != CyrizaRelativeDataLocationToRange.EQUAL)
                            {
                                _timeManager.CenterCurrentTimeWindowOnTimestamp(tmpSource.GetFirstTimestamp());
                            }
                        }

                        // post message to the UI thread that we've got a new data source
                        myDispSync.Send((obj) =>
                        {                            
                            plotSetupTaskContinuation.Result.DataSource = tmpSource;
                            Mouse.OverrideCursor = null;

                            // on the last subchannel of the first file, make sure it gets drawn
                            if (subChannel == subChannelList[subChannelList.Count() - 1] && file == _firstFileBeingOpened)
                            {
                                plotSetupTaskContinuation.Result.BringIntoView();
                                _mainMenu.CloseMenuWithAnimation();
                            }
                        }, null);
                    }
                    else
                    {
                        // post message to the UI thread that we had a problem
                        var newErrorMessage = new Cyriza.SystemMessages.SystemMessage();
                        newErrorMessage.MessageType = Cyriza.SystemMessages.SystemMessageType.ERROR;
                        // The text names the subchannel number, so a failure of one subchannel can
                        // be told apart from the others of the same file.
                        newErrorMessage.MessageText = "Failed to open " + file + " subchannel " + subChannel;
                        newErrorMessage.MessageDetails = mManager.LastErrorMessage;
                        myDispSync.Send((obj) =>
                        {
                            var systemMessageWindow = new Cyriza.SystemMessages.SystemMessageWindow();
                            systemMessageWindow.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                            systemMessageWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            Grid.SetRowSpan(systemMessageWindow, _mainWindowRoot.RowDefinitions.Count);
                            systemMessageWindow.DataContext = newErrorMessage;
                            _plotViewContainer.Children.Remove(plotSetupTaskContinuation.Result);
                            _errorDisplayGrid.Children.Add(systemMessageWindow);
                            Mouse.OverrideCursor = null;
                        }, null);
                    }
                });

                // Append plotSetupContinuation to the list
                plotSetupTasks.Add(plotSetupContinuation);
                taskList.Add(plotSetupTask);
            }

            // Setup tasks start in subchannel order; each continuation follows its own task.
            foreach (var task in taskList)
            {
                task.Start();
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the memory necessary to open the plots will cause a problem, and gracefully handles it so the
        /// user does not shut down the application
        /// </summary>
        /// <param name="numPlots"></param>
        /// <returns></returns>
        private bool WillOpeningNumPlotsHitMemoryLimit(int numPlots)
        {
            // Asks for 15 MB times numPlots, for example 240 MB for 16 plots. The result is true
            // when MemoryFailPoint throws InsufficientMemoryException and false when the
            // reservation succeeded. Other exceptions are not caught here.
            try
            {
                var memoryFail = new System.Runtime.MemoryFailPoint(MB_PER_PLOT_ESTIMATE * numPlots);
                // Only the check is wanted, so the reservation is released at once.
                memoryFail.Dispose();
            }
            catch (InsufficientMemoryException insufficientEx)
            {
                // post message to the UI thread that we had a problem
                var newErrorMessage = new Cyriza.SystemMessages.SystemMessage();
                newErrorMessage.MessageType = Cyriza.SystemMessages.SystemMessageType.ERROR;
                newErrorMessage.MessageText = "System out of memory. You may need to open fewer files at once or close some opened files before opening new ones.";
                // The exception's own message becomes the details line under the fixed advice
                // text.
                newErrorMessage.MessageDetails = insufficientEx.Message;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var systemMessageWindow = new Cyriza.SystemMessages.SystemMessageWindow();
                    systemMessageWindow.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    systemMessageWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    Grid.SetRowSpan(systemMessageWindow, _mainWindowRoot.RowDefinitions.Count);
                    systemMessageWindow.DataContext = newErrorMessage;
                    // Both callers run this check before they set the wait cursor, so there is no
                    // cursor to clear on this path.
                    _errorDisplayGrid.Children.Add(systemMessageWindow);
                }));

                return true;
            }

            return false;
        }

        #endregion

    }
}
