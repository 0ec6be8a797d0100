using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BralaVikMyPlanPage : BasePage
    {
        public BralaVikMyPlanPage()
        {
            // Loads the compiled XAML; its bindings expect a BralaVikMyPlanPageModel context.
            InitializeComponent();
        }
    }
}
