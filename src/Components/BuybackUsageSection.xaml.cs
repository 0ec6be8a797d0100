/*
 * Compiled XAML content view with no behaviour beyond its markup.
 */
using BralaVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuybackUsageSection : ContentView
    {
        public BuybackUsageSection()
        {
            // Builds the element tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
