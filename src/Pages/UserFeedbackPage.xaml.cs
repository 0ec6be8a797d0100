/*
 * Code-behind for a page whose XAML is compiled at build time; it only loads that markup on top of
 * its base page.
 */
using System.Runtime.CompilerServices;
using BralaVik.Helpers;
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserFeedbackPage : BasePage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserFeedbackPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this call
            // has run.
            InitializeComponent();
        }
    }
}
