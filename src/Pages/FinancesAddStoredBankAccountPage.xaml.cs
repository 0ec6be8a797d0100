/*
 * A BasePage whose constructor only loads its layout from the matching XAML markup.
 */
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class FinancesAddStoredBankAccountPage : BasePage
    {
        public FinancesAddStoredBankAccountPage()
        {
            InitializeComponent();
        }
    }
}
