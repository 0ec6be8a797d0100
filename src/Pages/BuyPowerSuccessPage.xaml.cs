/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;
using BralaVik.PageModels;

namespace BralaVik.Pages
{
    public partial class BuyPowerSuccessPage
    {
        public BuyPowerSuccessPage()
        {
            InitializeComponent();
        }
    }

}
