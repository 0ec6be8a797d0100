/*
 * Code-behind for a XAML page, compiled at build time, that inherits BasePage and adds only a
 * constructor that loads its markup.
 */
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
#pragma warning disable SA1633 // File should have header
namespace BralaVik.Pages
{
    using System.Threading.Tasks;
    using FFImageLoading;
    using FFImageLoading.Cache;
    using BralaVik.PageModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutagesTipsDetailsPage : BasePage
    {
        public OutagesTipsDetailsPage()
        {
            // Builds the controls declared in the page's XAML, so named elements can be used only
            // after this call.
            InitializeComponent();
        }
    }
}
