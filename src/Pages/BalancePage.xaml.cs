/*
 * Code-behind for a BasePage subclass whose constructor only builds its XAML-declared layout.
 */
using BralaVik.Data.Models;
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class BalancePage : BasePage
    {
        public BalancePage()
        {
            // Named XAML elements are null until this call creates them.
            InitializeComponent();
        }
    }
}
