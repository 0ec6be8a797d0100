/*
 * Defines a Xamarin.Forms content view with no logic of its own; its constructor only loads the
 * compiled XAML layout.
 */
using BralaVik.Helpers;
using BralaVik.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuAddressbar : ContentView
    {
        public MenuAddressbar()
        {
            InitializeComponent();
        }
    }
}
