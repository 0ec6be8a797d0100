/*
 * Drives the home page: a greeting that depends on the time of day, a login status line, and a
 * background picture that rotates through six embedded images. Two Xamarin.Forms timers refresh
 * the greeting every minute and change the picture every six seconds. Each timer callback keeps
 * running only while its captured generation still matches _timerGeneration. When the page
 * disappears the generation is incremented, which stops both timers, and the next appearance
 * restarts them with the new value. LoadData reads the login state on the main thread and runs
 * again on login and on logout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.PageModels
{
    public class WelcomePageModel : BasePageModel
    {
        public WelcomePageModel() : base(NavPageNames.Home)
        {
            Title = "Welcome";
            QuickSummaryViewModel = new QuickSummaryViewModel();

            // Refreshes the greeting every minute. The timers stop when the page disappears and
            // start again when it reappears.

            ChangeHomePicture();
            StartTimers();
        }

        private void StartTimers()
        {
            var generation = _timerGeneration;
            // A callback returns false once _timerGeneration has moved on, which stops that timer;
            // while the values match it returns true and repeats. Example: the timers start at
            // generation 0 and the page disappears (1) and reappears; the new timers capture 1,
            // while the old ones see 0 != 1 and stop.
            Device.StartTimer(new TimeSpan(0, 1, 0), () => generation == _timerGeneration && SetWelcomeMessage());
            Device.StartTimer(new TimeSpan(0, 0, 6), () => generation == _timerGeneration && OnChangeHomePicture());
        }

        private bool OnChangeHomePicture()
        {
            // Skips the change while the page is not visible but still returns true, so the timer
            // keeps running.
            if (NavigationService.IsPageVisible(this))
            {
                ChangeHomePicture();
            }

            return true;
        }

        private void ChangeHomePicture()
        {
            switch (_pictureCounter)
            {
                case 0:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundEsperance.jpg", typeof(WelcomePageModel));
                    break;
                case 1:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundWestPilbra.jpg", typeof(WelcomePageModel));
                    break;
                case 2:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundWestKim.jpg", typeof(WelcomePageModel));
                    break;
                case 3:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundGascoyne.jpg", typeof(WelcomePageModel));
                    break;
                case 4:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundEastPilbara.jpg", typeof(WelcomePageModel));
                    break;
                case 5:
                    BackgroundImage = ImageSource.FromResource("BralaVik.Images.BackgroundEastKim.jpg", typeof(WelcomePageModel));
                    break;
            }

            // Example: after showing index 5 the counter becomes 6, equals AmountOfPictures, and
            // resets to 0.
            if (++_pictureCounter == AmountOfPictures)
            {
                _pictureCounter = 0;
            }
        }

        public override async Task LoadData()
        {
            // Both the IsLoggedOut assignment and the message update run on the main thread, so
            // the bound properties change on the UI thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                IsLoggedOut = SessionInfo.UserInfo.IsLoggedOut;
                SetWelcomeMessage();
             });
        }

        protected override void LoggedIn()
        {
            base.LoggedIn();
            // Reloads so the status line reflects the new login state.
            LoadData();
        }

        protected override void LoggedOut()
        {
            base.LoggedOut();
            LoadData();
        }

        private bool SetWelcomeMessage()
        {
            // Uses device local time: hours before 12 give morning, 12 to 17 give afternoon, and
            // 18 onward give evening.
            if (DateTime.Now.Hour < 12)
            {
                WelcomeMessage = "Good morning";
            }
            else if (DateTime.Now.Hour < 18)
            {
                WelcomeMessage = "Good afternoon";
            }
            else
            {
                WelcomeMessage = "Good evening";
            }

            // Logged out with no saved credentials asks the user to register, logged out with
            // saved credentials asks them to log in, and logged in shows the account number.
            if (IsLoggedOut && LocalSettings.Credentials == null)
            {
                LoginStatusMessage = "Register to access extra features";
            }
            else if (IsLoggedOut)
            {
                LoginStatusMessage = "Login to access extra features";
            }
            else
            {
                LoginStatusMessage = "Account " + SessionInfo.PrimaryAccountNumber;
            }

            // Always returns true, so the method can serve directly as a repeating timer callback.
            return true;
        }

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            QuickSummaryViewModel.ViewIsAppearing(sender, e);
            // Only ViewIsDisappearing sets _timersStopped, so the first appearance after
            // construction does not start a second pair of timers. The greeting is refreshed at
            // once because up to a minute may have passed.
            if (_timersStopped)
            {
                _timersStopped = false;
                SetWelcomeMessage();
                StartTimers();
            }
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            QuickSummaryViewModel.ViewIsDisappearing(sender, e);
            // Incrementing the generation stops both running timers at their next tick.
            _timerGeneration++;
            _timersStopped = true;
        }

        public bool IsLoggedOut
        {
            get => _isLoggedOut;
            set
            {
                if (_isLoggedOut == value)
                    return;
                _isLoggedOut = value;
                OnPropertyChanged(nameof(IsLoggedOut));
            }
        }

        public string WelcomeMessage
        {
            get => _welcomeMessage;
            set
            {
                if (string.Equals(_welcomeMessage, value, StringComparison.Ordinal))
                    return;
                _welcomeMessage = value;
                OnPropertyChanged(nameof(WelcomeMessage));
            }
        }

        public string LoginStatusMessage
        {
            get => _loginStatusMessage;
            set
            {
                if (string.Equals(_loginStatusMessage, value, StringComparison.Ordinal))
                    return;
                _loginStatusMessage = value;
                OnPropertyChanged(nameof(LoginStatusMessage));
            }
        }

        public QuickSummaryViewModel QuickSummaryViewModel
        {
            get => _quickSummaryViewModel;
            set
            {
                if (Equals(_quickSummaryViewModel, value))
                    return;
                _quickSummaryViewModel = value;
                OnPropertyChanged(nameof(QuickSummaryViewModel));
            }
        }
        public ImageSource BackgroundImage
        {
            get => _backgroundImage;
            set
            {
                if (Equals(_backgroundImage, value))
                    return;
                _backgroundImage = value;
                OnPropertyChanged(nameof(BackgroundImage));
            }
        }

        private bool _isLoggedOut;
        private int _timerGeneration;
        private bool _timersStopped;
        private string _welcomeMessage;
        private string _loginStatusMessage;
        private QuickSummaryViewModel _quickSummaryViewModel;
        private ImageSource _backgroundImage;
        /// <summary>
        /// Static, so it is shared by every WelcomePageModel, and the picture position carries over
        /// when a new instance is created instead of restarting at the first image.
        /// </summary>
        private static int _pictureCounter = 0;
        private const int AmountOfPictures = 6;
    }
}
