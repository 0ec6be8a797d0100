/*
 * Code-behind for a XAML page derived from BasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages {
    public partial class AccountsPage : BasePage {
        public AccountsPage() {
            // Builds the XAML-declared controls; must run before any code uses them.
            this.InitializeComponent();
        }
    }
}
