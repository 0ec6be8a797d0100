/*
 * Formats a bound date value for display in one direction, reusing
 * DateTimeToDateTimeConverter.ToDateTime to read DateTime, DateTimeOffset or parseable text.
 */
using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows a date as dd/MM/yyyy; null gives an empty text.
    /// </summary>
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToDateTime turns any value it cannot read into null, so such values display the same
            // as null.
            return DateUtil.ToString(DateTimeToDateTimeConverter.ToDateTime(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
