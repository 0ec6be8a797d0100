/*
 * A BasePage with no logic beyond loading the layout declared in XAML.
 */
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using BralaVik.Helpers;
namespace BralaVik.Pages
{
    public partial class FaqPage : BasePage
    {
        public FaqPage()
        {
            InitializeComponent();
        }
    }
}
