/*
 * Contact page whose tap handler opens the phone dialer for a tapped number and a mailto link for
 * anything else.
 */
using BralaVik.PageModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : BasePage
    {
        public ContactPage()
        {
            InitializeComponent();
        }

        private void OpenDialer(object sender, EventArgs e)
        {
            // Expects a tap gesture's parameter; spaces are stripped, so "012 345" becomes
            // "012345".
            var value = ((TappedEventArgs)e).Parameter.ToString().Replace(" ", string.Empty);
            var reg = new System.Text.RegularExpressions.Regex("[0-9 ]+");
            // The pattern is unanchored, so one digit anywhere in the value selects the dialer.
            if (reg.IsMatch(value))
            {
                PhoneDialer.Open(value);
            }
            else
            {
                Launcher.OpenAsync(new Uri($"mailto:{value}"));
            }
        }
    }
}
