/*
 * Holds one string for a list item and raises PropertyChanged only when a different value is
 * assigned, so bound views can refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BralaVik.PageModels
{
    public class ApplianceListItem : INotifyPropertyChanged
    {
        string content;
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                // Ordinal comparison skips the event when identical text, or null over null, is
                // assigned again.
                if (string.Equals(content, value, StringComparison.Ordinal))
                {
                    return;
                }
                content = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Content)));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy makes the null check and the call use the same handler list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
