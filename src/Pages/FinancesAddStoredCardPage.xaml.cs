/*
 * Code-behind for a compiled-XAML page whose constructor only loads its markup.
 */
using Xamarin.Forms.Xaml;
namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinancesAddStoredCardPage : BasePage
    {
        public FinancesAddStoredCardPage()
        {
            // Builds the controls declared in this page's XAML.
            InitializeComponent();
        }
    }
}
