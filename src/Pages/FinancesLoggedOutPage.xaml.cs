/*
 * Code-behind page whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Serilog;

namespace BralaVik.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FinancesLoggedOutPage : BasePage
	{
		public FinancesLoggedOutPage()
		{
			// Creates the XAML-declared controls, so it must run first.
			InitializeComponent();
		}
	}
}
