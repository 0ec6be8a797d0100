using System;
using BralaVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    /// <summary>
    /// Shown instead of the app on an offline start with no stored server data: the app cannot run
    /// until it has been online once, so the user can only close it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosingPage : BasePage
    {
        public ClosingPage()
        {
            InitializeComponent();
        }

        void OnCloseClicked(object sender, EventArgs e)
        {
            DependencyService.Get<IApplicationUtilities>()?.CloseApplication();
        }
    }
}
