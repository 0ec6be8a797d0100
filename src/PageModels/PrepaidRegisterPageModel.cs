/*
 * Drives a prepaid registration screen where the user answers one identity question at a time.
 * FieldState picks the step: 0 sends the stored account number with the entered name, and 1, 2 and
 * 3 each add one of date of birth, phone or email. Every request goes through CheckDetails, which
 * adds the device id and chooses the endpoint from the field count. A successful reply carries
 * credentials that NavigateOnSuccess uses to log in and open the PIN page. A failure at step 0 or
 * at step 3 shows a help message and returns home.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Logging = BralaVik.Helpers.Logging;

namespace BralaVik.PageModels
{
    public class PrepaidRegisterPageModel : BasePageModel
    {

        /// <summary>
        /// Three-step indicator that starts with Account done and Details in progress; nothing in
        /// this class changes a step's status.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep
            {
                Status = StepStatus.Completed,
                PrimaryText = "Account"
            },
            new ProgressBarStep
            {
                Status = StepStatus.InProgress,
                PrimaryText = "Details"
            },
            new ProgressBarStep
            {
                Status = StepStatus.NotStarted,
                PrimaryText = "PIN"
            }
        };
        private DateTime _minimumDateTime;
        private DateTime _maximumDateTime;
        private string _accountName;
        private DateTime _dateOfBirth;
        private string _phone;
        private string _email;
        /// <summary>
        /// Index of the current question, 0 to 3; NextClicked uses it to choose the fields to send
        /// and advances it only when a reply object comes back.
        /// </summary>
        private int _fieldState;
        
        public DateTime MinimumDateTime
        {
            get => _minimumDateTime;
            set
            {
                if (DateTime.Equals(_minimumDateTime, value)) return;
                _minimumDateTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime MaximumDateTime
        {
            get => _maximumDateTime;
            set
            {
                if (DateTime.Equals(_maximumDateTime, value)) return;
                _maximumDateTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Next is allowed only once a non-empty name has been entered.
        /// </summary>
        public bool CanProceed => AccountName != null && AccountName.Length > 0;

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (Equals(ProgressSteps, value)) return;
                _progressSteps = value;
                OnPropertyChanged();
            }
        }

        public string AccountName
        {
            get => _accountName;

            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal)) return;
                _accountName = value;
                // CanProceed is derived from AccountName, so its change must be announced here too
                // or bindings to it would not refresh.
                OnPropertyChanged(nameof(CanProceed));
                OnPropertyChanged();
            }
        }
        
        public DateTime DateOfBirth
        {
            get => _dateOfBirth;

            set
            {
                if (DateTime.Equals(_dateOfBirth, value)) return;
                _dateOfBirth = value;
                OnPropertyChanged();
            }
        }
        
        public string Phone
        {
            get => _phone;

            set
            {
                if (string.Equals(_phone, value, StringComparison.Ordinal)) return;
                _phone = value;
                OnPropertyChanged();
            }
        }
        
        public string Email
        {
            get => _email;

            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged();
            }
        }
        
        public int FieldState
        {
            get => _fieldState;

            set
            {
                if (_fieldState == value) return;
                _fieldState = value;
                OnPropertyChanged();
            }
        }


        public PrepaidRegisterPageModel() : base(RestClient.HostApiData.NavPageNames.PrepaidRegister)
        {
            Title = "Register";

            // Set the minimum date
            MinimumDateTime = new DateTime(1900, 1, 1);
            // Set the maximum date
            MaximumDateTime = new DateTime(1960, 1, 1);
            
            // The date picker starts at its latest allowed value, so the first choice is inside
            // the range.
            DateOfBirth = MaximumDateTime;
        }
        
        
        #region Commands

        /// <summary>
        /// Command to check the entered details and go to the next step
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                // Each read returns a new Command whose handler starts NextClicked; the command's
                // caller does not wait for it to finish.
                return new Command(async () =>
                {
                    await NextClicked();
                });
            }
        }

        /// <summary>
        /// Command to cancel and return to the home page
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                });
            }
        }

        #endregion
        
        #region Methods
        
        /// <summary>
        /// Check the identifying parameter pair with the backend
        /// </summary>
        /// <param name="aDetails">A JObject containing the account details to be checked</param>
        /// <returns>the backend response, or null when there was no internet connectivity</returns>
        private async Task<JObject> CheckDetails(JObject aDetails)
        {
            JObject result = null;
            // result is set only once a non-null response arrives, so a null return means no
            // connection or no usable reply, and NextClicked then leaves FieldState unchanged.
            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    IsBusy = true;

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The endpoint is chosen by field count before DeviceId is added: step 0
                        // sends two fields and goes to preregistration, while steps 1 to 3 send
                        // three and go to full registration.
                        var apiName = (aDetails.Count > 2 )
                            ? "auth/registerprepaid"
                            : "auth/preregisterprepaid";

                        var appInfo = DependencyService.Get<IAppInfo>();
                        // DeviceId is written into the JObject the caller passed in, so that
                        // object is modified.
                        aDetails["DeviceId"] = appInfo.DeviceId;
                        var response = await RestClient.Clients.NordeVelInitialisingClient.InitPostAsyncJObject(apiName, aDetails, true);
                        if (response == null)
                        {
                            throw new StandardExceptions.ServerResponseInvalidException("The server response was invalid", null, 422);
                        }

                        result = response;
                    }
                    else
                    {
                        await PopUpService.Alert("No internet connectivity.\n\nPlease try again", "Ok");
                    }
                }
                finally
                {
                    // IsBusy is cleared in finally so the busy state ends even when the request
                    // throws.
                    IsBusy = false;
                }
            });
            return result;
        }

        private async Task NextClicked()
        {
            JObject jsono = null;
           
            // Steps 1 to 3 each send account number and name plus one extra field; a value of 4 or
            // more matches no case and nothing is sent.
            switch (FieldState) 
            {   
                case 0:  
                    jsono = await CheckDetails(JObject.FromObject(new 
                    { 
                        account_number = LocalSettings.AccountNumber, 
                        name = AccountName   
                    }));
                    if (jsono != null)
                    {
                        // A missing Success value counts as false.
                        if (!((bool?) jsono?["Success"] ?? false))
                        {
                            await NavigateFailure(jsono);
                        }

                        // Runs whether or not the check succeeded; after a failure the page has
                        // already been sent home.
                        FieldState++;
                    }
                    
                    break;
                case 1:  
                    // Date of birth is sent as text in yyyy-MM-dd form.
                    jsono = await CheckDetails(JObject.FromObject(new 
                    { 
                        account_number = LocalSettings.AccountNumber, 
                        name = AccountName,
                        dob = $"{DateOfBirth:yyyy-MM-dd}"
                    }));
                    
                    if (jsono != null)
                    {
                        // NavigateOnSuccess runs before the increment so it still sees the step
                        // just answered; at steps 1 and 2 a failed check simply moves on to the
                        // next question.
                        await NavigateOnSuccess(jsono);
                        FieldState++;
                    }
                    
                    break;
                case 2:  
                    jsono = await CheckDetails(JObject.FromObject(new 
                    { 
                        account_number = LocalSettings.AccountNumber, 
                        name = AccountName,
                        phone = Phone
                    }));
                    
                    if (jsono != null)
                    {
                        await NavigateOnSuccess(jsono);
                        FieldState++;
                    }
                    
                    break;
                case 3:   
                    jsono = await CheckDetails(JObject.FromObject(new 
                    { 
                        account_number = LocalSettings.AccountNumber,
                        name = AccountName,
                        email =  Email
                    }));
                    
                    if (jsono != null)
                    {
                        await NavigateOnSuccess(jsono);
                        FieldState++;
                    }
                    
                    break;
            }
        }

        private async Task NavigateOnSuccess(JObject jsono)
        {
            // A true Success reply carries the UserName and Password used to sign in; any other
            // reply falls through to the last-step check.
            if ((bool?)jsono?["Success"] ?? false)
            {
                var username = (string) jsono?["UserName"];
                var password = (string) jsono?["Password"];
                
                await DataSyncService.GetInstance().Login(username, password);
                // A null auth token after Login is treated as rejected credentials, so the page
                // logs the username and goes home instead of opening PIN setup.
                if (SessionInfo.UserInfo.AuthToken == null)
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal,"Invalid credentials from backend",$"username: {username}");
                    await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                    return;
                }

                // The PIN page receives the credentials and a Prepaid register type as navigation
                // parameters.
                await NavigationService.PushAsync<PinPage>(new Dictionary<string, string>
                {
                    { "Username", username }, 
                    { "Password", password },
                    { "RegisterType", "Prepaid" } 
                });
            }
            else if(FieldState == 3) // Save navigation to end case
            {
                // Only the last question ends the flow on failure; at earlier steps the caller
                // moves on to the next question.
                await NavigateFailure(jsono);
            }
        }

        private async Task NavigateFailure(JObject jsono)
        {
            // The reply object is not read; the alert text comes from the help message looked up
            // by key.
            await PopUpService.Alert(ConfigInfo.LookupHelpMessageWithFailure("PrePaid_Register_Cannot_Verify"), "Ok");
            await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
        }

        #endregion

       
    }
}
