/*
 * Maps a Boolean to the opposite visibility for WPF bindings, and maps a visibility back to a
 * Boolean.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NeuraviewWPF
{
    /// <summary>
	/// Converts a Boolean value to the negation of a Visibility value.  
	/// True values are converted to Visibility.Collapsed, false values are 
	/// converted to Visibility.Visible.
	/// </summary>
	public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything not boxed as a bool, including null, throws instead of falling back to a
            // default visibility.
            if (!(value is bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Visibility))
            {
                throw new InvalidOperationException("The target must be a Visiblity state");
            }

            var visibility = (Visibility)value;
            // Only Visible maps back to false, so both Collapsed and Hidden come back as true, and
            // Convert never produces Hidden.
            return (!visibility.Equals(Visibility.Visible));
        }
        #endregion
    }
}
