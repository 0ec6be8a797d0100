/*
 * Xamarin.Forms content view whose layout is built from its XAML by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    public partial class QuickSummaryView : ContentView
    {
        public QuickSummaryView()
        {
            InitializeComponent();
        }
    }
}
