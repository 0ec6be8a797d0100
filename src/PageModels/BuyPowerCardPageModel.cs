/*
 * Runs the card step of a buy-power flow, where the user pays either with a stored card or with a
 * card entered on the payment provider's page. Init copies the shared BuyPowerModel.Instance and
 * the first stored card for the primary account into bindable properties. If there is no stored
 * card, LoadIFrame validates the account and opens a prepaid transaction, storing its
 * TransactionId and PaymentProviderURL on that shared model. PayNow then submits that transaction,
 * polls its details until it finishes or 30 seconds pass, saves a receipt and pushes the success
 * page. The static CheckTransactionStatus does a single check of a transaction's details and
 * stores the receipt if one is ready.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using BralaVik.Converters;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using StandardExceptions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static BralaVik.ConfigInfo;
using static BralaVik.Services.DataRepositoryService;
using Command = Xamarin.Forms.Command;
using ICommand = System.Windows.Input.ICommand;
using PaymentReceipt = BralaVik.Data.Models.PaymentReceipt;
using BralaVik.Pages;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Each bindable setter below returns early when the value is unchanged, so PropertyChanged
    /// fires only on a real change.
    /// </summary>
    public class BuyPowerCardPageModel : BasePageModel
    {
        private ImageSource cardIcon;
        private string expirationDate;
        private string nameOnCard;
        private string lastDigits;
        /// <summary>
        /// First stored card returned for the primary account, or null when there is none; Init
        /// sets HasStoredCard from it.
        /// </summary>
        private StoredCreditCard storedCreditCard;
        /// <summary>
        /// True while the stored card is the chosen method; StoredCard and OtherCard switch it, and
        /// ShowStoredButton is derived from it.
        /// </summary>
        private bool isStoredCardSelected;
        private bool hasStoredCard;
        /// <summary>
        /// Empty when the prepaid merchant fee is zero or less, otherwise a sentence giving the fee
        /// to two decimals.
        /// </summary>
        private string creditCardSurchargeText;
        /// <summary>
        /// Set in Init to the shared BuyPowerModel.Instance, so writes through this property and
        /// through Instance reach the same object.
        /// </summary>
        private BuyPowerModel buyPowerModel;
        private string bannerText;
        /// <summary>
        /// The three step labels start with Account and Amount complete and Card in progress,
        /// because this page is the third step.
        /// </summary>
        private ObservableCollection<ProgressBarStep> progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep {Status = Syncfusion.XForms.ProgressBar.StepStatus.Complete, PrimaryText = "Account"},
            new ProgressBarStep {Status = Syncfusion.XForms.ProgressBar.StepStatus.Complete, PrimaryText = "Amount"},
            new ProgressBarStep {Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress, PrimaryText = "Card"}
        };
        
        private ICommand payStoredCardCommand;
        private ICommand payNowCommand;
        private ICommand storedCardCommand;
        private ICommand otherCardCommand;

        public ImageSource CardIcon
        {
            get => cardIcon;
            set
            {
                if (Equals(cardIcon, value))
                {
                    return;
                }

                cardIcon = value;
                OnPropertyChanged(nameof(CardIcon));
            }
        }

        public string ExpirationDate
        {
            get => expirationDate;
            set
            {
                if (string.Equals(expirationDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                expirationDate = value;
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public string NameOnCard
        {
            get => nameOnCard;
            set
            {
                if (string.Equals(nameOnCard, value, StringComparison.Ordinal))
                {
                    return;
                }

                nameOnCard = value;
                OnPropertyChanged(nameof(NameOnCard));
            }
        }

        public string LastDigits
        {
            get => lastDigits;
            set
            {
                if (string.Equals(lastDigits, value, StringComparison.Ordinal))
                {
                    return;
                }

                lastDigits = value;
                OnPropertyChanged(nameof(LastDigits));
            }
        }

        public StoredCreditCard StoredCreditCard
        {
            get => storedCreditCard;
            set
            {
                if (Equals(storedCreditCard, value))
                {
                    return;
                }

                storedCreditCard = value;
                OnPropertyChanged(nameof(StoredCreditCard));
            }
        }

        public bool IsStoredCardSelected
        {
            get => isStoredCardSelected;
            set
            {
                if (isStoredCardSelected == value)
                {
                    return;
                }

                isStoredCardSelected = value;
                // ShowStoredButton is computed from this flag, so its change must be raised as
                // well or the button's visibility would go stale.
                OnPropertyChanged(nameof(ShowStoredButton));
                OnPropertyChanged(nameof(IsStoredCardSelected));
            }
        }

        public bool HasStoredCard
        {
            get => hasStoredCard;
            set
            {
                if (hasStoredCard == value)
                {
                    return;
                }

                hasStoredCard = value;
                // Raised for the same reason as in IsStoredCardSelected: ShowStoredButton depends
                // on both flags.
                OnPropertyChanged(nameof(ShowStoredButton));
                OnPropertyChanged(nameof(HasStoredCard));
            }
        }

        /// <summary>
        /// True only when a stored card exists but is not currently chosen, for example after
        /// OtherCard sets IsStoredCardSelected to false.
        /// </summary>
        public bool ShowStoredButton => HasStoredCard && !IsStoredCardSelected;

        public string CreditCardSurchargeText
        {
            get => creditCardSurchargeText;
            set
            {
                if (string.Equals(creditCardSurchargeText, value, StringComparison.Ordinal))
                {
                    return;
                }

                creditCardSurchargeText = value;
                OnPropertyChanged(nameof(CreditCardSurchargeText));
            }
        }

        public BuyPowerModel BuyPowerModel
        {
            get => buyPowerModel;
            set
            {
                if (Equals(buyPowerModel, value))
                {
                    return;
                }

                buyPowerModel = value;
                OnPropertyChanged(nameof(BuyPowerModel));
            }
        }

        /// <summary>
        /// Read on each get from the payment config, so it has no backing field and raises no
        /// change notification.
        /// </summary>
        public double Surcharge => ConfigInfo.PaymentConfig.MerchantFeePrePaid;

        public string BannerText
        {
            get => bannerText;
            set
            {
                if (string.Equals(bannerText, value, StringComparison.Ordinal))
                {
                    return;
                }

                bannerText = value;
                OnPropertyChanged(nameof(BannerText));
            }
        }

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => progressSteps;
            set
            {
                // Compares through the getter, which returns the same field, so an equal
                // collection is not re-raised.
                if (object.Equals(ProgressSteps, value))
                {
                    return;
                }

                progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }

        public ICommand PayStoredCardCommand
        {
            get => payStoredCardCommand;
            set
            {
                if (Equals(payStoredCardCommand, value))
                {
                    return;
                }

                payStoredCardCommand = value;
                OnPropertyChanged(nameof(PayStoredCardCommand));
            }
        }

        public ICommand PayNowCommand
        {
            get => payNowCommand;
            set
            {
                if (Equals(payNowCommand, value))
                {
                    return;
                }

                payNowCommand = value;
                OnPropertyChanged(nameof(PayNowCommand));
            }
        }

        public ICommand StoredCardCommand
        {
            get => storedCardCommand;
            set
            {
                if (Equals(storedCardCommand, value))
                {
                    return;
                }

                storedCardCommand = value;
                OnPropertyChanged(nameof(StoredCardCommand));
            }
        }

        public ICommand OtherCardCommand
        {
            get => otherCardCommand;
            set
            {
                if (Equals(otherCardCommand, value))
                {
                    return;
                }

                otherCardCommand = value;
                OnPropertyChanged(nameof(OtherCardCommand));
            }
        }

        /// <summary>
        /// A new Command is built on each read; it navigates to the home page and leaves the flow.
        /// </summary>
        public ICommand CancelCommand => new Command(async () => { await NavigationService.GoToAsync(NavPageNames.Home); });

        /// <summary>
        /// Also rebuilt on each read; it pops one page, back to the amount step.
        /// </summary>
        public ICommand BackCommand => new Command(async () => { await NavigationService.PopAsync(); });

        /// <summary>
        /// Per-instance client used by LoadIFrame and PayNow; CheckTransactionStatus makes its own
        /// client because it is static.
        /// </summary>
        private RpcHttpClient httpClient;

        /// <summary>
        /// Static, so one status check at a time is allowed across every instance of this page
        /// model.
        /// </summary>
        private static bool checkTransactionStatusInProgress;

        public BuyPowerCardPageModel()
            : base(NavPageNames.BuyPowerCard)
        {
            Title = "Buy power";

            // The client has to exist before any command can run, because PayNow and LoadIFrame
            // post through it.
            httpClient = new RpcHttpClient();
            // Commands are set once here, so bindings see them from the start and the setters'
            // change events rarely fire afterwards.
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            // Each async command wraps its Task-returning method; exceptions that are not handled
            // inside those methods surface through the Command's async lambda.
            PayNowCommand = new Command(async () => { await PayNow(); });

            PayStoredCardCommand = new Command(async () => { await PayWithStoredCard(); });

            StoredCardCommand = new Command(StoredCard);

            OtherCardCommand = new Command(async () => { await OtherCard(); });
        }

        /// <summary>
        /// Order matters: the shared model must be read before BannerText and LoadIFrame use its
        /// account number and amount.
        /// </summary>
        public override async void Init(object parameter)
        {
            base.Init(parameter);

            BuyPowerModel = BuyPowerModel.Instance;
            // Example: account "123" and amount 50 give "Account: 123     Payment: " followed by
            // CurrencyConverter's text for 50.
            BannerText = "Account: " + BuyPowerModel.AccountNumber + "     Payment: " + CurrencyConverter.Convert(BuyPowerModel.Amount);

            // Only the first stored card is used, even when the repository returns several.
            StoredCreditCard = StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).FirstOrDefault();
            HasStoredCard =  StoredCreditCard != null ;
            // When a card is stored it is preselected; otherwise the provider page is the only
            // option.
            IsStoredCardSelected = HasStoredCard;
                
            if (HasStoredCard)
            {
                CardIcon = StoredCreditCard.Icon();
                // The expiry is shown as two-digit month and year, for example March 2027 as
                // "03/27".
                ExpirationDate = StoredCreditCard.ExpiryDate.ToString("MM/yy");
                NameOnCard = StoredCreditCard.NameOnCard;
                LastDigits = StoredCreditCard.ScrambledCardNumber;
            }
            else
            {
                // The transaction and provider URL are only needed when there is no stored card;
                // OtherCard loads them later if the user switches.
                await LoadIFrame();
            }

            // Example: a fee of 1.5 gives "A surcharge of 1.50% …"; a fee of 0 leaves the text
            // empty.
            if (ConfigInfo.PaymentConfig.MerchantFeePrePaid > 0)
            {
                CreditCardSurchargeText = $"A surcharge of {ConfigInfo.PaymentConfig.MerchantFeePrePaid:0.00}% will be subtracted from your payment";
            }
            else
            {
                CreditCardSurchargeText = string.Empty;
            }
        }

        /// <summary>
        /// The flag is cleared before loading so the UI switches to the provider view, and
        /// ShowStoredButton turns true if a card is stored.
        /// </summary>
        private async Task OtherCard()
        {
            IsStoredCardSelected = false;
            await LoadIFrame();
        }

        /// <summary>
        /// Only flips the selection back; the transaction loaded by OtherCard stays on the shared
        /// model.
        /// </summary>
        private void StoredCard()
        {
            IsStoredCardSelected = true;
        }

        /// <summary>
        /// Fills the shared model with the session account and the stored card's masked number and
        /// type, then pushes the success page with that model.
        /// </summary>
        private async Task PayWithStoredCard()
        {
            IsBusy = true;

            BuyPowerModel.Instance.AccountNumber = SessionInfo.PrimaryAccountNumber;
            BuyPowerModel.Instance.CardNumber = StoredCreditCard.ScrambledCardNumber;
            BuyPowerModel.Instance.CardType = StoredCreditCard.CardType;
            BuyPowerModel.Instance.Fee = 2.4;
            BuyPowerModel.Instance.GST = 0.8;
            BuyPowerModel.Instance.FeePercentage = .72;
            BuyPowerModel.Instance.ReceiptNumber = "73562728656";
            BuyPowerModel.Instance.TransactionDateTime = DateTime.Now;
            BuyPowerModel.Instance.ReceiptURL = "http://cdn.vendor.example/temp/mock-receipt.pdf";
            // False marks the stored-card path; PayNow sets true for a card entered on the
            // provider page.
            BuyPowerModel.Instance.HasPaidWithOtherCard = false;
            await NavigationService.PushAsync<BuyPowerSuccessPage>(BuyPowerModel.Instance);

            IsBusy = false;
        }

        /// <summary>
        /// Opens the prepaid transaction once per model: the guard below skips every call after
        /// PaymentProviderURL has been set.
        /// </summary>
        private async Task LoadIFrame()
        {
            // A URL that is already set means the validate and create calls have already succeeded
            // for this model.
            if (!string.IsNullOrEmpty(BuyPowerModel.PaymentProviderURL))
            {
                return;
            }

            // UnsuccessfulException is caught inside and shown as an alert; NoNetworkException and
            // ServerResponseInvalidException leave the try and reach ApiSafetyWrapper.
            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    // The finally block clears this flag on every outcome, including the
                    // exceptions that propagate.
                    IsBusy = true;

                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        throw new NoNetworkException("No Network Connection");
                    }

                    JObject apiResponse = null;
                    // The account is validated before any transaction is created, so an unknown
                    // account never opens a payment.
                    var parameters = JObject.FromObject(new { AccountNumber = BuyPowerModel.Instance.AccountNumber});
                    apiResponse = await httpClient.PostAsyncJObject($"prepaid/account/validate", parameters, true); 
                    if (apiResponse == null)
                    {
                        throw new ServerResponseInvalidException("The server response was invalid");
                    }
                    // A missing Success is read as false, and a missing ErrorCode as 0.
                    bool         success       = ((bool?) apiResponse.GetValue("Success")).GetValueOrDefault();
                    string       error         = (string) apiResponse["ErrorMessage"];
                    int          errorCode     = ((int?) apiResponse["ErrorCode"]).GetValueOrDefault();
                    string       dataError     = error;
                    // The message comes from the lookup for a non-zero code and falls back to the
                    // server's text. Example: code 0 with "Bad account" gives "Bad account"; a
                    // code with no lookup entry also falls back to it.
                    string       humanError    = (errorCode != 0 ? ConfigInfo.LookupPaymentApiMessage(errorCode) : null) ?? dataError;
                    if (!success)
                    {
                        // A failed validation returns to the root page before reporting, so the
                        // user is not left on the card step.
                        await NavigationService.PopToRootAsync();

                        if (error == null)
                        {
                            throw new ServerResponseInvalidException("The server response was invalid");
                        }
                        throw new UnsuccessfulException(humanError);
                    }

                    // Creates the prepaid transaction for the account and amount; a failure here
                    // reports without navigating away.
                    apiResponse = await httpClient.PostAsyncJObject($"prepaid",
                        JObject.FromObject(new
                        {
                            BuyPowerModel.Instance.AccountNumber,
                            BuyPowerModel.Instance.Amount
                        }), true);

                    if (apiResponse == null)
                    {
                        throw new ServerResponseInvalidException("The server response was invalid");
                    }
                    success = ((bool?) apiResponse["Success"]).GetValueOrDefault();
                    error = (string) apiResponse["ErrorMessage"];
                    errorCode = ((int?) apiResponse["ErrorCode"]).GetValueOrDefault();
                    dataError = error;
                    humanError = (errorCode != 0 ? ConfigInfo.LookupPaymentApiMessage(errorCode) : null) ?? dataError;

                    // A failure with no ErrorMessage is treated as an invalid response, whatever
                    // the code is.
                    if (!success)
                    {
                        if (error == null)
                        {
                            throw new ServerResponseInvalidException("The server response was invalid");
                        }
                        throw new UnsuccessfulException(humanError);
                    }

                    // These two values are what PayNow submits and what the guard at the top of
                    // this method checks.
                    BuyPowerModel.TransactionId = (string) apiResponse["TransactionId"];
                    BuyPowerModel.PaymentProviderURL = (string) apiResponse["PaymentProviderURL"];
                }
                catch (UnsuccessfulException exception)
                {
                    // Only failures the server reported reach this alert; the user stays on the
                    // page.
                    await PopUpService.Alert(exception.Message, "Ok");
                }
                finally
                {
                    // Runs whether the calls succeed or throw, so the busy indicator never stays
                    // on.
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// One-shot check of a transaction: an error code gives an apology alert, a receipt number
        /// stores the receipt, and a response with neither does nothing and leaves the pending id
        /// set.
        /// </summary>
        public static async Task CheckTransactionStatus(string transactionId)
        {
            // This static flag stops overlapping status checks from storing the same receipt
            // twice. It is cleared when the method finishes, whether or not it throws.
            if (checkTransactionStatusInProgress)
            {
                return;
            }

            // The pop-up service is resolved from the container because a static method has no
            // instance PopUpService.
            var popUp = DependencyInjectionManager.Resolve<IPopUpService>();

            checkTransactionStatusInProgress = true;

            try
            {
                // A local client is used because the instance field is not reachable from this
                // static method.
                var httpClient = new RpcHttpClient();

                JObject apiResponse = null;            

                apiResponse = await httpClient.PostAsyncJObject("prepaid/payment/details", JObject.FromObject(new { TransactionId = transactionId }), true);
                if (apiResponse == null)
                {
                    throw new ServerResponseInvalidException("The server response was invalid");
                }

                // A present ReceiptNumber counts as success; a non-zero ErrorCode below still
                // takes precedence over it.
                bool success = ((string)apiResponse["ReceiptNumber"] != null);

                // Both branches alert the user; only the success branch changes stored data.
                if (((int?) apiResponse["ErrorCode"]).GetValueOrDefault() != 0)
                {
                    await popUp.Alert("Sorry, something went wrong.\n\nPlease try again", "Ok");
                }
                else if (success)
                {
                    // The details are copied onto the shared model first, and the receipt is then
                    // built from the model's values.
                    BuyPowerModel.Instance.ReceiptNumber        = (string) apiResponse["ReceiptNumber"];
                    BuyPowerModel.Instance.CardType             = (string) apiResponse["CardType"];
                    BuyPowerModel.Instance.CardNumber           = (string) apiResponse["MaskedCardNumber"];
                    // A missing Fee, FeePercentage or GST becomes NaN rather than 0, so a missing
                    // amount stays distinguishable from a zero fee.
                    BuyPowerModel.Instance.Fee                  = (double?) apiResponse["Fee"] ?? double.NaN;
                    BuyPowerModel.Instance.FeePercentage        = (double?) apiResponse["FeePercentage"] ?? double.NaN;
                    BuyPowerModel.Instance.GST                  = (double?) apiResponse["GST"] ?? double.NaN;
                    BuyPowerModel.Instance.ReceiptURL           = (string) apiResponse["ReceiptURL"];
                    BuyPowerModel.Instance.TransactionDateTime  = (DateTime) apiResponse["TransactionDateTime"];

                    // The amount and account number come from the shared model as it already
                    // stands, not from this response.
                    var receipt = new PaymentReceipt
                    {
                        AccountNumber = BuyPowerModel.Instance.AccountNumber,
                        TransactionDateTime = BuyPowerModel.Instance.TransactionDateTime,
                        Amount = BuyPowerModel.Instance.Amount,
                        ReceiptNumber = BuyPowerModel.Instance.ReceiptNumber,
                        CardType = BuyPowerModel.Instance.CardType,
                        MaskedCardNumber = BuyPowerModel.Instance.CardNumber,
                        Fee = BuyPowerModel.Instance.Fee,
                        FeePercentage = BuyPowerModel.Instance.FeePercentage,
                        GST = BuyPowerModel.Instance.GST,
                        ReceiptURL = BuyPowerModel.Instance.ReceiptURL
                    };

                    // The receipt is saved before the pending id is cleared.
                    ReceiptRepository.AddReceipt(receipt);
                    // Clearing the id marks the transaction as settled so it is no longer treated
                    // as pending.
                    LocalSettings.PendingPaymentTransactionId = null;
                    // Account data is reloaded only for a logged-in user.
                    if (!SessionInfo.UserInfo.IsLoggedOut)
                    {
                        SessionInfo.LoadAccountInfos();
                    }
                    await popUp.Alert(
                        "Your payment has now been processed and was successful.\n\nSorry for the delay",
                        "Ok");
                }
            }
            finally
            {
                checkTransactionStatusInProgress = false;
            }
        }

        /// <summary>
        /// Submits the open transaction, waits for its result, stores the receipt and shows the
        /// success page; any failure ends up in ApiSafetyWrapper, since only a finally follows the
        /// try.
        /// </summary>
        public async Task PayNow()
        {
            // Drops a second tap while a payment or load is running.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // IsBusy is set both before and inside the wrapper; the finally inside clears it on
            // every path.
            await GlobalExceptionReporter.Instance.ApiSafetyWrapper(async () =>
            {
                try
                {
                    IsBusy = true;

                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        // No network, redirect home
                        await NavigationService.PopToRootAsync();
                        throw new NoNetworkException("No Network Connection");
                    }

                    // A fixed two-second pause comes before the submit call.
                    await Task.Delay(2000);

                    JObject apiResponse = null;
                    // Submits the TransactionId that LoadIFrame stored on the shared model.
                    apiResponse = await httpClient.PostAsyncJObject($"prepaid/submit",
                        JObject.FromObject(new {BuyPowerModel.Instance.TransactionId}), true);
                    if (apiResponse == null)
                    {
                        throw new ServerResponseInvalidException("The server response was invalid");
                    }
                    bool   success   = ((bool?) apiResponse["Success"]).GetValueOrDefault();
                    int    errorCode = ((int?) apiResponse["ErrorCode"]).GetValueOrDefault();
                    // The submit has to report success with a zero code; otherwise the message is
                    // looked up by code, falling back to generic text.
                    if (!success || errorCode != 0)
                    {
                        throw new UnsuccessfulException(ConfigInfo.LookupPaymentApiMessage(errorCode) ?? "An unknown error occurred");
                    }
                    // The id is saved as pending before polling, so a payment that times out can
                    // still be settled later through CheckTransactionStatus.
                    LocalSettings.PendingPaymentTransactionId = BuyPowerModel.Instance.TransactionId;

                    LocalSettings.ContractType = "prepaid";

                    // These start as a failed state; they are only read after the loop sets
                    // hasRecieptInfo.
                    var hasRecieptInfo = false;
                    success = false;
                    errorCode = -1;
                    var began = DateTime.Now;
                    apiResponse = null;

                    // Polls until the transaction finishes or 30 seconds have passed since began.
                    // With a two-second wait per round, at most about fifteen requests fit, fewer
                    // when the requests are slow.
                    while (!hasRecieptInfo && (began >= DateTime.Now.Subtract(TimeSpan.FromSeconds(30))))
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            // No network, redirect home
                            await NavigationService.PopToRootAsync();
                            throw new NoNetworkException("No Network Connection");
                        }

                        // Each round waits before asking, so the first details request is at least
                        // two seconds after the submit.
                        await Task.Delay(2000);

                        apiResponse = await httpClient.PostAsyncJObject($"prepaid/payment/details", JObject.FromObject(new { BuyPowerModel.Instance.TransactionId}), true);
                        if (apiResponse == null)
                        {
                            throw new ServerResponseInvalidException("The server response was invalid");
                        }

                        // A missing TransactionFinished is read as false, so polling continues.
                        hasRecieptInfo = ((bool?)apiResponse["TransactionFinished"]).GetValueOrDefault();
                        if (hasRecieptInfo)
                        {
                            //receiptURL must be there
                            if (string.IsNullOrEmpty((string) apiResponse["ReceiptURL"]))
                            {
                                Logging.GetInstance().Log(Logging.Level.Error, "ReceiptURL after payment is NULL -> retry to fetch it again");
                                // Resetting the flag makes the loop poll again until the URL
                                // arrives or the 30 seconds run out.
                                hasRecieptInfo = false;
                                continue;
                            }

                            // Success again means a ReceiptNumber is present, and the code must be
                            // zero; both are checked after the loop.
                            success = ((string)apiResponse["ReceiptNumber"]) != null;
                            errorCode = ((int?) apiResponse["ErrorCode"]).GetValueOrDefault();
                        }
                    }

                    // On a timeout the pending id stays set, the user is sent home, and a help
                    // message or default text is reported.
                    if (!hasRecieptInfo)
                    {
                        var msg = ConfigInfo.LookupHelpMessage("Payments_TimedOut") ?? "The payment process has not completed in time.\n\nYou will be notified when it has completed";

                        // if we haven't received receipt info, send home
                        await NavigationService.GoToAsync(NavPageNames.Home);
                        throw new UnsuccessfulException(msg);
                    }
                    // A finished but failed payment returns to the root page and reports the
                    // looked-up or generic message.
                    if (!success || errorCode != 0)
                    {
                        var msg = ConfigInfo.LookupPaymentApiMessage(errorCode) ?? "An unknown error occurred";
                        await NavigationService.PopToRootAsync();
                        throw new UnsuccessfulException(msg);
                    }

                    // The values come from the last details response, which the loop left in
                    // apiResponse.
                    BuyPowerModel.Instance.ReceiptNumber = (string) apiResponse["ReceiptNumber"];
                    BuyPowerModel.Instance.CardType = (string) apiResponse["CardType"];
                    BuyPowerModel.Instance.CardNumber = (string) apiResponse["MaskedCardNumber"];
                    BuyPowerModel.Instance.Fee = (double?) apiResponse["Fee"] ?? double.NaN;
                    BuyPowerModel.Instance.FeePercentage = (double?) apiResponse["FeePercentage"] ?? double.NaN;
                    BuyPowerModel.Instance.GST = (double?) apiResponse["GST"] ?? double.NaN;
                    BuyPowerModel.Instance.ReceiptURL = (string) apiResponse["ReceiptURL"];
                    BuyPowerModel.Instance.TransactionDateTime = (DateTime) apiResponse["TransactionDateTime"];

                    // Built from the shared model, so AccountNumber and Amount are those already
                    // held there.
                    var receipt = new PaymentReceipt
                    {
                        AccountNumber = BuyPowerModel.Instance.AccountNumber,
                        TransactionDateTime = BuyPowerModel.Instance.TransactionDateTime,
                        Amount = BuyPowerModel.Instance.Amount,
                        ReceiptNumber = BuyPowerModel.Instance.ReceiptNumber,
                        CardType = BuyPowerModel.Instance.CardType,
                        MaskedCardNumber = BuyPowerModel.Instance.CardNumber,
                        Fee = BuyPowerModel.Instance.Fee,
                        FeePercentage = BuyPowerModel.Instance.FeePercentage,
                        GST = BuyPowerModel.Instance.GST,
                        ReceiptURL = BuyPowerModel.Instance.ReceiptURL
                    };
                    // Clears the pending id and refreshes account data for a logged-in user, then
                    // saves the receipt.
                    LocalSettings.PendingPaymentTransactionId = null;
                    if (!SessionInfo.UserInfo.IsLoggedOut)
                    {
                        SessionInfo.LoadAccountInfos();
                    }
                    ReceiptRepository.AddReceipt(receipt);

                    // Marks the provider-page path for the success page, as opposed to false in
                    // PayWithStoredCard.
                    BuyPowerModel.Instance.HasPaidWithOtherCard = true;

                    // The shared model is passed to the success page as its parameter.
                    await NavigationService.PushAsync<BuyPowerSuccessPage>(BuyPowerModel.Instance);
                }
                finally
                {
                    // Runs on every outcome, so the re-entry guard at the top frees up again after
                    // any failure.
                    IsBusy = false;
                }
            });
        }
    }
}
