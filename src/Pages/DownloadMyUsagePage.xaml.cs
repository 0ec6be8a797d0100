/*
 * Page code-behind whose layout comes entirely from its XAML, compiled at build time.
 */
using BralaVik.Helpers;
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadMyUsagePage : BasePage
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared controls; without it the page stays empty.
        /// </summary>
        public DownloadMyUsagePage() => InitializeComponent();
    }
}
