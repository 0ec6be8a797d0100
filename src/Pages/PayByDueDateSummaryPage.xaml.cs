/*
 * Code-behind for a XAML page derived from JourneyBasePage; it adds no logic beyond loading its
 * compiled markup.
 */
using FFImageLoading.Forms;
using BralaVik.PageModels;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfBusyIndicator.XForms;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayByDueDateSummaryPage : JourneyBasePage
    {
        public PayByDueDateSummaryPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this call
            // has run.
            InitializeComponent();
        }
    }
}
