/*
 * Dashboard page whose progress grid width follows a bound ProgressBarWidth value.
 */
using BralaVik.PageModels;
using Xamarin.Forms;

namespace BralaVik.Pages
{
	public partial class BralaVikDashboardPage : BasePage
    {
		public BralaVikDashboardPage()
		{
			// Must run first, because it creates ProgressBarGrid from the XAML.
			InitializeComponent();
			// The path resolves against the page's BindingContext.
			ProgressBarGrid.SetBinding(Grid.WidthProperty, "ProgressBarWidth");
		}
    }
}
