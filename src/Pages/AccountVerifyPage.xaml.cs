/*
 * Loads the page's XAML layout, hides the navigation bar, and exposes the binding context as its
 * page model.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class AccountVerifyPage : BasePage
    {
        public AccountVerifyPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Null when the binding context is unset or of another type, since the as cast returns
        /// null.
        /// </summary>
        PageModels.AccountVerifyPageModel PageModel => BindingContext as PageModels.AccountVerifyPageModel;
    }
}
