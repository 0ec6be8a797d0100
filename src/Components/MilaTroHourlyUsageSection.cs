/*
 * Hosts an hourly usage view whose layout InitializeComponent loads from markup in the
 * constructor.
 */
using BralaVik.Helpers;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    public partial class MilaTroHourlyUsageSection : ContentView
    {
        public MilaTroHourlyUsageSection()
        {
            InitializeComponent();
        }
    }
}
