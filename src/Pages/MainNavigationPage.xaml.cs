/*
 * Code-behind for a navigation page that binds a view model resolved from the dependency container
 * and forwards the page's appearing and disappearing events to it. It spins the hamburger icon
 * when its text changes and wiggles the notification icon every three seconds while the model
 * reports unread notifications.
 */
using System;
using System.Threading.Tasks;
using BralaVik.PageModels;
using BralaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainNavigationPage : ContentPage
    {
        public MainNavigationPage()
        {
            InitializeComponent();

            var model = DependencyInjectionManager.Resolve<MainNavigationPageModel>();

            BindingContext = model;

            HamburgerIcon.PropertyChanging += HamburgerIcon_PropertyChanging;

            Appearing += model.OnAppearing;
            Disappearing += model.OnDisappearing;

            WiggleNotification();
            // The callback always returns true, so the timer keeps repeating; the direct call
            // above covers the first three seconds.
            Device.StartTimer(TimeSpan.FromSeconds(3), WiggleNotification);
        }

        void HamburgerIcon_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // This runs before the new text is applied, and the animation task is not awaited.
            if(e.PropertyName == "Text")
            {
                HamburgerAnimation();
            }
        }

        void OnSlideOutChange(object sender, EventArgs e)
        {
            ((MainNavigationPageModel)BindingContext).UpdateHamburgerIcon();
        }

        async Task HamburgerAnimation()
        {
            await HamburgerIcon.RotateTo(360, 750, Easing.Linear);
            // Resetting to 0 means the next RotateTo(360) is again a full turn instead of a move
            // to the angle it already has.
            HamburgerIcon.Rotation = 0;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back does nothing at the root page;
            // deeper in the stack, the base handling decides.
            return Navigation.NavigationStack.Count <= 1 ||
                   base.OnBackButtonPressed();
        }

        bool WiggleNotification()
        {
            if (((MainNavigationPageModel)BindingContext).HasUnreadNotifications)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NotificationIcon.RotateTo(-20, 40);

                    // The sequence is -20, then five swings to +20 and back to -20, then 0, which
                    // takes 40 + 5 × 160 + 40 = 880 ms, well under the three-second timer period.
                    for (int counter = 0; counter < 5; counter++)
                    {
                        await NotificationIcon.RotateTo(+20, 80);
                        await NotificationIcon.RotateTo(-20, 80);
                    }

                    await NotificationIcon.RotateTo(0, 40);
                });
            }

            return true;
        }
    }
}
