using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows a date as d MMMM yyyy, e.g. 5 March 2021; null gives an empty text.
    /// </summary>
    public class DateTimeToLongDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateUtil.ToString(DateTimeToDateTimeConverter.ToDateTime(value), string.Empty);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
