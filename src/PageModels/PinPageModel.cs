/*
 * Runs a four-digit PIN screen in three modes: choosing a PIN, confirming it, and logging in with
 * it. When no credentials are stored, the username and password passed to Init are encrypted under
 * a key built from a constant plus the confirmed PIN and saved in LocalSettings.Credentials. In
 * login mode the entered PIN rebuilds that key to decrypt them and hand them to LoginAction. The
 * State property is the hub: changing it clears the entered PIN and the attempt count and notifies
 * the prompt, links and home button. Failures clear the stored credentials, broadcast a logout
 * message and navigate away.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Actions;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class PinPageModel : BasePageModel
    {
        /// <summary>
        /// Counts login tries; it resets only when State changes, and a failed login keeps State at
        /// Login, so the count keeps rising across wrong PINs.
        /// </summary>
        private int Attempts = 0;

        private States state;
        public States State
        {
            get => state;
            set
            {
                // Besides its own notification, a change also refreshes the three state-dependent
                // properties and clears the entered PIN through OnStateChanged.
                if (state == value)
                {
                    return;
                }
                state = value;
                OnPropertyChanged(nameof(IsHomeButtonVisible));
                OnPropertyChanged(nameof(PromptText));
                OnPropertyChanged(nameof(ShowLinks));
                OnStateChanged();
                OnPropertyChanged(nameof(State));
            }
        }


        private bool isProgressVisible;
        public bool IsProgressVisible
        {
            get => isProgressVisible;
            set
            {
                if (isProgressVisible == value)
                {
                    return;
                }
                isProgressVisible = value;
                OnPropertyChanged(nameof(IsProgressVisible));
            }
        }

        private bool isBackButtonVisible;
        public bool IsBackButtonVisible
        {
            get => isBackButtonVisible;
            set
            {
                if (isBackButtonVisible == value)
                {
                    return;
                }
                isBackButtonVisible = value;
                OnPropertyChanged(nameof(IsBackButtonVisible));
            }
        }

        /// <summary>
        /// A fixed three-step indicator with the PIN step in progress; the constructor shows it
        /// only in the registration flow, when no credentials are stored.
        /// </summary>
        private ObservableCollection<ProgressBarStep> progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep
            {
                Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed,
                PrimaryText = "Account"
            },
            new ProgressBarStep
            {
                Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed,
                PrimaryText = "Details"
            },
            new ProgressBarStep
            {
                Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress,
                PrimaryText = "PIN"
            }
        };
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => progressSteps;
            set
            {
                if (Equals(ProgressSteps, value))
                {
                    return;
                }
                progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }
        /// <summary>
        /// Clearing Pin through its setter also empties PinDisplay and sets CanProceed to false, so
        /// each new mode starts with a blank entry.
        /// </summary>
        public void OnStateChanged()
        {
            Pin = null;
            Attempts = 0;
        }

        /// <summary>
        /// Takes the user from the confirm step back to choosing a PIN; the State setter already
        /// clears the PIN and attempts.
        /// </summary>
        public void BackButton()
        {
            State = States.FirstPin;
            OnStateChanged();
        }

        /// <summary>
        /// These expression-bodied properties create a new Command each time they are read.
        /// </summary>
        public ICommand BackCommand => new Command(() => BackButton());
        public ICommand CancelCommand => new Command(async() =>
        {
            await NavigationService.GoToAsync(NavPageNames.Home);
        });

        public ICommand ForgotPinCommand => new Command(async () => 
        {
            await ForgotPin();
        });

        public ICommand RegisterAnotherAccountCommand => new Command(async () =>
        {
            await RegisterAnotherAccount();
        });
        
        private async Task RegisterAnotherAccount()
        {
            var login = await PopUpService.Choice(ConfigInfo.LookupHelpMessageWithFailure("Pin_Incorrect_Register_Confirm"), "Yes", "No");
            if (login)
            {
                // With credentials cleared, the next PinPageModel constructed starts in FirstPin
                // instead of Login.
                LocalSettings.Credentials = null;
                MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                await NavigationService.PushAsync<StartPage>();
            }
        }

        private async Task ForgotPin()
        {
            var forgotPin = await PopUpService.Choice(ConfigInfo.LookupHelpMessageWithFailure("Pin_Forget_Continue"), "Yes", "No");
            if (forgotPin)
            {
                LocalSettings.Credentials = null;
                MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                // It's possible to have no property info because the login is done from a page before the sub account
                // chosen page. Going to the login page fairly arbitrary but it updates the session info and takes the user
                // to all identity paths
                if (SessionInfo.PrimaryPropertyInfo == null){
                    await NavigationService.PushAsync<StartPage>();
                }
                else{
                    // Only these three contract types navigate; any other value leaves the user
                    // here with credentials already cleared.
                    switch (SessionInfo.PrimaryPropertyInfo.ContractType)
                    {
                        case "MilaTro":
                        case "Credit":
                            await NavigationService.PushAsync<LoginPage>();
                            break;
                        case "Prepaid":
                            await NavigationService.PushAsync<PrepaidRegisterPage>();
                            break;
                    }
                }
            }
        }

        public bool IsHomeButtonVisible => State != States.SecondPin;

        /// <summary>
        /// Reading this also sets Title and the back-button visibility for the current State, so
        /// these follow State whenever the State setter's PromptText notification causes a re-read.
        /// </summary>
        public string PromptText
        {
            get
            {
                switch (State)
                {
                    case States.FirstPin:
                        Title = "Register PIN";
                        IsBackButtonVisible = false;
                        return "Choose a four digit PIN";
                    case States.SecondPin:
                        Title = "Confirm PIN";
                        IsBackButtonVisible = true;
                        return "Confirm four digit PIN";
                    case States.Login:
                        Title = "Log in";
                        IsBackButtonVisible = false;
                        return "Enter your four digit PIN";
                    default:
                        return "";
                }
            }
        }

        private string username;
        public string Username
        {
            get => username;
            set
            {
                if (string.Equals(username, value, StringComparison.Ordinal))
                {
                    return;
                }
                username = value;
                OnPropertyChanged(nameof(Username));
            }
        }
        
        
        private string password;
        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                {
                    return;
                }
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private string pin;
        public string Pin
        {
            get => pin;
            set
            {
                if (string.Equals(pin, value, StringComparison.Ordinal))
                {
                    return;
                }
                pin = value;
                OnPropertyChanged(nameof(PinDisplay));
                OnPropertyChanged(nameof(CanProceed));
                OnPropertyChanged(nameof(Pin));
            }
        }

        /// <summary>
        /// Masks the entry with one asterisk per character, for example "12" becomes "**"; a null
        /// PIN gives an empty string.
        /// </summary>
        public string PinDisplay => new string('*', Pin?.Length ?? 0);
        /// <summary>
        /// Checks length only; PinEnter also rejects non-digits.
        /// </summary>
        public bool CanProceed => Pin != null && Pin.Length == 4;

        public bool ShowLinks => State == States.Login;


        private string pin1;
        public string Pin1
        {
            get => pin1;
            set
            {
                if (string.Equals(pin1, value, StringComparison.Ordinal))
                {
                    return;
                }
                pin1 = value;
                OnPropertyChanged(nameof(Pin1));
            }
        }
        
        private string pin2;
        public string Pin2
        {
            get => pin2;
            set
            {
                if (string.Equals(pin2, value, StringComparison.Ordinal))
                {
                    return;
                }
                pin2 = value;
                OnPropertyChanged(nameof(Pin2));
            }
        }

        /// <summary>
        /// Stored credentials decide the mode: none means a new PIN must be chosen, otherwise the
        /// user logs in with the existing one.
        /// </summary>
        public PinPageModel() : base(NavPageNames.Pin)
        {
            Title = "Pin";

            if (LocalSettings.Credentials == null)
            {
                IsProgressVisible = true;
                State = States.FirstPin;
            }
            else
            {
                IsProgressVisible = false;
                State = States.Login;
            }
            
        }

        public override void Init(object parameter)
        {
            // A parameter that is not a string dictionary is replaced by an empty one, leaving
            // Username and Password null.
            var parameters = parameter as System.Collections.Generic.Dictionary<string, string> ?? new System.Collections.Generic.Dictionary<string, string>();
            Username = parameters.ContainsKey("Username") ? parameters["Username"] : null;
            Password = parameters.ContainsKey("Password") ? parameters["Password"] : null;
        }

        public ICommand PinEnterCommand => new Command(async () =>
        {
            await PinEnter();
        });

        public enum States
        {
            None,
            FirstPin,
            SecondPin,
            Login
        }

        private async Task PinEnter()
        {
            // The regex finds any non-digit character, so "12a4" is rejected even though its
            // length is 4.
            if (Pin == null || Pin.Length != 4 || Regex.Match(Pin, "[^0-9]").Success)
            {
                await PopUpService.Alert("Your PIN must be 4 digits.\n\nPlease try again", "Ok");
                return;
            }

            try
            {
                switch (State)
                {
                    case States.FirstPin:
                        // Changing State afterwards clears Pin, so the user types the PIN again
                        // for confirmation.
                        Pin1 = Pin;
                        State = States.SecondPin;
                        break;

                    case States.SecondPin:
                        Pin2 = Pin;
                        if (Pin2 == Pin1)
                        {
                            IsBusy = true;
                            // Credentials are stored before the login attempt, and the page pops
                            // to root whether or not the login succeeds.
                            StoreCredentials(Username, Password, Pin1);
                            SessionInfo.HasLoggedInWithDifferentUser = true;
                            var success = await LoginAction.SetIdentityAndLoadEssentialData(Username, Password, true);
                            if (!success)
                            {
                                await PopUpService.Alert("Not able to log you in right now.\n\nPlease try again", "Ok");
                            }

                            IsBusy = false;
                            await NavigationService.PopToRootAsync();
                        }
                        else
                        {
                            // Returning to FirstPin clears the PIN, so the user must choose and
                            // confirm it again.
                            await PopUpService.Alert(ConfigInfo.LookupHelpMessageWithFailure("Pin_Does_Not_Match"), "Ok");
                            State = States.FirstPin;
                        }
                        break;
                    case States.Login:

                        try
                        {
                            // Incremented before decryption so that a wrong PIN, which ends in the
                            // catch below, still counts as a try.
                            Attempts++;
                            // Any exception from decrypting or logging in lands in the inner catch
                            // rather than the outer one.
                            var credentials = RetrieveCredentials(Pin);
                            IsBusy = true;
                            var success = await LoginAction.SetIdentityAndLoadEssentialData(credentials.Item1, credentials.Item2, false);
                            if (success)
                            {
                                await NavigationService.GoToAsync(NavPageNames.HomeTab);
                            }
                            else
                            {
                                await PopUpService.Alert("No internet connectivity.\n\nPlease try again", "Ok");
                                }
                        }
                        catch(Exception ex)
                        {
                            // The limit is checked before the mismatch message: the first and
                            // second wrong PINs show an alert and clear the entry, and the third
                            // clears credentials and returns to the start page.
                            if(Attempts >= 3)
                            {
                                await PopUpService.Alert(ConfigInfo.LookupHelpMessageWithFailure("Pin_Incorrect_Register"), "Ok");

                                LocalSettings.Credentials = null;
                                MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                                await NavigationService.PushAsync<StartPage>();
                            }
                            else if (ex.Message.Contains("Credentials mismatch"))
                            {
                                await PopUpService.Alert("Credentials mismatch. For security reasons, you have to register again", "Ok");

                                LocalSettings.Credentials = null;
                                MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                                await NavigationService.GoToAsync(NavPageNames.HomeTab);

                            }
                            else
                            {
                                await PopUpService.Alert(ConfigInfo.LookupHelpMessageWithFailure("Pin_Incorrect"), "Ok");
                                Pin = null;
                            }
                        }
                        finally
                        {
                            // Runs on success and on every failure path, so the busy flag is
                            // always cleared after a login attempt.
                            IsBusy = false;
                        }
                        break;
                }            
            }
            catch (Exception ex)
            {
                await PopUpService.Alert("Error " + ex.Message, "Ok");
                IsBusy = false;
                LocalSettings.Credentials = null;
                MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                await NavigationService.GoToAsync(NavPageNames.HomeTab);
            }
        }

        /// <summary>
        /// Both StoreCredentials and RetrieveCredentials combine this constant with the PIN, so
        /// changing it leaves stored credentials unreadable.
        /// </summary>
        private const string Encryption_Key = "ENCRYPTION_KEY_PLACEHOLDER";
        
        private void StoreCredentials(string username, string password, string pin)
        {
            var cipher = new Cipher();
            // Username and password are joined with '|' into one string and encrypted as a whole,
            // keyed by the constant plus the PIN.
            LocalSettings.Credentials = cipher.Encrypt($"{username}|{password}", Encryption_Key + pin);
        }

        private Tuple<string, string> RetrieveCredentials(string pin)
        {
            var cipher = new Cipher();
            // Splitting into at most two parts keeps a '|' inside the password: "user|pa|ss"
            // yields "user" and "pa|ss".
            var splitCreds = cipher.Decrypt(LocalSettings.Credentials, Encryption_Key + pin).Split(new char[] { '|' }, 2);
            return new Tuple<string, string>(splitCreds[0], splitCreds[1]);
        }
    }
}
