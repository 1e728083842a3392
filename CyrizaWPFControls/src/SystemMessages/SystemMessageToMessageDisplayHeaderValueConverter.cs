/*
 * Turns a message severity into the heading text shown above a message. The severity may be given
 * as a SystemMessageType or as its exact name in a string. Conversion back is not supported.
 */
using System;
using System.Windows.Data;

namespace Cyriza.SystemMessages
{
    class SystemMessageToMessageDisplayHeaderValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SystemMessageType message;

            // A string is accepted only if it matches a name exactly, case included, so
            // "errormessage" throws; null and any other type throw as well.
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

            switch (message)
            {
                // Example: SystemMessageType.ErrorMessage and the string "ErrorMessage" both give
                // "ERROR:".
                case SystemMessageType.ErrorMessage:
                    return "ERROR:";
                case SystemMessageType.NoticeMessage:
                    return "notice:";
                case SystemMessageType.WarningMessage:
                    return "Warning:";
                default:
                    // Reached only by a SystemMessageType value other than the three matched
                    // above, such as an integer cast to the enum.
                    return "Interrupting you for no reason";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way; a write-back throws.
            throw new NotSupportedException();
        }
    }
}
