// Stands in for Syncfusion.SfNumericUpDown.XForms (SfNumericUpDown): a number entry with step-down and step-up buttons.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    /// <summary>
    /// Shows Value in an entry between a "-" and a "+" button that step it by StepValue. Typed or
    /// stepped values are kept within Minimum and Maximum. Value binds both ways by default.
    /// </summary>
    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfNumericUpDown)b).Clamp((double)v),
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
            nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
            nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(
            nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);

        readonly Entry _entry = new Entry { Keyboard = Keyboard.Numeric };

        public SfNumericUpDown()
        {
            var down = new Button { Text = "-" };
            var up = new Button { Text = "+" };
            down.Clicked += (s, e) => Value -= StepValue;
            up.Clicked += (s, e) => Value += StepValue;
            _entry.Unfocused += (s, e) => TakeTyped();
            _entry.Completed += (s, e) => TakeTyped();
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { down, _entry, up } };
            ShowValue();
        }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double StepValue { get => (double)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }

        double Clamp(double value) => Math.Max(Minimum, Math.Min(Maximum, value));

        void ShowValue() => _entry.Text = Value.ToString(CultureInfo.CurrentCulture);

        void TakeTyped()
        {
            if (double.TryParse(_entry.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed))
            {
                Value = typed;
            }
            ShowValue();
        }
    }
}
