

/*
 * Code-behind for a BasePage-derived page whose constructor only builds its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : BasePage
    {
        public StartupPage()
        {
            InitializeComponent();
        }
    }
}
