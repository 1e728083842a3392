/*
 * The units a time window length can be shown in, and the directions a window can be moved.
 */
namespace Cyriza
{
    /// <summary>
    /// Display units for a time window length, in ascending order. Each has one name, the one
    /// shown in the unit lists.
    /// </summary>
    public enum TimeUnits
    {
        us,
        ms,
        sec,
        min,
        hr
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
