/*
 * Code-behind for a XAML share bar. The tap handler either delegates to a bound Command or falls
 * back to sharing the screen through the app's Share service, using ShareTitle.
 */
using System;
using System.Windows.Input;
using BralaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    /// <summary>
    /// Navigation bar title with a share icon. A tap runs Command when one is set; otherwise it
    /// shares a screenshot of the page under ShareTitle.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareNavigationBarView : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ShareNavigationBarView), default(ICommand), BindingMode.OneWay);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty ShareTitleProperty = BindableProperty.Create(nameof(ShareTitle), typeof(string), typeof(ShareNavigationBarView), default(string), BindingMode.OneWay);
        public string ShareTitle
        {
            get { return (string)GetValue(ShareTitleProperty); }
            set { SetValue(ShareTitleProperty, value); }
        }

        public ShareNavigationBarView()
        {
            InitializeComponent();
        }

        async void OnShareTapped(object sender, EventArgs e)
        {
            // A set Command always replaces the screenshot share, even when CanExecute is false;
            // both calls get a null parameter.
            if (Command != null)
            {
                if (Command.CanExecute(null))
                {
                    Command.Execute(null);
                }
                return;
            }

            // ShareTitle may be null when it is not bound.
            await Share.ShareScreen(null, ShareTitle);
        }
    }
}
