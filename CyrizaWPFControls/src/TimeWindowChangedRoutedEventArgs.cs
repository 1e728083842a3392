/*
 * Carries the new visible window that TimeManager raises. It has no WPF base class, so the time
 * logic runs where WPF does not.
 */
using System;

namespace Cyriza
{
    public delegate void TimeWindowChangedRoutedEventHandler(Object sender, TimeWindowChangedRoutedEventArgs e);

    public class TimeWindowChangedRoutedEventArgs : EventArgs
    {
        /// <summary>
        /// First visible timestamp, in microseconds.
        /// </summary>
        public ulong NewStartTime { get; set; }

        /// <summary>
        /// Last visible timestamp, in microseconds.
        /// </summary>
        public ulong NewEndTime { get; set; }
    }
}
