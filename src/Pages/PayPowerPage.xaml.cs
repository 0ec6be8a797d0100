/*
 * Code-behind for a XAML page, compiled at build time, whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPowerPage : BasePage
    {
        public PayPowerPage()
        {
            InitializeComponent();
        }
    }
}
