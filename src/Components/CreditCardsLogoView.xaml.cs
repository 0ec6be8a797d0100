/*
 * Compiled XAML content view; all of its content comes from the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardsLogoView : ContentView
    {
        public CreditCardsLogoView()
        {
            // Loads the layout declared in XAML.
            InitializeComponent();
        }
    }
}
