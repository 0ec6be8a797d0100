using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows an amount as dollars, with a credit (below zero) marked CR: 12.5 gives $12.50 and -12.5 gives $12.50 CR.
    /// </summary>
    public class CurrencyCRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var amount = CurrencyConverter.ToDouble(value);
            return amount < 0 ? CurrencyConverter.Convert(-amount) + " CR" : CurrencyConverter.Convert(amount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
