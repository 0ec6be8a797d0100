/*
 * A bindable discount label; its setter raises PropertyChanged only when the text changes.
 */
using System;
using System.ComponentModel;

namespace BralaVik.Models
{
    public class Discount : INotifyPropertyChanged
    {
        private string _displayDiscountString;

        public string DisplayString
        {
            get => _displayDiscountString;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a change
                // and raises the event.
                if (string.Equals(_displayDiscountString, value, StringComparison.Ordinal)) return;
                _displayDiscountString = value;
                OnPropertyChanged(nameof(DisplayString));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
