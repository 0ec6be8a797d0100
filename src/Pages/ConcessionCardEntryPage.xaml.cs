/*
 * Xamarin.Forms page whose constructor only builds its markup-declared layout.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class ConcessionCardEntryPage : JourneyBasePage
    {
        public ConcessionCardEntryPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
