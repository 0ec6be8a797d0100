/*
 * Page with no code of its own beyond loading its XAML layout.
 */
using BralaVik.PageModels;
using BralaVik.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class InternalWebsitePage : BasePage
    {
        public InternalWebsitePage()
        {
            InitializeComponent();
        }
    }
}
