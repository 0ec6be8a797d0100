/*
 * Xamarin.Forms page with build-time compiled XAML; its constructor only loads the XAML layout.
 */
using BralaVik.PageModels;
using BralaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : BasePage
    {
        public NotificationDetailPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
