/*
 * Xamarin.Forms page deriving from BasePage whose constructor only loads its XAML layout.
 */
using BralaVik.PageModels;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class PrepaidBalancePage : BasePage
    {
        public PrepaidBalancePage()
        {
            InitializeComponent();
        }
    }
}
