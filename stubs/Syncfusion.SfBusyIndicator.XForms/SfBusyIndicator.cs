// Stands in for Syncfusion.SfBusyIndicator.XForms (SfBusyIndicator): the page's busy overlay.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    /// <summary>
    /// Overlay that shows its Title while IsBusy is set (as the control is until told otherwise)
    /// and nothing otherwise.
    /// </summary>
    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(
            nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), true,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Update());

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(SfBusyIndicator), null,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Update());

        readonly Label _titleLabel = new Label { IsVisible = false, HorizontalTextAlignment = TextAlignment.Center };

        public SfBusyIndicator()
        {
            Content = _titleLabel;
            Update();
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        void Update()
        {
            _titleLabel.Text = Title;
            _titleLabel.IsVisible = IsBusy;
            // While busy the overlay takes the touches meant for the page underneath.
            InputTransparent = !IsBusy;
        }
    }
}
