/*
 * Reusable Xamarin.Forms view whose content comes only from its XAML markup.
 */
using BralaVik.Helpers;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    public partial class JourneyProgress : ContentView
    {
        public JourneyProgress()
        {
            // Loads the elements declared in the XAML file.
            InitializeComponent();
        }
    }

}
