/*
 * Constructs the page's partial class and loads its XAML-declared layout on creation.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using BralaVik.CustomControls;
using BralaVik.Helpers;
using BralaVik.PageModels;
using Syncfusion.SfChart.XForms;





namespace BralaVik.Pages
{
    public partial class SpendingAwarenessCalculatorPage : BasePage
    {
        public SpendingAwarenessCalculatorPage()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
