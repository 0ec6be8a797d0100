/*
 * Code-behind for a JourneyBasePage subclass whose UI comes entirely from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcessionDeclarationPage : JourneyBasePage
    {
        public ConcessionDeclarationPage()
        {
            InitializeComponent();
        }
    }
}
