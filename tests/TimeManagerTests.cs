/*
 * Exercises how TimeManager moves a visible window over a bounded data range: panning, stepped
 * zooming, centring, reacting to a new data range, and converting window lengths to and from
 * display units. Each test builds a manager, runs operations, and checks the start and end through
 * AssertWindow. Expected values are worked by hand from the setup numbers, so changing a setup
 * value means recomputing every assertion that follows it.
 */
using System.Collections.Generic;
using Cyriza;
using Xunit;

namespace Neuraview.Tests
{
    public class TimeManagerTests
    {
        /// <summary>
        /// Sets the data range before the window, which is the order the expected windows below are
        /// worked out against.
        /// </summary>
        private static TimeManager Make(ulong earliest, ulong latest, ulong start, ulong end)
        {
            var tm = new TimeManager();
            tm.SetMaximumTimeWindow(earliest, latest);
            tm.ChangeTimeWindow(start, end);
            return tm;
        }

        private static void AssertWindow(TimeManager tm, ulong start, ulong end)
        {
            Assert.Equal(start, tm.StartTimeWindowTimestamp);
            Assert.Equal(end, tm.EndTimeWindowTimestamp);
        }

        [Fact]
        public void PanMovesByThirtyPercentAndStopsAtBothDataEdges()
        {
            // The window is 10000 long, so a 30 percent step is 3000: forward gives 13000..23000,
            // and backward returns it to 10000..20000.
            var tm = Make(0, 100000, 10000, 20000);
            tm.MoveTimeWindowByPercentage(TimeManager.NAVIGATE_TIME_PERCENTAGE, TimeWindowMoveDirection.FORWARD);
            AssertWindow(tm, 13000, 23000);
            tm.MoveTimeWindowByPercentage(TimeManager.NAVIGATE_TIME_PERCENTAGE, TimeWindowMoveDirection.BACKWARD);
            AssertWindow(tm, 10000, 20000);

            // From 88000..98000, a 3000 step would end at 101000, past the data end of 100000, so
            // the window stops flush at 90000..100000 and keeps its length.
            tm.ChangeTimeWindow(88000, 98000);
            tm.MoveTimeWindowByPercentage(0.3, TimeWindowMoveDirection.FORWARD);
            AssertWindow(tm, 90000, 100000);

            // Going back 3000 from 2000 would pass 0, so the window stops at 0..10000.
            tm.ChangeTimeWindow(2000, 12000);
            tm.MoveTimeWindowByPercentage(0.3, TimeWindowMoveDirection.BACKWARD);
            AssertWindow(tm, 0, 10000);
        }

        [Fact]
        public void ZoomStepsThroughOneTwoFiveSevenAndAHalfAndNeverBelowOneMillisecond()
        {
            // A 1000-long window centred on 5000000 steps up four times to 10000 and then down
            // five times. The last step stays at 1000 because that is the floor.
            var tm = Make(0, 10000000, 5000000 - 500, 5000000 + 500);
            var lengths = new List<ulong>();
            for (int i = 0; i < 4; i++)
            {
                tm.ChangeTimeWindowLengthToNextAutoValue();
                lengths.Add(tm.TimeWindowLength);
            }
            for (int i = 0; i < 5; i++)
            {
                tm.ChangeTimeWindowLengthToPreviousAutoValue();
                lengths.Add(tm.TimeWindowLength);
            }
            Assert.Equal(new ulong[] { 2000, 5000, 7500, 10000, 7500, 5000, 2000, 1000, 1000 }, lengths);
            // The centre is kept while zooming.
            AssertWindow(tm, 4999500, 5000500);
        }

