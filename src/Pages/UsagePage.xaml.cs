using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    /// <summary>
    /// Usage charts of the primary property, by period (Usage and PrePaidUsage routes); bound to
    /// UsagePageModel through ViewModelLocator.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsagePage : BasePage
    {
        public UsagePage()
        {
            InitializeComponent();
        }
    }
}
