/*
 * Page whose constructor only builds its XAML-declared UI, adding no behavior beyond BasePage.
 */
namespace BralaVik.Pages {
    
    public partial class PayPowerSuccessPage : BasePage {
        
        public PayPowerSuccessPage() {
            this.InitializeComponent();
        }
    }
}
