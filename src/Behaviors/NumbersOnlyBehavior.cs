/*
 * Filters an Entry's text down to digits after each change, optionally capped at MaxDigits, by
 * writing the filtered text back into the Entry.
 */
using System.Linq;
using Xamarin.Forms;

namespace BralaVik.Behaviors
{
    /// <summary>
    /// Keeps only the digits of what is typed into the entry, and at most MaxDigits of them when
    /// MaxDigits is above zero.
    /// </summary>
    public class NumbersOnlyBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaxDigitsProperty = BindableProperty.Create(nameof(MaxDigits), typeof(int), typeof(NumbersOnlyBehavior), 0);

        public int MaxDigits
        {
            get { return (int)GetValue(MaxDigitsProperty); }
            set { SetValue(MaxDigitsProperty, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or cleared text is left as it is.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            // Example: "a1b2c3" gives "123", and with MaxDigits 2 it becomes "12".
            var digits = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
            if (MaxDigits > 0 && digits.Length > MaxDigits)
            {
                digits = digits.Substring(0, MaxDigits);
            }

            // Setting Text raises TextChanged again. On that second pass the text is already
            // filtered, so this comparison stops the loop.
            if (digits != e.NewTextValue)
            {
                ((Entry)sender).Text = digits;
            }
        }
    }
}
