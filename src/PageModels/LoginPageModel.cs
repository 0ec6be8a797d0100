/*
 * Backs a sign-in screen by holding the entered login, password, remember-me flag and progress
 * display, and by exposing commands to sign in, cancel to the home page or open the password
 * recovery page. The constructor creates the commands before it assigns UserLogin, because the
 * UserLogin setter casts LoginCommand to Command and would fail on a null command. Login first
 * rejects a second call while busy or an empty login. Inside the global exception reporter wrapper
 * it then requires internet access, authenticates through DataSyncService and navigates according
 * to the LoginResult. Its finally block clears the busy flag and the status text whether
 * authentication succeeds, fails or throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.Services;
using StandardExceptions;
using Syncfusion.XForms.ProgressBar;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.PageModels
{
    public class LoginPageModel : BasePageModel
    {
        public const string UserLoggedInMessage = "UserLoggedInMessage";
        public const string UserLoggedOutMessage = "UserLoggedOutMessage";
        public const string UserLoggedInFailedMessage = "UserLoggedInFailedMessage";

        private ICommand _loginCommand;

        public ICommand LoginCommand
        {
            get => _loginCommand;
            protected set
            {
                if (Equals(_loginCommand, value))
                {
                    return;
                }

                _loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read, so each binding that reads it gets its
        /// own instance that navigates home.
        /// </summary>
        public ICommand CancelCommand =>
            new Command(async () => { await NavigationService.GoToAsync(NavPageNames.Home); });

        private ICommand _changePasswordCommand;

        public ICommand ChangePasswordCommand
        {
            get => _changePasswordCommand;
            protected set
            {
                if (Equals(_changePasswordCommand, value))
                {
                    return;
                }

                _changePasswordCommand = value;
                OnPropertyChanged(nameof(ChangePasswordCommand));
            }
        }

        private string _userLogin;

        public string UserLogin
        {
            // Returns the value trimmed, so " abc " is read as "abc". Null or empty values are
            // returned unchanged, which keeps Trim from being called on null.
            get
            {
                if (string.IsNullOrEmpty(_userLogin))
                {
                    return _userLogin;
                }

                return _userLogin.Trim();
            }

            set
            {
                // The comparison uses the raw field rather than the trimmed value, so a change
                // that only adds spaces still raises notifications.
                if (string.Equals(_userLogin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userLogin = value;
                OnPropertyChanged(nameof(UserLogin));
                OnPropertyChanged(new PropertyChangedEventArgs("UserLogin"));
                ((Command) LoginCommand).ChangeCanExecute();
            }
        }

        private bool _rememberMe;

        public bool RememberMe
        {
            get => _rememberMe;
            set
            {
                if (_rememberMe == value)
                {
                    return;
                }

                _rememberMe = value;
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        private string _password;

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public bool IsPaymentChannelActive => FeatureActivationMap.IsFeatureActive("PaymentChannel");

        /// <summary>
        /// Default three-step indicator, with the first step completed, the second in progress and
        /// the third not started.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep {Status = StepStatus.Completed, PrimaryText = "Account"},
            new ProgressBarStep {Status = StepStatus.InProgress, PrimaryText = "Details"},
            new ProgressBarStep {Status = StepStatus.NotStarted, PrimaryText = "PIN"}
        };

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (Equals(ProgressSteps, value))
                {
                    return;
                }

                _progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }

        public bool IsProduction => true;

        private string _progressStatusText;

        public string ProgressStatusText
        {
            get => _progressStatusText;
            set
            {
                if (string.Equals(_progressStatusText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _progressStatusText = value;
                OnPropertyChanged(nameof(ProgressStatusText));
            }
        }

        /// <summary>
        /// Commands must exist before UserLogin is assigned, since its setter calls
        /// ChangeCanExecute on LoginCommand.
        /// </summary>
        public LoginPageModel() : base(NavPageNames.Login)
        {
            Title = "My Account";
            ProgressStatusText = "";
            InitializeCommands();
            UserLogin = string.Empty;
            Password = string.Empty;
            // Prefills the login from the session when the user chose to reuse a saved login. The
            // password stays empty.
            if (SessionInfo.UserInfo.UseSavedLogin)
            {
                UserLogin = SessionInfo.UserInfo.UserLogin;
            }
        }

        private void InitializeCommands()
        {
            LoginCommand = new Command(Login);
            ChangePasswordCommand = new Command(async () => { await ChangePassword(); });
        }

        async Task ChangePassword()
        {
            await NavigationService.PushAsync<InternalWebsitePage>(
                "MyAccountPasswordRecovery");
        }

        /// <summary>
        /// True only when a trimmed login is present and no sign-in is running.
        /// </summary>
        bool CanLogin()
        {
            return !string.IsNullOrEmpty(UserLogin) && (!IsBusy);
        }

        async void Login()
        {
            #region Login

            // Keeps a second tap from starting a parallel sign-in while one is still awaiting the
            // service.
            if (IsBusy)
            {
                return;
            }

            // Returns silently without contacting the service when the login is empty or only
            // whitespace, because the getter trims it.
            if (string.IsNullOrEmpty(UserLogin))
            {
                return;
            }

            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    IsBusy = true;
                    // Throws before any request is sent. The finally block still clears the busy
                    // state, and the wrapper receives the exception.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new StandardExceptions.NoNetworkException("No Network Connection", null, 410);
                    ((Command)LoginCommand).ChangeCanExecute();                    
                    ProgressStatusText = "Authenticating";
                    // A trailing hyphen is stripped, and the login saved in the session is
                    // blanked. For example "abc-" is sent as "abc". Because of the length check, a
                    // lone "-" is sent unchanged.
                    if (UserLogin.Length>1){
                        if (UserLogin[UserLogin.Length - 1] == '-')
                        {
                            UserLogin = UserLogin.Substring(0, UserLogin.Length - 1);
                            SessionInfo.UserInfo.UserLogin = "";                            
                        }
                    }                    
                    // Sends the trimmed login and the password exactly as typed.
                    LoginResult response = await DataSyncService.GetInstance().Login(UserLogin, Password);

                    switch (response)
                    {
                        case LoginResult.Successful:
                        {
                            // When stored credentials already exist the user goes straight home.
                            // Otherwise the entered login and password are passed as navigation
                            // data to the PIN page.
                            if (LocalSettings.Credentials != null)
                            {
                                await NavigationService.GoToAsync(NavPageNames.Home);
                            }
                            else
                            {
                                Dictionary<string, string> loginData = new Dictionary<string, string>()
                                {
                                    { "Username", UserLogin },
                                    { "Password", Password }
                                };
                                await NavigationService.PushAsync<PinPage>(loginData);
                            }

                            break;
                        }
                        // Too many attempts ends the flow on the home page instead of leaving the
                        // user on this page.
                        case LoginResult.LoginAttemptExceeded:
                        {
                            await NavigationService.GoToAsync(NavPageNames.Home);
                            break;
                        }
                        // These failures cause no navigation, so the user stays on the page with
                        // the typed values kept for another try.
                        case LoginResult.UnknownError:
                        case LoginResult.LoginFailedTryAgain:
                        case LoginResult.LoginFailedOldStyle:
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs after any result or exception inside the wrapper, so the page never
                    // stays stuck busy or showing "Authenticating".
                    ProgressStatusText = "";
                    IsBusy = false;
                    ((Command)LoginCommand).ChangeCanExecute();
                }

            });
            #endregion
        }
    }
}
