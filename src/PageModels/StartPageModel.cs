/*
 * Handles the first step of account registration, where the user enters an account number and the
 * app decides where to send them next. Verify posts the typed number and the device id to
 * "auth/loginmode", then routes on the response's LoginMode: Prepaid, Postpaid, ParentAccount, or
 * anything else. Most failure paths broadcast "UserLoggedInFailedMessage" through MessagingCenter
 * and show an alert. IsBusy keeps a second Verify from starting while one is in flight, and a
 * finally block always clears it. The other commands either navigate (home, feedback form) or open
 * the terms and conditions PDF.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using BralaVik.Extensions;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.RestClient.Clients;
using BralaVik.Services;
using StandardExceptions;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class StartPageModel : BasePageModel
    {
        /// <summary>
        /// Registers the page under the Start navigation name and begins in a not-busy state, which
        /// Verify depends on to run at all.
        /// </summary>
        public StartPageModel() : base(RestClient.HostApiData.NavPageNames.Start)
        {
            Title = "Start";
            IsBusy = false;
        }

        /// <summary>
        /// Each command getter builds a new Command instance every time it is read, so bindings get
        /// a fresh object per read.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                    });
            }
        }

        public ICommand VerifyCommand
        {
            get
            {
                return new Command(
                    Verify);
            }
        }

        public ICommand TermsCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        await OpenTermsAndConditions();
                    }
                );
            }
        }

        public ICommand FeedbackCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        // Opens the feedback form with the topic and sub-topic already filled in
                        // for a registration assistance request.
                        await NavigationService.GoToAsync(
                            RestClient.HostApiData.NavPageNames.UserFeedbackForm, 
                            new UserFeedbackPageModel.NavigationTypeInputParameter
                            {
                                Topic = "RequestAssistance",
                                SubTopic = "Registration"
                            });
                    }
                );
            }
        }

        #region Properties

        /// <summary>
        /// Requires at least six characters: "12345" gives false and "123456" gives true; a null
        /// number gives false without throwing.
        /// </summary>
        public bool CanProceed => AccountNumber != null && AccountNumber.Length > 5;

        private string _accountNumber;
        public string AccountNumber
        {
            get
            {
                return _accountNumber;
            }
            set
            {
                // Returning on an equal value avoids raising change notifications when nothing
                // changed.
                if (Equals(_accountNumber, value))
                {
                    return;
                }
                _accountNumber = value;
                // CanProceed is computed from AccountNumber and has no setter, so the
                // AccountNumber setter must raise its change for bound controls to re-check it.
                OnPropertyChanged(nameof(CanProceed));
                OnPropertyChanged(nameof(AccountNumber));
            }
        }

        /// <summary>
        /// Three registration steps, with only the first marked in progress while the user is on
        /// this page.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep { Status = StepStatus.InProgress, PrimaryText = "Account"},
            new ProgressBarStep { Status = StepStatus.NotStarted, PrimaryText = "Details"},
            new ProgressBarStep { Status = StepStatus.NotStarted, PrimaryText = "PIN" },
        };

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get
            {
                return _progressSteps;
            }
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

        #endregion

        /// <summary>
        /// Resolves the PDF helper and passes it the configured URL plus a metadata dictionary that
        /// reuses the one title for the window title, email subject and body; the attachment file
        /// name is a fixed prefix plus the title plus ".pdf".
        /// </summary>
        private async Task OpenTermsAndConditions()
        {
            var url = ConfigInfo.GetUrl("TermsAndConditionsPdf");
            var pdfhelper = Services.DependencyInjectionManager.Resolve<Helpers.PdfHelper>();
            const string title = "Terms and conditions";
            var info = new System.Collections.Generic.Dictionary<string, object>
            {
                {"Title", title},
                {"Email_Subject", title},
                {"Email_Body", title},
                {"Email_Filename", "Example_Utility_"+title+".pdf"},
            };
            await pdfhelper.OpenPdf(url, info, 0);
        }

        /// <summary>
        /// Declared async void so it can be passed straight to Command, which takes a plain Action;
        /// all work runs inside the exception reporter's wrapper.
        /// </summary>
        private async void Verify()
        {
            // This check runs before the first await, so a second tap while a verification is in
            // flight returns immediately.
            if (IsBusy)
                return;

            await BralaVik.Services.GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(AccountNumber))
                    {
                        // Thrown before IsBusy is set; the UnsuccessfulException handler below
                        // shows this message and the user stays on the page.
                        throw new UnsuccessfulException("The account number is not valid.\n\nPlease try again");
                    }

                    IsBusy = true;

                    // This exception is not an UnsuccessfulException, so it reaches the general
                    // catch, which shows the server connection message and navigates home.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        throw new NoNetworkException("No Network Connection", null, 410);

                    var deviceInfoService = DependencyService.Get<IAppInfo>(DependencyFetchTarget.GlobalInstance);

                    JObject responseObj = null;
                    
                    var payload = JObject.FromObject(new
                    {
                        AccountNumber,
                        DeviceId = deviceInfoService.DeviceId
                    });
                    responseObj = await NordeVelInitialisingClient.InitPostAsyncJObject("auth/loginmode", payload, true);

                    if (responseObj == null)
                        throw new ServerResponseInvalidException("The server response was invalid");

                    // Success depends only on ErrorMessage being null. A nonzero ErrorCode is used
                    // only for the message text: code 0 keeps ErrorMessage, and a nonzero code
                    // uses the looked-up text unless the lookup returns null, in which case it
                    // falls back to ErrorMessage.
                    var error = (string)responseObj["ErrorMessage"];
                    var isOk = error == null;
                    var errorCode = ((int?)responseObj["ErrorCode"]) ?? 0;
                    var msg = errorCode == 0 ? null : ConfigInfo.LookupPaymentApiMessage(errorCode);
                    if (msg == null)
                        msg = error;
                    if (!isOk)
                        throw new UnsuccessfulException(msg); // account not found

                    // The session stores the account number as returned by the server, while the
                    // LocalSettings assignments below store the number the user typed.
                    SessionInfo.PrimaryAccount.AccountNumber =
                        (string)responseObj["AccountNumber"];

                    var loginMode = (string)responseObj["LoginMode"];

                    var acctStatus = (string)responseObj["AccountStatus"];

                    switch (loginMode)
                    {
                        case "Prepaid":

                            // The comparison ignores case, so "ACTIVE" and "active" both count as
                            // active; any other status shows an alert and sends no failure
                            // message.
                            if (acctStatus.Equals("Active",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                LocalSettings.AccountNumber = AccountNumber;
                                LocalSettings.ContractType = loginMode;
                                await NavigationService.PushAsync<PrepaidRegisterPage>();
                            }
                            else
                            {
                                await PopUpService.Alert(
                                    "The account number is not valid.\n\nPlease try again");
                            }

                            break;
                        case "Postpaid":

                            LocalSettings.AccountNumber = AccountNumber;
                            LocalSettings.ContractType = loginMode;
                            // A missing or null UserExists value counts as false, which sends the
                            // user down the registration path.
                            var exists = (bool?)responseObj["UserExists"] == true;
                            if (exists)
                            {
                                await NavigationService.PushAsync<LoginPage>(AccountNumber);
                            }
                            else
                            {
                                // Choosing "Ok" opens the in-app registration site and "Later"
                                // goes home; the failure message is sent in both cases after
                                // navigation.
                                if (await PopUpService.Choice(ConfigInfo.LookupHelpMessageWithFailure("MyAccount_Registration_Required"), "Ok", "Later"))
                                {
                                    await NavigationService.PushAsync<InternalWebsitePage>("MyAccountRegister");
                                }
                                else
                                {
                                    await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                                }

                                MessagingCenter.Send<object>("UserLoggedInFailedMessage", "UserLoggedInFailedMessage");
                            }

                            break;
                        case "ParentAccount":
                            // Choosing "Later" returns home and signals failure. Choosing "Ok"
                            // opens the login portal in the external browser only if a URL is
                            // configured; otherwise nothing happens and the page stays open.
                            var answer =
                                await PopUpService.Choice(
                                    "Your account number is for a grouped bill account.\n\nWe are not able to currently process your registration through the app, please use the My Account web portal to access your information",
                                    "Ok", "Later");
                            if (!answer)
                            {
                                await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                                MessagingCenter.Send<object>("UserLoggedInFailedMessage", "UserLoggedInFailedMessage");
                            }
                            else
                            {
                                var url = ConfigInfo.GetUrl("MyAccountLogin");
                                if (!string.IsNullOrEmpty(url))
                                {
                                    await Browser.OpenAsync(new Uri(url),
                                        BrowserLaunchMode.External);
                                }
                            }

                            break;
                        // An unknown or null LoginMode only shows an alert; no failure message is
                        // sent and the user stays on the page.
                        default:

                            await PopUpService.Alert(
                                "The account number is not valid.\n\nPlease try again");
                            break;
                    }
                }
                catch (UnsuccessfulException ex)
                {
                    // Validation and server-rejection errors keep the user on the page so they can
                    // correct the number.
                    MessagingCenter.Send<object>("UserLoggedInFailedMessage", "UserLoggedInFailedMessage");
                    await PopUpService.Alert(ex.Message);
                }
                catch
                {
                    // Every other exception, including the no-network case, shows a generic
                    // connection message and returns home.
                    MessagingCenter.Send<object>("UserLoggedInFailedMessage", "UserLoggedInFailedMessage");
                    await
                        PopUpService.Alert(
                            "Sorry, we couldn't connect to the server.\n\nPlease try again later");
                    await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
                }
                finally
                {
                    // Runs on success, on handled errors and after navigation, so the page never
                    // stays busy.
                    IsBusy = false;
                }

            }, null);
        }

    }
}
