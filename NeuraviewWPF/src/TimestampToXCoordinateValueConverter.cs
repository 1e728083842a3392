/*
 * Turns a timestamp into a horizontal pixel offset within a plot by scaling its distance from the
 * first visible timestamp to the plot width. A multi-binding supplies four values in a fixed
 * order: width, first visible timestamp, last visible timestamp, and the timestamp to place. Each
 * value must be boxed as exactly the expected type, or an ArgumentException names the failing
 * slot.
 */
using System;
using System.Windows.Data;

namespace NeuraviewWPF
{
    /// <summary>
    /// Converts two timestamps to X coordinate values.
    /// Computaions are based on the plot area width and the range between timestamp1 and timestamp2.
    /// </summary>
    public class TimestampToXCoordinateValueConverter : IMultiValueConverter
    {

        /// <summary>
        /// Positions in the multi-binding's values array; the binding's order must match these,
        /// since each slot is type-checked on its own.
        /// </summary>
        private const uint WIDTH_VALUE_INDEX = 0;
        private const uint FIRST_TIMESTAMP_VALUE_INDEX = 1;
        private const uint LAST_TIMESTAMP_VALUE_INDEX = 2;
        private const uint TIMESTAMP_TO_CONVERT_VALUE_INDEX = 3;
        
        // Converts to an X coordinate value
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //
            // Get the width of the plot area.
            //
            double plotAreaWidth = 0;
            // The is-check needs an exact boxed double, so a width bound as an int or a float
            // throws here.
            if (values[WIDTH_VALUE_INDEX] is double)
            {
                plotAreaWidth = (double)(values[WIDTH_VALUE_INDEX]);
            }
            else
            {
                throw new ArgumentException("values[" + WIDTH_VALUE_INDEX + "] must be bound to the plot area width which is a double");
            }

            
            //
            // Get the first visible timestamp.
            //
            UInt64 firstVisibleTimestamp = 0;
            if (values[FIRST_TIMESTAMP_VALUE_INDEX] is UInt64)
            {
                firstVisibleTimestamp = (UInt64)(values[FIRST_TIMESTAMP_VALUE_INDEX]);
            }
            else
            {
                throw new ArgumentException("values[" + FIRST_TIMESTAMP_VALUE_INDEX + "] must be bound to the first visible timestamp which is an UInt64");
            }

            //
            // Get the last visible timestamp.
            //
            UInt64 lastVisibleTimestamp = 0;
            if (values[LAST_TIMESTAMP_VALUE_INDEX] is UInt64)
            {
                lastVisibleTimestamp = (UInt64)(values[LAST_TIMESTAMP_VALUE_INDEX]);
            }
            else
            {
                throw new ArgumentException("values[" + LAST_TIMESTAMP_VALUE_INDEX + "] must be bound to the last visible timestamp which is an UInt64");
            }

            //
            // Get the timestamp to convert.
            //
            UInt64 timestampToConvert = 0;
            if (values[TIMESTAMP_TO_CONVERT_VALUE_INDEX] is UInt64)
            {
                timestampToConvert = (UInt64)(values[TIMESTAMP_TO_CONVERT_VALUE_INDEX]);
            }
            else
            {
                throw new ArgumentException("values[" + TIMESTAMP_TO_CONVERT_VALUE_INDEX + "] must be bound to the timestamp to convert which is an UInt64");
            }

            // Example: width 500, first 1000, last 2000 and timestamp 1500 give 500 * (500 / 1000)
            // = 250. The offset is taken as a double, so a timestamp before the first visible one
            // gives a negative X. Equal first and last timestamps divide by zero, giving infinity
            // or NaN rather than an exception.
            double xCoordValue = ((double)timestampToConvert - firstVisibleTimestamp) * (plotAreaWidth / (lastVisibleTimestamp - firstVisibleTimestamp));

            return xCoordValue;
        }

        /// <summary>
        /// Returns null, so the converter only works toward the target.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // No need to support
            return null;
        }
    }
}
