using BralaVik.Models;
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MilaTroAllowancePage : BasePage
    {
        public MilaTroAllowancePage()
        {
            // Builds the compiled XAML tree; its bindings expect a MilaTroAllowancePageModel
            // context.
            InitializeComponent();
        }
    }
}
