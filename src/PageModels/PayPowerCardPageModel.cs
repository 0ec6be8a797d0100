/*
 * Drives the card step of the postpaid payment flow. Init reads the shared BuyPowerModel and shows
 * the first stored card for the primary account if there is one; otherwise it calls LoadIFrame,
 * which posts the account and amount to the payment API and keeps the returned transaction ID and
 * provider URL on BuyPowerModel. PayNow then polls the payment details endpoint with that
 * transaction ID for about a minute, updates local balance data on success and pushes the success
 * page. The static CheckTransactionStatus makes a single details check and reports by alert
 * instead of navigation. LocalSettings.PendingPaymentTransactionId carries the transaction ID
 * between these steps.
 */
namespace BralaVik.PageModels
{
    using RestClient;
    using Models;
    using Services;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Pages;
    using Services.Interfaces;
    using System.Collections.ObjectModel;
    using Syncfusion.XForms.ProgressBar;
    using RestClient.Clients;
    using RestClient.HostApiData;
    using Converters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Data.Models;
    using StandardExceptions;

    public class PayPowerCardPageModel : BasePageModel
    {
        public const int CardInputTimeOut = 120000;
        /// <summary>
        /// Pause between details requests in PayNow's polling loop. With the 60-second window the
        /// loop makes at most about 30 requests, and fewer when each request is slow.
        /// </summary>
        private const int RetryPaymentDetailsDelayMs = 2000;

        private ImageSource _cardIcon;
        private string _expirationDate;
        private string _nameOnCard;
        private string _lastDigits;
        private StoredCreditCard _storedCreditCard;
        private bool _isStoredCardSelected;
        private bool _hasStoredCard;
        private string _creditCardSurchargeText;
        private BuyPowerModel _buyPowerModel;
        private string _bannerText;
        /// <summary>
        /// Fixed three-step progress indicator. The account and amount steps are already done when
        /// this page shows, and the card step is the current one.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>()
        {
                new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Account" },
                new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Amount" },
                new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Card" }
        };

        private ICommand _submittingDoneCommand;
        private ICommand _payStoredCardCommand;
        private ICommand _storedCardCommand;
        private ICommand _otherCardCommand;

        private RpcHttpClient httpClient;
        /// <summary>
        /// Static, so one flag is shared by every instance. While one CheckTransactionStatus call
        /// is awaiting, any other call returns at once without checking or alerting.
        /// </summary>
        private static bool checkTransactionStatusInProgress = false;
        /// <summary>
        /// Per-instance guard that turns a second PayNow call into a no-op while the first is still
        /// polling. It is reset in PayNow's finally block.
        /// </summary>
        private bool _IsPaying;

        #region properties

        public ImageSource CardIcon
        {
            get => _cardIcon;
            set
            {
                if (Equals(_cardIcon, value))
                {
                    return;
                }
                _cardIcon = value;
                OnPropertyChanged(nameof(CardIcon));
            }
        }

