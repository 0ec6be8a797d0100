/*
 * XAML page code-behind whose constructor only loads its markup.
 */
using BralaVik.PageModels;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class PayByDueDateCardPage : JourneyBasePage
    {
        public PayByDueDateCardPage()
        {
            // Builds the XAML-declared elements; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
