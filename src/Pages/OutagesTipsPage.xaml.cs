/*
 * Code-behind for a XAML page that builds its markup-defined view and adds no behavior of its own.
 */
using BralaVik.Helpers;

using BralaVik.PageModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages {
    public partial class OutagesTipsPage : BasePage {

        public OutagesTipsPage() {
            // Must run first so the elements declared in the XAML exist before anything uses them.
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }
    }
}