        public string ExpirationDate
        {
            get => _expirationDate;
            set
            {
                if (string.Equals(_expirationDate, value, StringComparison.Ordinal))
                {
                    return;
                }
                _expirationDate = value;
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public string NameOnCard
        {
            get => _nameOnCard;
            set
            {
                if (string.Equals(_nameOnCard, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nameOnCard = value;
                OnPropertyChanged(nameof(NameOnCard));
            }
        }

        public string LastDigits
        {
            get => _lastDigits;
            set
            {
                if (string.Equals(_lastDigits, value, StringComparison.Ordinal))
                {
                    return;
                }
                _lastDigits = value;
                OnPropertyChanged(nameof(LastDigits));
            }
        }

        public StoredCreditCard StoredCreditCard
        {
            get => _storedCreditCard;
            set
            {
                if (Equals(_storedCreditCard, value))
                {
                    return;
                }
                _storedCreditCard = value;
                OnPropertyChanged(nameof(StoredCreditCard));
            }
        }

        public bool IsStoredCardSelected
        {
            get => _isStoredCardSelected;
            set
            {
                if (_isStoredCardSelected == value)
                {
                    return;
                }
                _isStoredCardSelected = value;
                // ShowStoredButton is computed from this value, so it is announced as changed too.
                // Without that notification the button's visibility binding would keep its old
                // value.
                OnPropertyChanged(nameof(ShowStoredButton));
                OnPropertyChanged(nameof(IsStoredCardSelected));
            }
        }

        public bool HasStoredCard
        {
            get => _hasStoredCard;
            set
            {
                if (_hasStoredCard == value)
                {
                    return;
                }
                _hasStoredCard = value;
                // Same reason as in IsStoredCardSelected: ShowStoredButton depends on this flag.
                OnPropertyChanged(nameof(ShowStoredButton));
                OnPropertyChanged(nameof(HasStoredCard));
            }
        }

        /// <summary>
        /// True only when a stored card exists and the user has switched to another card, for
        /// example through OtherCardCommand. This offers a way back to the stored card.
        /// </summary>
        public bool ShowStoredButton => HasStoredCard && !IsStoredCardSelected;

        public string CreditCardSurchargeText
        {
            get => _creditCardSurchargeText;
            set
            {
                if (string.Equals(_creditCardSurchargeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _creditCardSurchargeText = value;
                OnPropertyChanged(nameof(CreditCardSurchargeText));
            }
        }

        public BuyPowerModel BuyPowerModel
        {
            get => _buyPowerModel;
            set
            {
                if (Equals(_buyPowerModel, value))
                {
                    return;
                }
                _buyPowerModel = value;
                OnPropertyChanged(nameof(BuyPowerModel));
            }
        }

        public string BannerText
        {
            get => _bannerText;
            set
            {
                if (string.Equals(_bannerText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _bannerText = value;
                OnPropertyChanged(nameof(BannerText));
            }
        }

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

        public ICommand SubmittingDoneCommand
        {
            get => _submittingDoneCommand;
            set
            {
                if (Equals(_submittingDoneCommand, value))
                {
                    return;
                }
                _submittingDoneCommand = value;
                OnPropertyChanged(nameof(SubmittingDoneCommand));
            }
        }

        /// <summary>
        /// Expression-bodied, so each read of the property creates a new Command. It leaves the
        /// flow for the home route and does not touch the pending transaction.
        /// </summary>
        public ICommand CancelCommand => new Command(async () =>
        {
            await NavigationService.GoToAsync(NavPageNames.Home);
        });

        public ICommand PayStoredCardCommand
        {
            get => _payStoredCardCommand;
            set
            {
                if (Equals(_payStoredCardCommand, value))
                {
                    return;
                }
                _payStoredCardCommand = value;
                OnPropertyChanged(nameof(PayStoredCardCommand));
            }
        }

        public ICommand StoredCardCommand
        {
            get => _storedCardCommand;
            set
            {
                if (Equals(_storedCardCommand, value))
                {
                    return;
                }
                _storedCardCommand = value;
                OnPropertyChanged(nameof(StoredCardCommand));
            }
        }

        public ICommand OtherCardCommand
        {
            get => _otherCardCommand;
            set
            {
                if (Equals(_otherCardCommand, value))
                {
                    return;
                }
                _otherCardCommand = value;
                OnPropertyChanged(nameof(OtherCardCommand));
            }
        }

        /// <summary>
        /// Read from configuration on every access; no change notification is raised for it.
        /// </summary>
        public double Surcharge => ConfigInfo.PaymentConfig.MerchantFeePostPaid;

        #endregion

        /// <summary>
        /// Creates the HTTP client used by LoadIFrame and PayNow and wires the commands. Card and
        /// payment data are loaded only later, in Init.
        /// </summary>
        public PayPowerCardPageModel() : base(NavPageNames.PayPowerCard)
        {
            Title = "Pay now";
            httpClient = new RpcHttpClient();
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            SubmittingDoneCommand = new Command(async () =>
            {
                await NavigationService.GoToAsync(NavPageNames.Home);
            });

            PayStoredCardCommand = new Command(async () =>
            {
                await PayWithStoredCard();
            });

            StoredCardCommand = new Command(() =>
            {
                StoredCard();
            });

            OtherCardCommand = new Command(async () =>
            {
                await OtherCard();
            });
        }

        /// <summary>
        /// This is async void, so the caller cannot await LoadIFrame. A stored card starts out
        /// selected. When no card is stored, StoredCreditCard stays null and a payment session
        /// starts immediately so card entry can be shown.
        /// </summary>
        public override async void Init(object parameter)
        {
            base.Init(parameter);

            BuyPowerModel = BuyPowerModel.Instance;
            // Built once here. A later change to the account or amount on BuyPowerModel does not
            // update the banner.
            BannerText = "Account: " + BuyPowerModel.AccountNumber + "     Payment: " + CurrencyConverter.Convert(BuyPowerModel.Amount);

            // Only the first stored card for the primary account is used; any further cards are
            // not shown here.
            StoredCreditCard = DataRepositoryService.StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).FirstOrDefault();
            HasStoredCard = StoredCreditCard != null;
            IsStoredCardSelected = HasStoredCard;
            if (HasStoredCard)
            {
                CardIcon = StoredCreditCard.Icon();
                // The MM/yy format gives a two-digit month and a two-digit year separated by a
                // slash.
                ExpirationDate = StoredCreditCard.ExpiryDate.ToString("MM/yy");
                NameOnCard = StoredCreditCard.NameOnCard;
                LastDigits = StoredCreditCard.ScrambledCardNumber;
            }
            else
            {
                await LoadIFrame();
            }

            // Shows the configured fee percentage with two decimals. For example, a fee of 1.5
            // reads "A surcharge of 1.50% will be added to your next invoice".
            CreditCardSurchargeText = "A surcharge of " + ConfigInfo.PaymentConfig.MerchantFeePostPaid.ToString("0.00") + "% will be added to your next invoice";
        }

        /// <summary>
        /// Each switch to another card starts a new payment session, so the transaction ID and
        /// provider URL on BuyPowerModel are replaced on every call.
        /// </summary>
        private async Task OtherCard()
        {
            IsStoredCardSelected = false;
            await LoadIFrame();
        }

        private void StoredCard()
        {
            IsStoredCardSelected = true;
        }

        /// <summary>
        /// The stored-card path. It builds the success-page payload from the stored card and the
        /// entered amount and pushes the success page. HasPaidWithOtherCard is false here; PayNow
        /// sets it to true.
        /// </summary>
        private async Task PayWithStoredCard()
        {
            IsBusy = true;

            DataSyncPaymentDetailsResponse dataSyncPaymentDetailsResponse = new DataSyncPaymentDetailsResponse()
            {
                AccountNumber = SessionInfo.PrimaryAccountNumber,
                AmountPaid = Convert.ToDecimal(BuyPowerModel.Amount),
                CardNumber = StoredCreditCard.ScrambledCardNumber,
                CardType = StoredCreditCard.CardType,
                Fee = 2.4M,
                GST = 0.8M,
                FeePercentage = 0.72M,
                ReceiptNumber = "73562728656",
                TransactionDateTime = DateTime.Now,
                ReceiptURL = "https://energy-retailer.example/assets/pdf/COL-STAY-SAFE-DONT-USE-APPLIANCES-IF-THE-CORD-OR-PLUG-IS-DAMAGED.pdf",
                HasPaidWithOtherCard = false
            };
            await NavigationService.PushAsync<PayPowerSuccessPage>(dataSyncPaymentDetailsResponse);
            IsBusy = false;
        }

        /// <summary>
        /// Starts a payment session by posting the account and amount to postpaid/pay. On success
        /// it stores the transaction ID and provider URL on BuyPowerModel for card entry and for
        /// PayNow's polling. Only UnsuccessfulException is handled here, as an alert. The
        /// no-network, invalid-response and any other exceptions propagate out of the lambda to
        /// ApiSafetyWrapper.
        /// </summary>
        private async Task LoadIFrame()
        {
            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    IsBusy = true;

                    // Fails before any request is sent. IsBusy is still reset by the finally
                    // block.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        // no internet
                        throw new NoNetworkException("No Network Connection", null, (int)ErrorType.NoConnection);
                    }

                    // Uses BuyPowerModel.Instance, the same object that Init assigned to the
                    // BuyPowerModel property.
                    string postResult = await httpClient.PostPaymentAsync("postpaid/pay", JObject.FromObject(
                    new
                    {
                        accountNumber = BuyPowerModel.Instance.AccountNumber,
                        amount = BuyPowerModel.Instance.Amount
                    }));

                    // Json.NET returns null for an empty or literal null body; that case is
                    // treated as an invalid response below.
                    DataSyncInitialPaymentDataResponse dataSyncInitialPaymentDataResponse = JsonConvert.DeserializeObject<DataSyncInitialPaymentDataResponse>(postResult);

                    if (dataSyncInitialPaymentDataResponse == null)
                    {
                        throw new ServerResponseInvalidException("The server response was invalid", null, (int)ErrorType.BadRequest);
                    }

                    if (!dataSyncInitialPaymentDataResponse.Success)
                    {
                        // ErrorCode is nullable, and a missing code becomes 0. When no configured
                        // message matches, an uncoded failure reads "An unknown error occurred
                        // [0]".
                        string msg = ConfigInfo.LookupPaymentApiMessage(dataSyncInitialPaymentDataResponse.ErrorCode.GetValueOrDefault())
                            ?? string.Format("An unknown error occurred [{0}]", dataSyncInitialPaymentDataResponse.ErrorCode.GetValueOrDefault());

                        // Cleared so that no provider URL from an earlier session stays on the
                        // shared model after a failed one.
                        BuyPowerModel.PaymentProviderURL = null;
                        throw new UnsuccessfulException(msg, null, (int)ErrorType.BadRequest);
                    }

                    // This is the ID that PayNow later sends to postpaid/details and caches as the
                    // pending transaction.
                    BuyPowerModel.TransactionId = dataSyncInitialPaymentDataResponse.TransactionId;

                    BuyPowerModel.PaymentProviderURL = dataSyncInitialPaymentDataResponse.PaymentProviderURL;
                }
                catch (UnsuccessfulException e)
                {
                    // The API's failure is shown to the user and not rethrown. The page stays on
                    // the card step with no new payment session.
                    await PopUpService.Alert(e.Message, "Ok");
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Runs one status check for a given transaction and reports the outcome only by alert,
        /// with no navigation. If the transaction has not finished, it shows the timed-out message.
        /// If it finished with ErrorCode 0, it reloads account data for a logged-in user and
        /// reports success. Any other code reports a generic failure. A call made while another is
        /// in progress returns without doing anything.
        /// </summary>
        public static async Task CheckTransactionStatus(string transactionId)
        {
            if (!checkTransactionStatusInProgress)
            {
                IPopUpService popUp = DependencyInjectionManager.Resolve<IPopUpService>();
                checkTransactionStatusInProgress = true;
                try
                {
                    // A static method cannot use the instance httpClient, so it creates its own.
                    RpcHttpClient httpClient = new RpcHttpClient();

                    string postResult = await httpClient.PostPaymentAsync("postpaid/details", JObject.FromObject(
                        new
                        {
                            transactionId = transactionId,
                        }));

                    if (postResult == null)
                    {
                        throw new ServerResponseInvalidException("The server response was invalid", null, (int)ErrorType.BadRequest);
                    }

                    DataSyncPaymentDetailsResponse dataSyncInitialPaymentDetailsResponse = JsonConvert.DeserializeObject<DataSyncPaymentDetailsResponse>(postResult);

                    // The pending ID is cleared once the transaction reports finished, whether the
                    // payment succeeded or not, so a finished transaction is never checked twice.
                    if (dataSyncInitialPaymentDetailsResponse.TransactionFinished)
                    {
                        LocalSettings.PendingPaymentTransactionId = null;
                    }

                    if (!dataSyncInitialPaymentDetailsResponse.TransactionFinished)
                    {
                        // In the unfinished case the pending transaction ID is left in
                        // LocalSettings.
                        await popUp.Alert(ConfigInfo.LookupHelpMessage("Payments_TimedOut")
                            ?? "The payment process has not completed in time.\n\nYou will be notified when it has completed", "Ok");
                    }
                    else if (dataSyncInitialPaymentDetailsResponse.ErrorCode == 0)
                    {
                        // Account data is reloaded only while a user is logged in; the success
                        // alert shows either way.
                        if (!SessionInfo.UserInfo.IsLoggedOut)
                        {
                            SessionInfo.LoadAccountInfos();
                        }

                        await popUp.Alert("Your payment has been successful.  A confirmation of the payment will be emailed to you", "Ok");
                    }
                    else
                    {
                        await popUp.Alert("Sorry, something went wrong.\n\nPlease try again", "Ok");
                    }
                }
                finally
                {
                    // Reset in finally, so a failed request or a deserialization error does not
                    // leave later checks blocked.
                    checkTransactionStatusInProgress = false;
                }
            }
        }

        /// <summary>
        /// Polls postpaid/details with the transaction ID on BuyPowerModel until the transaction
        /// reports finished or about 60 seconds pass. On timeout or a non-zero error code it pops
        /// the page and throws UnsuccessfulException with a looked-up message. On success it
        /// updates local balance data and pushes the success page. LoadIFrame must have stored the
        /// transaction ID first.
        /// </summary>
        public async Task PayNow()
        {
            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                // Repeat calls while a payment check is running return at once. The flag is set
                // inside the try, so the finally block always clears it.
                if (_IsPaying)
                {
                    return;
                }
                try
                {
                    if (!_IsPaying)
                    {
                        _IsPaying = true;
                        IsBusy = true;

                        string postResult;

                        // The page is popped before throwing, so the user leaves the card step
                        // when there is no connection.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            // no internet
                            await NavigationService.PopAsync();
                            throw new NoNetworkException("No Network Connection", null, (int)ErrorType.NoConnection);
                        }

                        //cache payment transaction in case IFrame takes a long time
                        LocalSettings.PendingPaymentTransactionId = BuyPowerModel.Instance.TransactionId;
                        // The stored ID stays set on the timeout path and is cleared on the error
                        // and success paths below. After this method ends, only an unfinished
                        // transaction remains pending.
                        LocalSettings.ContractType = "postpaid";

                        DateTime began = DateTime.Now;
                        // Seeded as unfinished so the loop body runs at least once.
                        DataSyncPaymentDetailsResponse dataSyncInitialPaymentDetailsResponse = new DataSyncPaymentDetailsResponse() { TransactionFinished = false };
                        // Continues while the start time is no more than 60 seconds ago. For
                        // example, with a start at 0 s, a pass at 59 s still runs; after the delay
                        // ending near 61 s the condition fails and the loop exits holding the last
                        // unfinished response.
                        while ((!dataSyncInitialPaymentDetailsResponse.TransactionFinished) && (began >= DateTime.Now.Subtract(TimeSpan.FromSeconds(60))))
                        {

                            // The connection is checked again on every pass, because it can drop
                            // during the polling window.
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                // no internet
                                await NavigationService.PopAsync();
                                throw new NoNetworkException("No Network Connection", null, (int)ErrorType.NoConnection);
                            }

                            postResult = await httpClient.PostPaymentAsync("postpaid/details", JObject.FromObject(
                                new
                                {
                                    transactionId = BuyPowerModel.Instance.TransactionId,
                                }));

                            if (postResult == null)
                            {
                                throw new ServerResponseInvalidException("The server response was invalid", null, (int)ErrorType.BadRequest);
                            }

                            dataSyncInitialPaymentDetailsResponse = JsonConvert.DeserializeObject<DataSyncPaymentDetailsResponse>(postResult);

                            if (dataSyncInitialPaymentDetailsResponse.TransactionFinished)
                            {
                                break;
                            }
                            // Waits only after an unfinished result; a finished result breaks out
                            // without delay.
                            await Task.Delay(RetryPaymentDetailsDelayMs);
                        }

                        // Timeout case: the pending transaction ID is kept in LocalSettings,
                        // unlike the error case below.
                        if (!dataSyncInitialPaymentDetailsResponse.TransactionFinished)
                        {
                            string msg = ConfigInfo.LookupHelpMessage("Payments_TimedOut")
                                ?? "The payment process has not completed in time.\n\nYou will be notified when it has completed";
                            await NavigationService.PopAsync();
                            throw new UnsuccessfulException(msg, null, (int)ErrorType.BadRequest);
                        }

                        // A finished transaction with a non-zero code is a failed payment. Its
                        // message comes from the configured text for that code, with a generic
                        // fallback.
                        if (dataSyncInitialPaymentDetailsResponse.ErrorCode != 0)
                        {
                            LocalSettings.PendingPaymentTransactionId = null;
                            string msg = ConfigInfo.LookupPaymentApiMessage(dataSyncInitialPaymentDetailsResponse.ErrorCode)
                                ?? "An unknown error occurred";

                            await NavigationService.PopAsync();
                            throw new UnsuccessfulException(msg, null, (int)ErrorType.BadRequest);
                        }

                        if (!SessionInfo.UserInfo.IsLoggedOut)
                        {
                            // Awaited, so the balance update finishes before
                            // SessionInfo.LoadAccountInfos runs. Both steps are skipped for a
                            // logged-out user.
                            await Task.Run(() =>
                            DataRepositoryService.UpdateBillingBalance(dataSyncInitialPaymentDetailsResponse.AccountNumber, dataSyncInitialPaymentDetailsResponse.AmountPaid));
                            SessionInfo.LoadAccountInfos();
                        }

                        LocalSettings.PendingPaymentTransactionId = null;

                        // Set true on this card-entry path; PayWithStoredCard sets it false.
                        dataSyncInitialPaymentDetailsResponse.HasPaidWithOtherCard = true;
                        await NavigationService.PushAsync<PayPowerSuccessPage>(dataSyncInitialPaymentDetailsResponse);
                    }
                }
                finally
                {
                    // Runs on every exit path, including the throws after PopAsync, so both the
                    // busy indicator and the repeat guard are cleared.
                    IsBusy = false;
                    _IsPaying = false;
                }
            });
        }

    }
}
