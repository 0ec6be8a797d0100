/*
 * A BasePage subclass whose XAML is compiled at build time and only loaded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayLoggedOutPage : BasePage
    {
        public PayLoggedOutPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
