/*
 * Page code-behind whose constructor loads its XAML-defined controls.
 */
namespace BralaVik.Pages
{
	public partial class ConcessionSummaryPage : global::BralaVik.Pages.JourneyBasePage
	{
		public ConcessionSummaryPage()
		{
			InitializeComponent();
		}
	}
}
