/*
 * Builds the page from its XAML and hides the navigation bar.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
	public partial class PrepaidRegisterPage : BasePage
	{
		/// <summary>
		/// Yields null, not an exception, when BindingContext is unset or another type.
		/// </summary>
		BralaVik.PageModels.PrepaidRegisterPageModel PageModel{
			get { return BindingContext as BralaVik.PageModels.PrepaidRegisterPageModel; }
		}

		public PrepaidRegisterPage ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
