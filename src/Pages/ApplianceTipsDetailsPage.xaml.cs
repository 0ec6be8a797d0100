/*
 * Code-behind for a XAML-defined page built on BasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class ApplianceTipsDetailsPage: BasePage
	{
        public ApplianceTipsDetailsPage()
        {
            // Loads the controls declared in this page's XAML.
            InitializeComponent();
        }
	}
}
