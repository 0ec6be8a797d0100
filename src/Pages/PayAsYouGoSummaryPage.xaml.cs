/*
 * Code-behind for a page built on JourneyBasePage, with its layout from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
  public partial class PayAsYouGoSummaryPage : JourneyBasePage
  {
    public PayAsYouGoSummaryPage()
    {
      // Loads the controls declared in XAML, so this must run before any named element is used.
      InitializeComponent();
    }
  }
}
