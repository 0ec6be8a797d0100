/*
 * Formats an amount without its sign, reusing CurrencyConverter's parsing and formatting. It
 * supports one-way bindings only.
 */
using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows the amount without its sign as dollars, e.g. -12.5 gives $12.50.
    /// </summary>
    public class AbsCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CurrencyConverter.Convert(Math.Abs(CurrencyConverter.ToDouble(value)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing makes any two-way binding fail on the way back.
            throw new NotSupportedException();
        }
    }
}
