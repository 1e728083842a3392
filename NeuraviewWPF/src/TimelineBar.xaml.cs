namespace NeuraviewWPF
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Cyriza;

    /// <summary>
    /// NeuraViews TimeLine bar
    /// </summary>
    public partial class TimelineBar : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Our TimeManager object, this holds the current data time window shown by the tick marks
        /// </summary>
        private TimeManager _timeManager = new TimeManager();
        
        /// <summary>
        /// The Change Time Window button click event
        /// </summary>
        public event RoutedEventHandler ChangeTimeWindowClicked;

        /// <summary>
        /// the INotifyPropertyChanged Member.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper function that invokes the PropertyChanged Event if it is not null
        /// </summary>
        /// <param name="name">the name of the invoked property change</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the timemanager object
        /// </summary>
        public TimeManager TimeManagerObject
        {
            set
            {
                if (value != this._timeManager)
                {
                    // Detach from the old manager first. Otherwise it keeps this control alive and
                    // keeps updating its labels.
                    this._timeManager.TimeWindowChanged -= new TimeWindowChangedRoutedEventHandler(this.OnTimeWindowChanged);
                    this._timeManager = value;
                    this.DataContext = this._timeManager;
                    // Refresh immediately so the labels reflect the new window before its next
                    // change event arrives.
                    this.SetVisibleTime(this._timeManager.StartTimeWindowTimestamp, this._timeManager.EndTimeWindowTimestamp);
                    // Attach after the refresh so a change event cannot interleave with the
                    // initial label fill.
                    this._timeManager.TimeWindowChanged += new TimeWindowChangedRoutedEventHandler(this.OnTimeWindowChanged);
                    this.OnPropertyChanged("TimeManagerObject");
                }
            }

            get
            {
                return this._timeManager;
            }
        }

        /// <summary>
        /// TimelineBar ctor
        /// </summary>
        public TimelineBar()
        {
            this.InitializeComponent();
            // The default manager is wired here, so the setter's unsubscribe always has a matching
            // subscription to remove.
            this._timeManager.TimeWindowChanged += new TimeWindowChangedRoutedEventHandler(this.OnTimeWindowChanged);
            DataContext = _timeManager;
            
        }

        /// <summary>
        /// SetVisibleTime method.  This method accepts a ulong for start time and a ulong for end time.
        /// It uses those values to calculate the proper timebase tick mark values.  It then sets these values
        /// to the tick mark labels.
        /// </summary>
        /// <param name="startTime">start time of time window</param>
        /// <param name="stopTime">stop time of time window, must by greater than the previous veriable</param>
        public void SetVisibleTime(ulong startTime, ulong stopTime)
        {
            // The step count comes from the grid's ten columns. The first column has no label, so
            // only nine ticks are written, and adding or removing columns changes every step.
            int divide = this._timeTickMarksGrid.ColumnDefinitions.Count;
            
            // Integer division over the column count (10). For example, start 1000 and stop 2050
            // give a step of 105, so labels read 1105 to 1945 and the remainder is dropped. If
            // stopTime is less than startTime, the unsigned subtraction wraps and produces huge
            // labels.
            ulong sDivOver = (stopTime - startTime) / (ulong)divide;
            this._ts1.Content = (startTime + sDivOver).ToString();
            this._ts2.Content = (startTime + sDivOver * 2).ToString();
            this._ts3.Content = (startTime + sDivOver * 3).ToString();
            this._ts4.Content = (startTime + sDivOver * 4).ToString();
            this._ts5.Content = (startTime + sDivOver * 5).ToString();
            this._ts6.Content = (startTime + sDivOver * 6).ToString();
            this._ts7.Content = (startTime + sDivOver * 7).ToString();
            this._ts8.Content = (startTime + sDivOver * 8).ToString();
            this._ts9.Content = (startTime + sDivOver * 9).ToString();

            // The offset row divides the manager's scaled window length, not stopTime minus
            // startTime. The two rows agree only if the manager's window matches the arguments
            // passed in.
            double tOffsetDiv = (this._timeManager.TimeWindowLengthScaled / divide);
            // "0.##" keeps at most two decimals, so 12.5 shows as "12.5" and 3 shows as "3".
            this._ts10.Content = (tOffsetDiv).ToString("0.##");
            this._ts11.Content = (tOffsetDiv * 2).ToString("0.##");
            this._ts12.Content = (tOffsetDiv * 3).ToString("0.##");
            this._ts13.Content = (tOffsetDiv * 4).ToString("0.##");
            this._ts14.Content = (tOffsetDiv * 5).ToString("0.##");
            this._ts15.Content = (tOffsetDiv * 6).ToString("0.##");
            this._ts16.Content = (tOffsetDiv * 7).ToString("0.##");
            this._ts17.Content = (tOffsetDiv * 8).ToString("0.##");
            this._ts18.Content = (tOffsetDiv * 9).ToString("0.##");
        }

        /// <summary>
        /// Callback handler for the time manager object TimeWindowChanged Event
        /// </summary>
        /// <param name="sender">the object invoking the event</param>
        /// <param name="e">The event arguments</param>
        private void OnTimeWindowChanged(object sender, TimeWindowChangedRoutedEventArgs e)
        {
            // The event may be raised off the UI thread. Labels may only be touched on the
            // dispatcher thread, so the update is queued rather than run inline.
            base.Dispatcher.BeginInvoke(
            new Action(delegate() { this.SetVisibleTime(e.NewStartTime, e.NewEndTime); }));
        }
        
        /// <summary>
        /// This function is called when the change time window button is clciked
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">the event arguments</param>
        private void _visibleTime_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            if (this.ChangeTimeWindowClicked != null)
            {
                this.ChangeTimeWindowClicked(this, new RoutedEventArgs());
            }
        }
    }
}
