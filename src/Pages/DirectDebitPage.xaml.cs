/*
 * Code-behind for a XAML page derived from BasePage, whose constructor only builds the page's
 * markup.
 */
using FFImageLoading.Forms;
using BralaVik.Converters;
using BralaVik.Helpers;
using BralaVik.PageModels;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class DirectDebitPage : BasePage
    {
        public DirectDebitPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
