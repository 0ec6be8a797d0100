/*
 * Page code-behind whose constructor only builds the controls declared in its XAML markup.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class PaymentsPage : BasePage
    {
        public PaymentsPage()
        {
            InitializeComponent();
        }
    }
}
