/*
 * Xamarin.Forms page derived from BasePage whose constructor just builds its XAML-declared layout.
 */
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class OutagesReportPage : BasePage
    {
        public OutagesReportPage()
        {
            InitializeComponent();
        }
    }
}
