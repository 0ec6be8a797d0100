using System;
using System.Globalization;
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Shows an amount as dollars with two decimals and thousands separators, e.g. 1234.5 gives
    /// $1,234.50 and -12.5 gives -$12.50.
    /// </summary>
    public class CurrencyConverter : IValueConverter
    {
        /// <summary>
        /// The same text as the binding conversion, for page models that build their own text.
        /// </summary>
        public static string Convert(double amount)
        {
            var dollars = InputFormatting.FormatToDollar(Math.Abs(amount).ToString("0.00", CultureInfo.InvariantCulture));
            return amount < 0 ? "-" + dollars : dollars;
        }

        /// <summary>
        /// Numbers, and text that parses as a number, give the amount; anything else gives 0.
        /// </summary>
        public static double ToDouble(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case string text:
                    return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
                default:
                    try
                    {
                        return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return InputFormatting.StripStringToDouble(value?.ToString());
        }
    }
}
