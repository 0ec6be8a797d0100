/*
 * Code-behind for a XAML page compiled at build time; it only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace  BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyLoggedInPage : BasePage
    {
        public BuyLoggedInPage()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
