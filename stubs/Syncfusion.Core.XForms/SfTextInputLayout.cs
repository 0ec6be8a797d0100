// Stands in for Syncfusion.Core.XForms (Syncfusion.XForms.TextInputLayout.SfTextInputLayout): an input view with its hint and error text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>
    /// Wraps one input view (an Entry or a masked edit) between its hint label and its error
    /// label; the error label shows only while HasError is set.
    /// </summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(
            nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnInputViewChanged((View)o, (View)n));

        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            nameof(Hint), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        /// <summary>
        /// The hint and the error text are plain labels stacked above and below the input view, and
        /// nothing is drawn around the input. Syncfusion's SfTextInputLayout instead floats the
        /// hint over an input container that it draws.
        /// </summary>
        readonly Label _hintLabel = new Label { IsVisible = false };
        readonly Label _errorLabel = new Label { IsVisible = false, TextColor = Color.Red };
        readonly StackLayout _stack;

        public SfTextInputLayout()
        {
            _stack = new StackLayout { Spacing = 0 };
            _stack.Children.Add(_hintLabel);
            _stack.Children.Add(_errorLabel);
            Content = _stack;
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        void OnInputViewChanged(View oldView, View newView)
        {
            if (oldView != null)
            {
                _stack.Children.Remove(oldView);
            }
            if (newView != null)
            {
                _stack.Children.Insert(1, newView);
            }
        }

        void UpdateLabels()
        {
            _hintLabel.Text = Hint;
            _hintLabel.IsVisible = !string.IsNullOrEmpty(Hint);
            _errorLabel.Text = ErrorText;
            _errorLabel.IsVisible = HasError && !string.IsNullOrEmpty(ErrorText);
        }
    }
}
