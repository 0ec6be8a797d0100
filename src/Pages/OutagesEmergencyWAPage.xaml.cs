/*
 * Code-behind for a XAML page that only loads its markup.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class OutagesEmergencyWAPage : BasePage
    {
        public OutagesEmergencyWAPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
