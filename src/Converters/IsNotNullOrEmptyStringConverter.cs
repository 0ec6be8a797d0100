using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// True when the value, as text, is neither null nor empty.
    /// </summary>
    public class IsNotNullOrEmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
