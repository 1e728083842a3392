/*
 * Carries one plotted point's Y coordinate, value text and timestamp as plain public fields, with
 * no logic of its own.
 */
using System;

namespace Cyriza
{
    public class MPlottedPointInfo
    {
        public double DataYCoordinate;
        public String DataValueText;
        public ulong DataTimestamp;
    }
}
