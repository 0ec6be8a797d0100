using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows a date and time as dd/MM/yy h.mm am; null gives an empty text.
    /// </summary>
    public class DateTimeToDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// A DateTime, a DateTimeOffset or a text that parses as a date; anything else gives null.
        /// </summary>
        public static DateTime? ToDateTime(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime;
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.LocalDateTime;
                case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed):
                    return parsed;
                default:
                    return null;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTimeUtil.ToShortString(ToDateTime(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
