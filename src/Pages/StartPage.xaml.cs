/*
 * Builds a page from compiled XAML and hides its navigation bar when it is shown.
 */
using BralaVik.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : BasePage
    {
        public StartPage()
        {
            InitializeComponent();
            // This only takes effect when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
