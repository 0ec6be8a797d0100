/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class PayLoggedInPage
    {
        public PayLoggedInPage()
        {
            InitializeComponent();
        }
    }
}
