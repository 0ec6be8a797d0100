using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BralaVik.Helpers
{
    // Grouping<TK,T> is a simple implementation of a grouping of T and a key of type TK
    // All calls to a Grouping<TK,T> are delegated to the ObservableCollection, with the exception of property 'Key'.
    public class Grouping<TK, T> : ObservableCollection<T>
    {
        TK _key;
        public TK Key
        {
            get { return _key; }
            private set
            {
                // object.Equals tolerates a null key and stops PropertyChanged from firing when
                // the key has not changed.
                if (!object.Equals(_key, value))
                {
                    _key = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
                }
            }
        }

        public Grouping(TK key, IEnumerable<T> items)
        {
            Key = key;
            // Filling Items directly raises no per-item CollectionChanged; a null items argument
            // throws here.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
