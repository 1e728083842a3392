/*
 * Tracks two ranges of microsecond timestamps: the full data range (earliest start to latest end)
 * and the visible window inside it, along with the window length expressed in a chosen display
 * unit. Every change to the visible window goes through ChangeTimeWindow. It clamps the window to
 * the data range, recalculates the length, display unit and scaled limits, then raises
 * TimeWindowChanged and PropertyChanged. Zooming, centering, panning and the length and unit
 * setters all compute a start and an end and hand them to it. SetMaximumTimeWindow updates the
 * data range and moves the window back inside when needed. One lock object guards these updates,
 * and because C# locks are reentrant the nested calls on one thread do not block.
 */
using System;
using System.Linq;
using System.ComponentModel;     //For INotifyPropertyChanged so we can bind


namespace Cyriza
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings refresh; notices name properties by
    /// string, so renaming a property means updating the matching OnPropertyChanged strings.
    /// </summary>
    public class TimeManager : INotifyPropertyChanged
    {
        #region Class private variables
        /// <summary>
        /// Timestamps are microseconds, as the conversion factors below show; both defaults are
        /// 100000 us, i.e. 100 ms, matching the scaled default of 100 in ms.
        /// </summary>
        private ulong _latestTimeWindowEndTimestamp = 100000;    //sets a default
        private ulong _timeWindowLength = 100000;               //sets a default
        /// <summary>
        /// Cached length in _scaledTimeUnits, kept in step with _timeWindowLength by
        /// ChangeTimeWindow.
        /// </summary>
        private double _timeWindowLengthScaled = 100;
        /// <summary>
        /// Limits in scaled units: the minimum is MINIMUM_WINDOW_TIMEFRAME and the maximum is the
        /// full data range, both recalculated whenever the unit or data range changes.
        /// </summary>
        private double _minimumTimeWindowLengthScaled = 1;
        private double _maximumTimeWindowLengthScaled = 100;
        private TimeUnits _scaledTimeUnits = TimeUnits.ms;    //ms is default stating point for real data
        /// <summary>
        /// Held by SetMaximumTimeWindow, ScaledTimeUnits and ChangeTimeWindow, which call each
        /// other while holding it; this works because a lock is reentrant on the same thread.
        /// </summary>
        private object _lockObject = new object();  //creates a new object to act as key for locking the thread
        #endregion

        #region const variables
        /// <summary>
        /// Smallest window in microseconds; CenterNewTimeWindowOnTimestamp widens shorter requests
        /// to it and zooming in never goes below it.
        /// </summary>
        private const ulong MINIMUM_WINDOW_TIMEFRAME = 1000;    //1000us
        /// <summary>
        /// Share of the window length one pan step moves, e.g. 0.3 of a 10000 us window is 3000 us;
        /// callers pass it to MoveTimeWindowByPercentage.
        /// </summary>
        public const double NAVIGATE_TIME_PERCENTAGE = 0.3;
        #endregion

        #region Event Declarations and Dispatchers
        //We use this event to tell the GUI when a property has changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region General Stuff

        public ulong EarliestTimeWindowStartTimestamp
        {
            get
            {
                return _earliestTimeWindowStartTimestamp;
            }

            // Assignments route through SetMaximumTimeWindow so the other bound is kept, notices
            // fire and the visible window is moved back in range.
            private set
            {
                if (value != _earliestTimeWindowStartTimestamp)
                {
                    SetMaximumTimeWindow(value, LatestTimeWindowEndTimestamp);
                }
            }
        }

        public ulong LatestTimeWindowEndTimestamp
        {
            get
            {
                return _latestTimeWindowEndTimestamp;
            }

            private set
            {
                if (value != _latestTimeWindowEndTimestamp)
                {
                    // Keeps the current earliest start and changes only the end.
                    SetMaximumTimeWindow(EarliestTimeWindowStartTimestamp, value);
                }
            }
        }

        public double MinimumTimeWindowLengthScaled
        {
            get
            {
                return _minimumTimeWindowLengthScaled;
            }

            // Assigned only by ScaledTimeUnits and ChangeTimeWindow after the unit or range
            // changes.
            private set
            {
                if (value != _minimumTimeWindowLengthScaled)
                {
                    _minimumTimeWindowLengthScaled = value;
                    OnPropertyChanged("MinimumTimeWindowLengthScaled");
                }
            }
        }
        public double MaximumTimeWindowLengthScaled
        {
            get
            {
                return _maximumTimeWindowLengthScaled;
            }

            private set
            {
                if (value != _maximumTimeWindowLengthScaled)
                {
                    _maximumTimeWindowLengthScaled = value;
                    OnPropertyChanged("MaximumTimeWindowLengthScaled");
                }
            }
        }


        /// <summary>
        /// Sets the maximum time window values. It then clips the visible window such that it does not fall outside these bounds.
        /// Sets to 0 if we want to check whether our current window is out of bounds of the new time window.
        /// Assumes units are timestamps
        /// </summary>
        /// <param name="earliestStartTime"></param>
        /// <param name="latestEndTime"></param>
        public void SetMaximumTimeWindow(ulong earliestStartTime, ulong latestEndTime)
        {
            //ensures we have a valid time frame passed in
            if (earliestStartTime >= latestEndTime && latestEndTime != 0)
                return;

            // The guard above lets latestEndTime 0 through with any start, so the end handling
            // below must cope with it.
            lock (_lockObject)
            {
                // Either flag being true triggers the limit and clipping work below.
                bool isEarliestTimeWindowStartChanged =  false;

                //Set the earliest time
                //check for same value, for performance of binding
                if (earliestStartTime != _earliestTimeWindowStartTimestamp)
                {
                    _earliestTimeWindowStartTimestamp = earliestStartTime;
                    isEarliestTimeWindowStartChanged = true;
                    OnPropertyChanged("EarliestTimeWindowStartTimestamp");
                }

                bool isLatestTimeWindowEndChanged = false;
                
                //set the latest time
                //check for same value, for performance of binding
                if (latestEndTime != _latestTimeWindowEndTimestamp)
                {
                    // An end of 0 makes the range one window length long, e.g. start 0 with
                    // length 100000 gives a data range of 0 to 100000.
                    if (latestEndTime == 0) //this gets the timestamp without corrupting our earliest start time which was already correctly set
                    {
                        _latestTimeWindowEndTimestamp = _earliestTimeWindowStartTimestamp + TimeWindowLength;   
                    }
                    else
                    {
                        _latestTimeWindowEndTimestamp = latestEndTime;
                    }
                    isLatestTimeWindowEndChanged = true;
                    OnPropertyChanged("LatestTimeWindowEndTimestamp");
                }

                


    

                //Reset both the visible and the visible time window's scaled limits. 
                //It doesn't really make sense to call this if both properties didn't actually change. Mathematically leaves the same values
                if ((isLatestTimeWindowEndChanged || isEarliestTimeWindowStartChanged))
                {
                    // Recomputed in the current display unit, e.g. a 0 to 100000 range in ms gives
                    // 100.
                    MaximumTimeWindowLengthScaled = CalculateTimeFromTimestamp(LatestTimeWindowEndTimestamp - EarliestTimeWindowStartTimestamp, _scaledTimeUnits);

                    //we need to make sure we clip the end times -- this isn't exactly up to spec, ideally would adjust BOTH times to zoom out until it fits
                    //  But doing it this way maintains the same length when the time window moved outside our acceptable window
                    if (StartTimeWindowTimestamp < _earliestTimeWindowStartTimestamp)
                    {
                        //Reset the window to include the starttime. Center the timestamp
                        ulong desiredCenterTimestamp = _earliestTimeWindowStartTimestamp + TimeWindowLength / 2;   //center the timestamp
                        // Passing earliest plus half a length as the center starts the window
                        // exactly at the new earliest start with its length kept, e.g. earliest
                        // 5000, length 2000 gives center 6000 and window 5000 to 7000.
                        CenterNewTimeWindowOnTimestamp(desiredCenterTimestamp, TimeWindowLength);
                    }

                    else if (_latestTimeWindowEndTimestamp < EndTimeWindowTimestamp)    //make sure max length can still be displayed
                    {
                        // Centering half a length before the new end makes the window end at the
                        // latest end, e.g. latest 50000, length 2000 gives center 49000 and window
                        // 48000 to 50000. A latest end under half a length centers on 0, so the
                        // window starts at the earliest start and is cut at the latest end.
                        ulong desiredCenterTimestamp = _latestTimeWindowEndTimestamp - Math.Min(TimeWindowLength / 2, _latestTimeWindowEndTimestamp);   //center the timestamp
                        CenterNewTimeWindowOnTimestamp(desiredCenterTimestamp, TimeWindowLength);
                    }
                }
            }
        }

 

        #endregion


        #region Visible Time Window
        /// <summary>
        /// Visible bounds, written only in ChangeTimeWindow, which keeps start below end and both
        /// within the data range. They start as 0 to the default window length.
        /// </summary>
        private ulong _startTimeWindowTimestamp;
        private ulong _endTimeWindowTimestamp = 100000;
        private ulong _earliestTimeWindowStartTimestamp;

        public ulong StartTimeWindowTimestamp
        {
            get { return _startTimeWindowTimestamp; }
            // Setting one edge keeps the other, so the length changes rather than the window
            // moving; a value at or past the other edge is ignored by ChangeTimeWindow.
            set { ChangeTimeWindow(value, EndTimeWindowTimestamp); }
        }

        public ulong EndTimeWindowTimestamp
        {
            get { return _endTimeWindowTimestamp; }
            set { ChangeTimeWindow(StartTimeWindowTimestamp, value); }
        }

        public ulong TimeWindowLength
        {
            get { return _timeWindowLength; }
            set
            {
                // The center comes from the old length, so resizing keeps the middle fixed, e.g.
                // start 10000, length 4000, new length 2000 gives center 12000 and window 11000 to
                // 13000.
                ulong currentCenteredTimestamp = StartTimeWindowTimestamp + (TimeWindowLength / 2);
                CenterNewTimeWindowOnTimestamp(currentCenteredTimestamp, value);
            }
        }

        


        //GUI Fields. We cache these to prevent excess calculation
        public double TimeWindowLengthScaled
        {
            get
            {
                return _timeWindowLengthScaled;
            }
            set
            {
                // Converts in the current unit, e.g. 2.5 in sec gives 2,500,000 us;
                // ChangeTimeWindow may then clamp the window and re-choose the unit.
                TimeWindowLength = ConvertScaledToTimestamp(value, ScaledTimeUnits);
            }
        }

        public TimeUnits ScaledTimeUnits
        {
            get
            {
                return _scaledTimeUnits;
            }

            set
            {
                if (value != _scaledTimeUnits)
                {
                    lock (_lockObject)
                    {
                        _scaledTimeUnits = value;

                        //recalculate scaled values with new units
                        // Reads the current scaled number in the new unit, so switching 100 ms to
                        // sec requests 100,000,000 us; ChangeTimeWindow may clamp that and pick a
                        // unit from the new length, replacing the one just set.
                        TimeWindowLength = ConvertScaledToTimestamp(TimeWindowLengthScaled, _scaledTimeUnits);


                        //recalculate our maximum and minimum time windows
                        MaximumTimeWindowLengthScaled = CalculateTimeFromTimestamp(LatestTimeWindowEndTimestamp - EarliestTimeWindowStartTimestamp, _scaledTimeUnits);
                        // Limits use whatever unit _scaledTimeUnits holds after the length change
                        // above.
                        MinimumTimeWindowLengthScaled = CalculateTimeFromTimestamp(MINIMUM_WINDOW_TIMEFRAME, _scaledTimeUnits);
                    }
                    // Raised outside the lock, after the length and limits are updated.
                    OnPropertyChanged("ScaledTimeUnits");
                }
            }
        }
        #endregion

        #region Change Time Window Functions

        /// <summary>
        /// picks the next larger auto time window length, keeping the current center
        /// </summary>
        public void ChangeTimeWindowLengthToNextAutoValue()
        {
            //starting from current timeframe, find next highest auto timeframe
            ulong newWindowLength = GetNextLargestAutoTimeWindowLength(TimeWindowLength);

            // The center is taken before the length changes, so zooming keeps the middle in place.
            ulong currentCenteredTimestamp = StartTimeWindowTimestamp + (TimeWindowLength / 2);
            CenterNewTimeWindowOnTimestamp(currentCenteredTimestamp, newWindowLength);
        }

        public void ChangeTimeWindowLengthToPreviousAutoValue()
        {
            //starting from current timeframe, find next lowest auto timeframe
            ulong newWindowLength = GetNextSmallestAutoTimeWindowLength(TimeWindowLength);

            ulong currentCenteredTimestamp = StartTimeWindowTimestamp + (TimeWindowLength / 2);
            CenterNewTimeWindowOnTimestamp(currentCenteredTimestamp, newWindowLength);
        }


        /// <summary>
        /// Zoom steps within each power of ten: 1, 2, 5, 7.5, then 1 of the next power.
        /// </summary>
        private readonly double[] BASE_TIME_ZOOM_VALUES = new double[] { 1, 2, 5, 7.5 };


        private ulong GetNextLargestAutoTimeWindowLength(ulong currentVisibleTimeframe)
        {
            // Splits the length into power and mantissa, e.g. 3000 gives power 3 and mantissa 3.
            int power = (int)Math.Log10(currentVisibleTimeframe);
            double mantissa = currentVisibleTimeframe / Math.Pow(10, power);

            foreach (double baseValue in BASE_TIME_ZOOM_VALUES)
            {
                // The strict comparison always moves up a step: 3000 gives 5000, 2000 gives 5000,
                // 1000 gives 2000, and 8000 finds no step and falls through to 10000.
                if (mantissa < baseValue)
                {
                    return (ulong)(baseValue * Math.Pow(10, power));

                }
            }

            //didn't find larger time, hit largest behavior, searching next highest power of ten
            return (ulong)(BASE_TIME_ZOOM_VALUES[0] * Math.Pow(10, power + 1));

        }
        private ulong GetNextSmallestAutoTimeWindowLength(ulong currentVisibleTimeframe)
        {

            int power = (int)Math.Log10(currentVisibleTimeframe); //floor of this number is easier than finding the uint division that when multiplied gets us the value
            double mantissa = currentVisibleTimeframe / Math.Pow(10, power);

            // Searches from the largest step down for the first one below the mantissa, e.g. 5000
            // gives 2000 and 8000 gives 7500.
            for (int i = BASE_TIME_ZOOM_VALUES.Length - 1; i >= 0; i--)
            {

                if (mantissa > BASE_TIME_ZOOM_VALUES[i])
                {
                    return (ulong)(BASE_TIME_ZOOM_VALUES[i] * Math.Pow(10, power));
                }
            }

            // A mantissa of 1 finds no smaller step and falls to 7.5 of the previous power, e.g.
            // 10000 gives 7500, while 1000 gives 750, which is raised to 1000.
            ulong returnValue = (ulong)(BASE_TIME_ZOOM_VALUES[BASE_TIME_ZOOM_VALUES.Length - 1] * Math.Pow(10, power - 1));
            if (returnValue < MINIMUM_WINDOW_TIMEFRAME)
                returnValue = MINIMUM_WINDOW_TIMEFRAME;

            return returnValue;
        }

        /// <summary>
        /// Tries to center current visible window around the desired timestamp. May need to adjust window if the limits of
        /// edges of the data time window
        /// </summary>
        /// <param name="desiredCenterTimestamp"></param>
        public void CenterCurrentTimeWindowOnTimestamp(ulong desiredCenterTimestamp)
        {
            // Keeps the current length; the window can still shift or shrink to stay inside the
            // data range.
            CenterNewTimeWindowOnTimestamp(desiredCenterTimestamp, TimeWindowLength);
        }

        /// <summary>
        /// Tries to center a new desired visible window. May need to adjust window if the limits of
        /// edges of the data time window change
        /// Used if you want to change time window length but center on a timestamp.
        /// </summary>
        /// <param name="desiredCenteredTimestamp"></param>
        /// <param name="desiredTimeWindowLength"></param>
        public void CenterNewTimeWindowOnTimestamp(ulong desiredCenteredTimestamp, ulong desiredTimeWindowLength)
        {
            // Requests under 1000 us are widened to 1000.
            ulong timeWindowLength = Math.Max(desiredTimeWindowLength, MINIMUM_WINDOW_TIMEFRAME);

            ulong desiredStartTimestamp = desiredCenteredTimestamp - timeWindowLength / 2;

            //default to the earliest start, use the desired start if it doesn't underflow
            ulong updatedStartTimestamp = EarliestTimeWindowStartTimestamp;
            // The desired start is used only when half the length is below the center, so the
            // subtraction above did not wrap below zero; otherwise the window starts at the
            // earliest start.
            if (timeWindowLength / 2 < desiredCenteredTimestamp)
                updatedStartTimestamp = desiredStartTimestamp;

            //Check 1) the start timestamp is in bounds
            if (updatedStartTimestamp < EarliestTimeWindowStartTimestamp)
                updatedStartTimestamp = EarliestTimeWindowStartTimestamp;


            //Check 2) the end timestamp is in bounds
            ulong updatedEndTimestamp = updatedStartTimestamp + timeWindowLength;

            //Since the start time has already been checked, if the end time is out of  bounds
            if (updatedEndTimestamp > LatestTimeWindowEndTimestamp)
            {
                //Shift the start window back the amount of the offset
                ulong offset = updatedEndTimestamp - LatestTimeWindowEndTimestamp;
                // Shifts the start back by the overshoot when possible; updatedEndTimestamp is
                // left as is and ChangeTimeWindow clamps it, e.g. latest 100000, center 99500,
                // length 2000 gives 98500 to 100500, start 98000, final window 98000 to 100000.
                if (offset <= updatedStartTimestamp && updatedStartTimestamp - offset >= EarliestTimeWindowStartTimestamp)
                    updatedStartTimestamp -= offset;
                else
                    updatedEndTimestamp = LatestTimeWindowEndTimestamp; //zoomed in too much, this corrects for that.
            }

            // When the shift was not possible the end was set to the latest end, so the window is
            // shorter than asked, e.g. 200000 over a 0 to 100000 range becomes 0 to 100000.
            ChangeTimeWindow(updatedStartTimestamp, updatedEndTimestamp);

        }

        /// <summary>
        /// This changes the start time and the end time at the same time and then fires an event for the timebar to update.
        /// This prevents a start and stop event being raised for each change in time, should both need to change
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public void ChangeTimeWindow(ulong startTime, ulong endTime)
        {
            //if our inbounds are unchanged, quit
            if (startTime == _startTimeWindowTimestamp && endTime == _endTimeWindowTimestamp)
                return;

            // Rejects empty or reversed windows before taking the lock; the unchanged check above
            // also runs unlocked.
            if (startTime >= endTime)
                return;

            lock (_lockObject)
            {
                // Each edge is clamped on its own, so a window partly outside the range is
                // shortened rather than moved.
                if (startTime < _earliestTimeWindowStartTimestamp)
                    startTime = _earliestTimeWindowStartTimestamp;
                if (endTime > _latestTimeWindowEndTimestamp)
                    endTime = _latestTimeWindowEndTimestamp;

                bool isStartChanged = false;
                //set the time, but check for same value for performance of binding
                if (startTime != _startTimeWindowTimestamp)
                {
                    _startTimeWindowTimestamp = startTime;
                    isStartChanged = true;
                }

                bool isEndChanged = false;

                if (endTime != _endTimeWindowTimestamp)
                {
                    _endTimeWindowTimestamp = endTime;
                    isEndChanged = true;
                }

                if (isStartChanged || isEndChanged)
                {
                    ulong newTimeWindowLength = _endTimeWindowTimestamp - _startTimeWindowTimestamp;
                    // Unit, scaled length and limits are recomputed only when the length changes,
                    // so a pure pan keeps the current unit.
                    if (newTimeWindowLength != _timeWindowLength)
                    {
                        _timeWindowLength = newTimeWindowLength;
                        OnPropertyChanged("TimeWindowLength");

                        //update scaled units
                        _scaledTimeUnits = CalculateScaledTimeUnitsForTimestamp(_timeWindowLength);
                        // The unit is chosen from the new length first, e.g. 45,000,000 us picks
                        // sec and gives a scaled length of 45.
                        _timeWindowLengthScaled = CalculateTimeFromTimestamp(_timeWindowLength, _scaledTimeUnits);

                        OnPropertyChanged("TimeWindowLengthScaled");
                        OnPropertyChanged("ScaledTimeUnits");

                        MaximumTimeWindowLengthScaled = CalculateTimeFromTimestamp(LatestTimeWindowEndTimestamp - EarliestTimeWindowStartTimestamp, _scaledTimeUnits);
                        MinimumTimeWindowLengthScaled = CalculateTimeFromTimestamp(MINIMUM_WINDOW_TIMEFRAME, _scaledTimeUnits);
                    }

                    // Raised while the lock is held, after the length notices and before the start
                    // and end notices.
                    if (TimeWindowChanged != null)
                    {
                        TimeWindowChanged(this, new TimeWindowChangedRoutedEventArgs
                            {
                                NewStartTime = _startTimeWindowTimestamp,
                                NewEndTime = _endTimeWindowTimestamp
                            });
                    }
                }
                if (isStartChanged)
                {
                    OnPropertyChanged("StartTimeWindowTimestamp");
                }
                if (isEndChanged)
                {
                    OnPropertyChanged("EndTimeWindowTimestamp");
                }
            }
        }


        //percentage 0 to 1 representing percentage between 0 and 100%.
        public void MoveTimeWindowByPercentage(double percentage, TimeWindowMoveDirection moveDirection)
        {
            // The step is a share of the current length, e.g. 0.3 of 10000 is 3000 us; only the
            // start moves.
            ulong amountToMove = (ulong)(TimeWindowLength * percentage);
            ulong newStartTimestamp = StartTimeWindowTimestamp;

            if (moveDirection == TimeWindowMoveDirection.Forward)
            {
                if (EndTimeWindowTimestamp + amountToMove <= LatestTimeWindowEndTimestamp)
                {
                    newStartTimestamp += amountToMove;
                }
                else //its too big, move it so the end is against the time divide
                {
                    // An overshoot makes the window end at the latest end, e.g. latest 100000 and
                    // length 10000 give start 90000.
                    newStartTimestamp = LatestTimeWindowEndTimestamp - TimeWindowLength;
                }
            }
            else
            {
                // The first test keeps the subtraction from wrapping below zero; if either test
                // fails the window starts at the earliest start.
                if (amountToMove < StartTimeWindowTimestamp && (StartTimeWindowTimestamp - amountToMove >= EarliestTimeWindowStartTimestamp))
                {
                    newStartTimestamp -= amountToMove;
                }
                else //its too big, move it so the end is against the time divide
                {
                    newStartTimestamp = EarliestTimeWindowStartTimestamp;
                }
            }

            // The end is the new start plus the unchanged length; ChangeTimeWindow still clamps it
            // to the data range.
            ulong newEndTimestamp = newStartTimestamp + TimeWindowLength;
            ChangeTimeWindow(newStartTimestamp, newEndTimestamp);
        }
        #endregion


        #region Conversion Functions

        //Grab the correct devider constant, mutliply by value to set timestamp
        public ulong ConvertScaledToTimestamp(double scaledValue, TimeUnits scaledTimeUnits)
        {
            // Multiplies by the unit's size in microseconds and truncates toward zero, e.g. 1.5
            // min gives 90,000,000.
            switch (scaledTimeUnits)
            {
                case TimeUnits.hr:
                    return (ulong)(scaledValue * 3.6e+9);

                case TimeUnits.min:
                    return (ulong)(scaledValue * 60e+6);

                case TimeUnits.sec:
                    return (ulong)(scaledValue * 1e+6);

                case TimeUnits.us:
                    return (ulong)scaledValue;

                case TimeUnits.ms:
                default:
                    return (ulong)(scaledValue * 1e+3);

            }
        }

        private TimeUnits CalculateScaledTimeUnitsForTimestamp(ulong timestamp)
        {
            // Below 1000 us the unit is us.
            if (timestamp < MINIMUM_WINDOW_TIMEFRAME)
                return TimeUnits.us;

            // Picks a unit by power of ten, switching at one minute and one hour: 45,000,000
            // (power 7, mantissa 4.5) gives sec, 60,000,000 (mantissa 6) gives min, 3,600,000,000
            // (power 9, mantissa 3.6) gives hr.
            int power = (int)Math.Log10(timestamp);
            double mantissa = timestamp / Math.Pow(10, power);

            // Powers 3 to 5, i.e. 1 ms up to under 1 s, give ms; powers above 9 fall through to
            // hr.
            switch (power)
            {
                case 3:
                case 4:
                case 5:
                    return TimeUnits.ms;

                case 6:
                    return TimeUnits.sec;

                case 7:
                    if (mantissa < 6)
                        return TimeUnits.sec;
                    return TimeUnits.min;

                case 8:
                    return TimeUnits.min;

                case 9:
                    if (mantissa < 3.6)
                        return TimeUnits.min;


                    return TimeUnits.hr;

            }

            //defaults to hours
            return TimeUnits.hr;

        }

        /// <summary>
        /// Divides microseconds by the unit size and keeps the fraction, e.g. 90,000,000 in min
        /// gives 1.5; us returns the raw count.
        /// </summary>
        public double CalculateTimeFromTimestamp(ulong timestamp, TimeUnits unitsToConvertTo)
        {
            switch (unitsToConvertTo)
            {
                case TimeUnits.hr:
                    return timestamp / 3.6e+9;

                case TimeUnits.min:
                    return timestamp / 60e+6;

                case TimeUnits.sec:
                    return timestamp / 1e+6;

                case TimeUnits.ms:
                    return timestamp / 1e+3;

                case TimeUnits.us:
                default:
                    return timestamp;

            }
        }

        #endregion


        #region Events

        /// <summary>
        /// Raised by ChangeTimeWindow with the new start and end whenever either edge actually
        /// changes, including after clamping.
        /// </summary>
        public event TimeWindowChangedRoutedEventHandler TimeWindowChanged;

        #endregion

    }
}
