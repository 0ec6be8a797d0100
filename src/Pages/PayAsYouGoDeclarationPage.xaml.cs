/*
 * Code-behind for a build-time-compiled XAML page that extends JourneyBasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayAsYouGoDeclarationPage : JourneyBasePage
    {
        public PayAsYouGoDeclarationPage()
        {
            // Creates the XAML-declared elements, which stay null until this runs.
            InitializeComponent();
        }
    }
}
