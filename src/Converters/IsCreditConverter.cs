using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// True when the amount is below zero, which the account shows as a credit.
    /// </summary>
    public class IsCreditConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CurrencyConverter.ToDouble(value) < 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
