using System;
using System.Globalization;
using Xamarin.Forms;

namespace BralaVik.Converters
{
    /// <summary>
    /// Turns the arguments of a list's ItemSelected or ItemTapped event into the item, and those of
    /// a switch's Toggled event into the new value; other arguments pass through unchanged.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case SelectedItemChangedEventArgs selectedItemChanged:
                    return selectedItemChanged.SelectedItem;
                case ItemTappedEventArgs itemTapped:
                    return itemTapped.Item;
                case ToggledEventArgs toggled:
                    return toggled.Value;
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
