/*
 * A bindable notification setting for a consumer. Each property setter stores the new value and
 * raises PropertyChanged with that property's name. Setters do nothing when the value is
 * unchanged, using ordinal comparison for strings. The class keeps no other state or logic, so a
 * bound view refreshes only the field that changed.
 */
using System.ComponentModel;

namespace BralaVik.Models
{
    public class NotificationSetting : INotifyPropertyChanged
    {
        private string _displayName;
        private string _details;
        private string _typeId;
        /// <summary>
        /// Both flags default to false, so a new setting starts inactive and hidden until a caller
        /// sets them.
        /// </summary>
        private bool _active;
        private string _value;
        private string _consumerNumber;
        private bool _isVisible;

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Ordinal comparison treats "Sms" and "SMS" as different, and null and "" as
                // different too, so replacing null with "" still raises the event.
                if (string.Equals(_displayName, value, System.StringComparison.Ordinal))
                    return;
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string Details
        {
            get { return _details; }
            set
            {
                if (string.Equals(_details, value, System.StringComparison.Ordinal))
                    return;
                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        public string TypeId
        {
            get { return _typeId; }
            set
            {
                if (string.Equals(_typeId, value, System.StringComparison.Ordinal))
                    return;
                _typeId = value;
                OnPropertyChanged(nameof(TypeId));
            }
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                // Booleans compare directly, so setting the same flag twice in a row raises only
                // one event.
                if (_active == value)
                    return;
                _active = value;
                OnPropertyChanged(nameof(Active));
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (string.Equals(_value, value, System.StringComparison.Ordinal))
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string ConsumerNumber
        {
            get { return _consumerNumber; }
            set
            {
                if (string.Equals(_consumerNumber, value, System.StringComparison.Ordinal))
                    return;
                _consumerNumber = value;
                OnPropertyChanged(nameof(ConsumerNumber));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null, and the null-conditional invoke simply skips
        /// raising it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
