/*
 * Handles taps on a PIN pad by appending the tapped button's number to the bound page model's PIN,
 * up to four characters, and emptying the PIN when CLR is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPage : BasePage
    {

        PageModels.PinPageModel PageModel
        {
            get => BindingContext as PageModels.PinPageModel;
        }

        public PinPage()
        {
            InitializeComponent();

        }

        void PinPadButtonClicked(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button.Text == "CLR")
            {
                PageModel.Pin = "";
            }

            // After CLR the PIN is empty, so this check passes, but "CLR" fails to parse and
            // nothing is appended.
            if ((PageModel.Pin == null) || (PageModel.Pin.Length < 4))
            {
                Int32 value = 0;
                // Button text that does not parse as an integer is ignored; for example, PIN "12"
                // with button "7" becomes "127".
                if (Int32.TryParse(button.Text, out value))
                    PageModel.Pin = String.Format("{0}{1}", PageModel.Pin, value);
            }
        }
    }
}