        [Fact]
        public void CenteringNearAnEdgeShiftsTheWindowInsideTheData()
        {
            var tm = Make(0, 100000, 10000, 12000);
            // Centring the 2000-long window on 99500 would give 98500..100500, so it is pushed
            // back to end at 100000. Centring on 300 is pushed to start at 0.
            tm.CenterCurrentTimeWindowOnTimestamp(99500);
            AssertWindow(tm, 98000, 100000);
            tm.CenterCurrentTimeWindowOnTimestamp(300);
            AssertWindow(tm, 0, 2000);
            // A request longer than the data shows all of it.
            tm.CenterNewTimeWindowOnTimestamp(50000, 200000);
            AssertWindow(tm, 0, 100000);
        }

        [Fact]
        public void DataStartingAtZeroOpensWithTheDefaultWindow()
        {
            var tm = new TimeManager();
            tm.SetMaximumTimeWindow(0, 10000000);
            // Only the data range is set, and the window opens 100000 long at the data start.
            AssertWindow(tm, 0, 100000);
        }

        [Fact]
        public void NewDataRangeMovesTheWindowBackInsideAndRaisesTheChange()
        {
            var tm = Make(0, 100000, 10000, 12000);
            TimeWindowChangedRoutedEventArgs raised = null;
            // The handler keeps the last event arguments, so each check on raised sees the most
            // recent change.
            tm.TimeWindowChanged += (s, e) => raised = e;

            // The old window 10000..12000 lies before the new start of 50000, so it moves to begin
            // there and keeps its 2000 length.
            tm.SetMaximumTimeWindow(50000, 200000);
            AssertWindow(tm, 50000, 52000);
            Assert.Equal(50000UL, raised.NewStartTime);
            Assert.Equal(52000UL, raised.NewEndTime);

            // A range only 1000 long cannot hold the 2000 window, so the window shrinks to the
            // whole range.
            tm.SetMaximumTimeWindow(50000, 51000);
            AssertWindow(tm, 50000, 51000);

            // A range shorter than half the window still takes the window in.
            tm = Make(0, 100000, 0, 100000);
            tm.SetMaximumTimeWindow(0, 40000);
            AssertWindow(tm, 0, 40000);

            // An end of 0 gives a range one window long from the start.
            tm = new TimeManager();
            tm.SetMaximumTimeWindow(500000, 0);
            Assert.Equal(600000UL, tm.LatestTimeWindowEndTimestamp);
            AssertWindow(tm, 500000, 600000);
        }

        [Fact]
        public void WindowLengthInAChosenUnitAndBack()
        {
            // A 45000000 window reads as 45 seconds, which means one second is 1000000 timestamp
            // units.
            var tm = Make(0, 100000000, 0, 45000000);
            Assert.Equal(TimeUnits.sec, tm.ScaledTimeUnits);
            Assert.Equal(45, tm.TimeWindowLengthScaled);

            tm.TimeWindowLengthScaled = 2.5;
            Assert.Equal(2500000UL, tm.TimeWindowLength);
            Assert.Equal(TimeUnits.sec, tm.ScaledTimeUnits);
            Assert.Equal(2.5, tm.TimeWindowLengthScaled);

            // Setting 0.25 seconds gives 250000, which now reads as 250 ms because the unit is
            // chosen again from the new length.
            tm.TimeWindowLengthScaled = 0.25;
            Assert.Equal(250000UL, tm.TimeWindowLength);
            Assert.Equal(TimeUnits.ms, tm.ScaledTimeUnits);
            Assert.Equal(250, tm.TimeWindowLengthScaled);
        }

        [Theory]
        [InlineData(TimeUnits.us)]
        [InlineData(TimeUnits.ms)]
        [InlineData(TimeUnits.sec)]
        [InlineData(TimeUnits.min)]
        [InlineData(TimeUnits.hr)]
        public void ScaledValueConvertsBackToTheSameTimestampInEveryUnit(TimeUnits units)
        {
            var tm = new TimeManager();
            // This value is a whole number in every listed unit, so each round trip must return it
            // exactly.
            const ulong timestamp = 3600000000;
            Assert.Equal(timestamp, tm.ConvertScaledToTimestamp(tm.CalculateTimeFromTimestamp(timestamp, units), units));
        }
    }
}
