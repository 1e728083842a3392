/*
 * Maps a message severity to a new solid brush for the message's heading colour. The severity may
 * be given as a SystemMessageType or as its exact name in a string. Conversion back is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Cyriza.SystemMessages
{
    class SystemMessageTypeToColorValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SystemMessageType message;
            
            // Same parsing rules as the header converter: a string must match a name exactly, case
            // included, and null or any other type throws.
            if (!(value is SystemMessageType))
            {
                string stringValue = value as string;
                if (stringValue != null)
                {
                    if (string.Compare(stringValue, "ErrorMessage") == 0)
                    {
                        message = SystemMessageType.ErrorMessage;
                    }
                    else if (string.Compare(stringValue, "NoticeMessage") == 0)
                    {
                        message = SystemMessageType.NoticeMessage;
                    }
                    else if (string.Compare(stringValue, "WarningMessage") == 0)
                    {
                        message = SystemMessageType.WarningMessage;
                    }
                    else
                    {
                        throw new InvalidOperationException("The string value to convert must be a SystemMessageType");
                    }
                }
                else
                {
                    throw new InvalidOperationException("The value to convert must be convertible to a SystemMessageType");
                }
            }
            else
            {
                message = (SystemMessageType)value;
            }

            // Example: the string "WarningMessage" is parsed above into WarningMessage and returns
            // the brush from the warning case here.
            switch (message)
            {
                case SystemMessageType.ErrorMessage:
                    // Each call builds a new brush from the hex colour string, so brushes are
                    // never shared between bindings.
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF8D0D00")); 
                case SystemMessageType.NoticeMessage:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF00478D")); 
                case SystemMessageType.WarningMessage:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF8D6000"));
                default:
                    // Values outside the three matched severities get a black brush instead of
                    // throwing.
                    return new SolidColorBrush(Colors.Black);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; a write-back throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
}
