/*
 * Code-behind for a page whose constructor loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BralaVik.PageModels;
using BralaVik.Models;
using BralaVik.Services;

namespace BralaVik.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuyPowerPage : BasePage
	{
		public BuyPowerPage()
		{
			// Builds the controls declared in XAML; they are unavailable before this call.
			InitializeComponent();
		}
	}
}
