/*
 * The units a time window length can be shown in, and the directions a window can be moved. The
 * files name them in several spellings; each unit is declared once and the others are aliases.
 */
namespace Cyriza
{
    /// <summary>
    /// Display units for a time window length. TimeManager uses us, ms, sec, min and hr;
    /// ChangeVisibleTimeframe uses the long names; TimeEditor lists NTP, Ts, s and Ms, its four
    /// units in the same ascending order as ChangeVisibleTimeframe's.
    /// </summary>
    public enum TimeUnits
    {
        us,
        ms,
        sec,
        min,
        hr,

        Microseconds = us,
        Milliseconds = ms,
        Seconds = sec,
        Minutes = min,

        NTP = us,
        Ts = ms,
        s = sec,
        Ms = min
    }

    /// <summary>
    /// Direction of a pan; MainWindow uses the upper-case names, TimeManager the other.
    /// </summary>
    public enum TimeWindowMoveDirection
    {
        FORWARD,
        BACKWARD,

        Forward = FORWARD,
        Backward = BACKWARD
    }
}
