/*
 * Code-behind for a XAML page derived from JourneyBasePage, whose markup is compiled ahead of
 * time.
 */
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayAsYouGoFrequencyPage : JourneyBasePage
    {
        public PayAsYouGoFrequencyPage()
        {
            // Creates the controls declared in the XAML; they stay null until this runs.
            InitializeComponent();
        }
    }
}
