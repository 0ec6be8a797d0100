/*
 * Shared page base that sets the brand background, an empty back-button title and the iOS safe
 * area, and binds the page title and icon to the binding context's Title and Icon properties.
 */
using BralaVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace BralaVik.Pages
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
            BackgroundColor = StyleSheetValues.BaseColors.BrandColorBlue;

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);

            SetBinding(TitleProperty, new Binding("Title"));
            SetBinding(IconImageSourceProperty, new Binding("Icon"));

            On<iOS>().SetUseSafeArea(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // With one page or none on the stack, returning true marks the press as handled, so
            // back does nothing on the root page; deeper pages keep the default behaviour.
            return (Navigation.NavigationStack.Count <= 1 || base.OnBackButtonPressed());
        }
    }
}
