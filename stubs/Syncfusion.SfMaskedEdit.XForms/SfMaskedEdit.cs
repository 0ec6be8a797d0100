// Stands in for Syncfusion.SfMaskedEdit.XForms (Syncfusion.XForms.MaskedEdit.SfMaskedEdit): an entry that fits its text to a mask.
using System.Text;
using Xamarin.Forms;

namespace Syncfusion.XForms.MaskedEdit
{
    /// <summary>What Value holds of the masked text.</summary>
    public enum MaskFormat
    {
        ExcludePromptAndLiterals,
        IncludePrompt,
        IncludeLiterals,
        IncludePromptAndLiterals
    }

    /// <summary>
    /// An Entry whose typed text is fitted to Mask: '0' is a digit, '9' an optional digit, 'L' a
    /// letter, '?' an optional letter, 'A' a letter or digit, 'a' an optional one, '&amp;' any
    /// character, 'C' an optional one, '\' makes the next character literal; other characters are
    /// literals that fill themselves in. Value is the fitted text in the ValueMaskFormat form and
    /// binds both ways by default.
    /// </summary>
    public class SfMaskedEdit : Entry
    {
        const char PromptChar = '_';

        public static readonly BindableProperty MaskProperty = BindableProperty.Create(
            nameof(Mask), typeof(string), typeof(SfMaskedEdit), null,
            propertyChanged: (b, o, n) => ((SfMaskedEdit)b).Refit(((SfMaskedEdit)b).Text, true));

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(SfMaskedEdit), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfMaskedEdit)b).OnValueChanged(n));

        public static readonly BindableProperty ValueMaskFormatProperty = BindableProperty.Create(
            nameof(ValueMaskFormat), typeof(MaskFormat), typeof(SfMaskedEdit), MaskFormat.ExcludePromptAndLiterals,
            propertyChanged: (b, o, n) => ((SfMaskedEdit)b).Refit(((SfMaskedEdit)b).Text, true));

        bool _updating;

        public SfMaskedEdit()
        {
            TextChanged += (s, e) => Refit(e.NewTextValue, true);
        }

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public MaskFormat ValueMaskFormat
        {
            get => (MaskFormat)GetValue(ValueMaskFormatProperty);
            set => SetValue(ValueMaskFormatProperty, value);
        }

        void OnValueChanged(object value)
        {
            if (!_updating)
            {
                Refit(value?.ToString(), false);
            }
        }

        /// <summary>Fits the input to the mask, shows it, and (for typed input) sets Value.</summary>
        void Refit(string input, bool setValue)
        {
            if (_updating)
            {
                return;
            }

            _updating = true;
            try
            {
                string shown;
                object value;
                if (string.IsNullOrEmpty(Mask))
                {
                    shown = input;
                    value = input;
                }
                else
                {
                    Fit(input ?? string.Empty, out shown, out var valueText);
                    value = valueText;
                }

                if (Text != shown)
                {
                    Text = shown;
                }
                if (setValue && !Equals(Value, value))
                {
                    Value = value;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        void Fit(string input, out string shown, out string value)
        {
            var mask = Mask;
            var display = new StringBuilder();      // literals and filled slots, up to the last filled slot
            var full = new StringBuilder();         // every position, prompts for empty slots
            var slotsOnly = new StringBuilder();    // filled slots
            var slotsPrompted = new StringBuilder(); // every slot, prompts for empty ones
            var pendingLiterals = new StringBuilder();
            int next = 0;

            for (int i = 0; i < mask.Length; i++)
            {
                char m = mask[i];
                if (m == '\\' && i + 1 < mask.Length)
                {
                    m = mask[++i];
                    pendingLiterals.Append(m);
                    full.Append(m);
                    continue;
                }
                if (!IsSlot(m))
                {
                    pendingLiterals.Append(m);
                    full.Append(m);
                    // A typed literal is taken as read.
                    if (next < input.Length && input[next] == m)
                    {
                        next++;
                    }
                    continue;
                }

                char? filled = null;
                while (next < input.Length)
                {
                    char c = input[next++];
                    if (Accepts(m, c))
                    {
                        filled = c;
                        break;
                    }
                }

                if (filled.HasValue)
                {
                    display.Append(pendingLiterals).Append(filled.Value);
                    pendingLiterals.Clear();
                    full.Append(filled.Value);
                    slotsOnly.Append(filled.Value);
                    slotsPrompted.Append(filled.Value);
                }
                else
                {
                    full.Append(PromptChar);
                    slotsPrompted.Append(PromptChar);
                }
            }

            shown = display.ToString();
            switch (ValueMaskFormat)
            {
                case MaskFormat.IncludeLiterals:
                    value = shown;
                    break;
                case MaskFormat.IncludePrompt:
                    value = slotsPrompted.ToString();
                    break;
                case MaskFormat.IncludePromptAndLiterals:
                    value = full.ToString();
                    break;
                default:
                    value = slotsOnly.ToString();
                    break;
            }
        }

        static bool IsSlot(char m) => "09#L?Aa&C".IndexOf(m) >= 0;

        static bool Accepts(char m, char c)
        {
            switch (m)
            {
                case '0':
                case '9':
                    return char.IsDigit(c);
                case '#':
                    return char.IsDigit(c) || c == '+' || c == '-';
                case 'L':
                case '?':
                    return char.IsLetter(c);
                case 'A':
                case 'a':
                    return char.IsLetterOrDigit(c);
                default:
                    return !char.IsControl(c);
            }
        }
    }
}
