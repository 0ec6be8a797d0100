/*
 * Page code-behind that, when its navigation handler fires, runs a JavaScript snippet taken from
 * configuration in the page's web view.
 */
using BralaVik.Components;
using Xamarin.Forms;
using BralaVik.PageModels;
using Syncfusion.XForms.EditControls;
using Syncfusion.XForms.TextInputLayout;

namespace BralaVik.Pages
{
    public partial class BuyPowerCardPage : BasePage
    {
        public BuyPowerCardPage()
        {
            InitializeComponent();
        }

        void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            // A missing entry becomes empty, so the check below skips Eval.
            string js = ConfigInfo.LookupHelpMessage("BPointIFrameJS") ?? "";

            if (!string.IsNullOrWhiteSpace(js))
            {
                webView.Eval (js);
            }
        }
    }
}
