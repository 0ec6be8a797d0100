/*
 * Base for journey pages; each hides the navigation bar inside a NavigationPage.
 */
using BralaVik.Resources;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public class JourneyBasePage : BasePage
    {
        public JourneyBasePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
