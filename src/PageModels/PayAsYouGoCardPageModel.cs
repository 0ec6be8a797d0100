/*
 * Drives the card step of the Pay As You Go flow. It takes the DirectDebitOption from the previous
 * step through Init and shows the first stored bank account and the first stored card for the
 * session's primary account. When an option is chosen, it writes the payment method and matching
 * token into that same object and pushes the declaration page with it. LoadData resets both flags,
 * refills the fields from the stored-payment-options repository and sets the display orders. The
 * add commands open the pages for storing a new card or bank account, and cancel returns to the
 * home page.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class PayAsYouGoCardPageModel : BasePageModel
    {
        #region Public properties

        bool hasCreditCard;
        /// <summary>
        /// Each simple property below follows one pattern: an equal value returns early, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public bool HasCreditCard
        {
            get => hasCreditCard;
            set
            {
                if (hasCreditCard == value)
                    return;
                hasCreditCard = value;
                OnPropertyChanged();
            }
        }

        ImageSource cardIcon;
        public ImageSource CardIcon
        {
            get => cardIcon;
            set
            {
                if (Equals(cardIcon, value))
                    return;
                cardIcon = value;
                OnPropertyChanged();
            }
        }

        string nameOnCard;
        public string NameOnCard
        {
            get => nameOnCard;
            set
            {
                if (nameOnCard == value)
                    return;
                nameOnCard = value;
                OnPropertyChanged();
            }
        }

        string lastDigits;
        public string LastDigits
        {
            get => lastDigits;
            set
            {
                if (lastDigits == value)
                    return;
                lastDigits = value;
                OnPropertyChanged();
            }
        }

        string cardToken;
        public string CardToken
        {
            get => cardToken;
            set
            {
                if (cardToken == value)
                    return;
                cardToken = value;
                OnPropertyChanged();
            }
        }

        string expirationDate;
        public string ExpirationDate
        {
            get => expirationDate;
            set
            {
                if (expirationDate == value)
                    return;
                expirationDate = value;
                OnPropertyChanged();
            }
        }
        
        ICommand addCreditCardCommand;
        public ICommand AddCreditCardCommand
        {
            get => addCreditCardCommand;
            set
            {
                if (Equals(addCreditCardCommand, value))
                    return;
                addCreditCardCommand = value;
                OnPropertyChanged();
            }
        }
        
        bool hasBankAccount;
        public bool HasBankAccount
        {
            get => hasBankAccount;
            set
            {
                if (hasBankAccount == value)
                    return;
                hasBankAccount = value;
                OnPropertyChanged();
            }
        }
        
        bool bankIsChanging;
        public bool BankIsChanging
        {
            get => bankIsChanging;
            set
            {
                if (bankIsChanging == value)
                    return;
                bankIsChanging = value;
                OnPropertyChanged();
            }
        }

        ImageSource bankIcon;
        public ImageSource BankIcon
        {
            get => bankIcon;
            set
            {
                if (Equals(bankIcon, value))
                    return;
                bankIcon = value;
                OnPropertyChanged();
            }
        }

        string bankAccountName;
        public string BankAccountName
        {
            get => bankAccountName;
            set
            {
                if (bankAccountName == value)
                    return;
                bankAccountName = value;
                OnPropertyChanged();
            }
        }

        string bankAccountNumber;
        public string BankAccountNumber
        {
            get => bankAccountNumber;
            set
            {
                if (bankAccountNumber == value)
                    return;
                bankAccountNumber = value;
                OnPropertyChanged();
            }
        }

        string bankToken;
        public string BankToken
        {
            get => bankToken;
            set
            {
                if (bankToken == value)
                    return;

                bankToken = value;
                OnPropertyChanged();
            }
        }
        
        string bsb;
        public string BSB
        {
            get => bsb;
            set
            {
                if (bsb == value)
                    return;
                bsb = value;
                OnPropertyChanged();
            }
        }

        ICommand addBankAccountCommand;
        public ICommand AddBankAccountCommand
        {
            get => addBankAccountCommand;
            set
            {
                if (Equals(addBankAccountCommand, value))
                    return;
                addBankAccountCommand = value;
                OnPropertyChanged();
            }
        }
        
        int optionBankDisplayOrder;
        public int OptionBankDisplayOrder
        {
            get => optionBankDisplayOrder;
            set
            {
                if (optionBankDisplayOrder == value)
                    return;
                optionBankDisplayOrder = value;
                OnPropertyChanged();
            }
        }

        int optionCardDisplayOrder;
        public int OptionCardDisplayOrder
        {
            get => optionCardDisplayOrder;
            set 
            {
                if (optionCardDisplayOrder == value)
                    return;
                optionCardDisplayOrder = value;
                OnPropertyChanged();
            }
        }

        ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (Equals(cancelCommand, value))
                    return;
                cancelCommand = value;
                OnPropertyChanged();
            }
        }
        
        ICommand selectPaymentOptionCommand;
        public ICommand SelectPaymentOptionCommand
        {
            get => selectPaymentOptionCommand;
            set
            {
                if (Equals(selectPaymentOptionCommand, value))
                    return;
                selectPaymentOptionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Four steps with Frequency completed and Card in progress, marking this page as the
        /// second step of the flow; each page model instance gets its own collection.
        /// </summary>
        ObservableCollection<ProgressBarStep> progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed, PrimaryText = "Frequency" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress, PrimaryText = "Card" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted, PrimaryText = "Declaration" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted, PrimaryText = "Summary" }
        };
        
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => progressSteps;
            set
            {
                // ObservableCollection does not override Equals, so this compares references and a
                // new collection with the same steps still notifies.
                if (Equals(ProgressSteps, value))
                    return;
                progressSteps = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Set by Init and mutated by NextPage; the same instance is handed on to the declaration
        /// page.
        /// </summary>
        private Data.Models.DirectDebitOption _paymentOption;

        public PayAsYouGoCardPageModel() : base(NavPageNames.PayAsYouGoCard)
        {
            Title = "Pay As You Go card entry";

            InitialiseCommands();
        }

        /// <summary>
        /// Runs before a payment option can be chosen; NextPage dereferences _paymentOption, so a
        /// DirectDebitOption must have arrived here first.
        /// </summary>
        public override void Init(object parameter)
        {
            base.Init(parameter);
            // The as cast yields null when the parameter is any other type.
            _paymentOption = parameter as Data.Models.DirectDebitOption;
        }
        
        void InitialiseCommands()
        {
            AddCreditCardCommand = new Command(async () => await AddCreditCard());
            AddBankAccountCommand = new Command(async () => await AddBankAccount());
            // Cancel navigates straight to the home page by name, leaving the flow rather than
            // popping back one step.
            CancelCommand = new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));

            // The view's CommandParameter string becomes the payment method passed to NextPage.
            SelectPaymentOptionCommand = new Command<string>(async(option) => await NextPage(option));
        }

        async Task NextPage(string paymentMethod)
        {
            // The method string is stored as given, then the token is chosen to match it.
            _paymentOption.PaymentMethod = paymentMethod;
            // Only the exact string "BankAccount" selects the bank token; any other value,
            // including null, takes CardToken. For example, "Card" stores CardToken.
            if (paymentMethod == "BankAccount")
            {
                _paymentOption.PaymentToken = BankToken;
            }
            else
            {
                _paymentOption.PaymentToken = CardToken;
            }
            // The mutated option object itself is the navigation parameter, so the declaration
            // step receives the method and token set here.
            await NavigationService.PushAsync<PayAsYouGoDeclarationPage>(_paymentOption);
            
        }
        
        public override async Task LoadData()
        {
            // Resetting first means a session with no stored bank account or card ends with that
            // flag false after this load.
            HasBankAccount = false;
            HasCreditCard = false;
            // Both repository reads run synchronously on the calling thread, filtered by the
            // session's primary account number.
            var dbBankAccounts = DataRepositoryService.StoredPaymentOptionsRepository.GetBankAccounts(SessionInfo.PrimaryAccountNumber).ToList();
            if (dbBankAccounts.Count > 0)
            {
                // Only the first stored account is shown, and its token is the one NextPage uses
                // for "BankAccount".
                var b = dbBankAccounts.FirstOrDefault();
                HasBankAccount = true;
                BankIcon = b.Icon();
                BankAccountName = b.BankAccountName;
                BankAccountNumber = b.BankAccountNumber;
                BSB = b.BSB;
                BankToken = b.Token;
            }
                    
            var dbCards = DataRepositoryService.StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).ToList();
            if (dbCards.Count > 0)
            {
                // As with the bank account, only the first stored card is shown and supplies
                // CardToken.
                var b = dbCards.FirstOrDefault();
                HasCreditCard = true;
                CardIcon = b.Icon();
                NameOnCard = b.NameOnCard;
                // LastDigits receives ScrambledCardNumber exactly as stored.
                LastDigits = b.ScrambledCardNumber;
                // The "MM/yy" pattern gives a two-digit month and a two-digit year; in .NET the
                // "/" in a custom format prints the current culture's date separator.
                ExpirationDate = b.ExpiryDate.ToString("MM/yy");
                CardToken = b.Token;
            }

            // Bank gets order 0 and card 1 only when a bank account is stored and no card is.
            // Every other combination (both, card only, neither) gives card 0 and bank 1.
            if (HasBankAccount && !HasCreditCard)
            {
                OptionCardDisplayOrder = 1;
                OptionBankDisplayOrder = 0;
            }
            else
            {
                OptionCardDisplayOrder = 0;
                OptionBankDisplayOrder = 1;
            }
        }
        
        async Task AddCreditCard()
        {
            // Pushes the add-card page with no parameter.
            await NavigationService.PushAsync<FinancesAddStoredCardPage>();
        }

        async Task AddBankAccount()
        {
            // Pushes the add-bank-account page with no parameter.
            await NavigationService.PushAsync<FinancesAddStoredBankAccountPage>();
        }
    }
}
