using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    /// <summary>
    /// A link that opens the terms and conditions through the page model's
    /// TermsAndConditionsCommand (every BasePageModel has one).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsView : ContentView
    {
        public TermsAndConditionsView()
        {
            InitializeComponent();
        }
    }
}
