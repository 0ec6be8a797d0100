/*
 * Page that hides its navigation bar and, when tapped, opens the menu pane of the app's
 * MasterDetailPage.
 */
using BralaVik.PageModels;
using System;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class LoginPage : BasePage
    {
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void HamburgerTapped(object sender, EventArgs e)
        {
            // Requires the app's main page to be a MasterDetailPage; otherwise the cast yields
            // null.
            var mainPage = Application.Current.MainPage as MasterDetailPage;

            mainPage.IsPresented = true;
        }
    }
}
