/*
 * Code-behind for a JourneyBasePage page that only loads its compiled XAML layout.
 */
using BralaVik.PageModels;
using BralaVik.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayAsYouGoCardPage : JourneyBasePage
    {
        public PayAsYouGoCardPage()
        {
            // Creates the XAML-declared elements.
            InitializeComponent();
        }
    }
}
