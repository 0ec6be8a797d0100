/*
 * Xamarin.Forms page code-behind that only builds its XAML-declared layout.
 */
using BralaVik.Pages;

using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class UsageLoggedOutPage : BasePage
    {
        public UsageLoggedOutPage()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
