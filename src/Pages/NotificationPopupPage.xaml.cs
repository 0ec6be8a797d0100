/*
 * Page class compiled from its XAML, deriving from BasePage, with no logic beyond construction.
 */
using BralaVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopupPage : BasePage
    {
        public NotificationPopupPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
