/*
 * Lets the user pick a stored bank account or card for paying by the due date; this is the first
 * of three steps shown in ProgressSteps. LoadData fills the bank and card properties from the
 * first stored entry of each for the session's primary account, then sets the two display orders
 * so the preferred option is listed first. Init creates the DirectDebitOption that
 * SelectPaymentMethod fills with the chosen method and its token before pushing the declaration
 * page with it. Init must therefore run before the select command fires. The add commands open the
 * stored card or bank account pages, and cancel goes home.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using static BralaVik.Services.DataRepositoryService;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class PayByDueDateCardPageModel : BasePageModel
    {
        #region Card
        
        /// <summary>
        /// Only LoadData sets this: it is reset to false and becomes true when at least one stored
        /// card exists for the primary account.
        /// </summary>
        private bool _hasCreditCard;
        
        public bool HasCreditCard
        {
            get => _hasCreditCard;

            set
            {
                // The equality guard stops OnPropertyChanged from firing when a binding writes
                // back the value already held.
                if (_hasCreditCard == value) return;

                _hasCreditCard = value;
                OnPropertyChanged(nameof(HasCreditCard));
            }
        }

        private ImageSource _icon;

        public ImageSource CardIcon
        {
            get => _icon;

            set
            {
                // The static Equals returns true when both sides are null, so clearing an icon
                // that is already empty raises no event.
                if (Equals(_icon, value)) return;

                _icon = value;
                OnPropertyChanged(nameof(CardIcon));
            }
        }

        private string _nameOnCard;

        public string NameOnCard
        {
            get => _nameOnCard;

            set
            {
                if (string.Equals(_nameOnCard, value)) return;

                _nameOnCard = value;
                OnPropertyChanged(nameof(NameOnCard));
            }
        }

        private string _lastDigits;

        public string LastDigits
        {
            get => _lastDigits;

            set
            {
                // LoadData fills this from the card's ScrambledCardNumber as it is; no digits are
                // cut out here.
                if (string.Equals(_lastDigits, value)) return;

                _lastDigits = value;
                OnPropertyChanged(nameof(LastDigits));
            }
        }

        private string _cardToken;

        /// <summary>
        /// When the selected option is anything other than "BankAccount", this token becomes the
        /// PaymentToken passed to the declaration page.
        /// </summary>
        public string CardToken
        {
            get => _cardToken;

            set
            {
                if (string.Equals(_cardToken, value)) return;

                _cardToken = value;
                OnPropertyChanged(nameof(CardToken));
            }
        }

        private string _expirationDate;

        /// <summary>
        /// Holds the expiry that LoadData formats with "MM/yy": a two-digit month, a slash, and a
        /// two-digit year.
        /// </summary>
        public string ExpirationDate
        {
            get => _expirationDate;

            set
            {
                if (string.Equals(_expirationDate, value)) return;

                _expirationDate = value;
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        /// <summary>
        /// Gets or sets the Add Credit Card Command
        /// </summary>
        private ICommand _addCreditCardCommand;

        /// <summary>
        /// Gets or sets the Add Credit Card Command
        /// </summary>
        public ICommand AddCreditCardCommand
        {
            get => _addCreditCardCommand;

            set
            {
                if (!Equals(_addCreditCardCommand, value))
                {
                    _addCreditCardCommand = value;

                    OnPropertyChanged(nameof(AddCreditCardCommand));
                }
            }
        }


        #endregion

        #region Bank Account

        private bool _hasBankAccount;
        
        public bool HasBankAccount
        {
            get => _hasBankAccount;

            set
            {
                if (_hasBankAccount == value) return;

                _hasBankAccount = value;
                OnPropertyChanged(nameof(HasBankAccount));
            }
        }
        
        private bool _bankIsChanging;

        public bool BankIsChanging
        {
            get => _bankIsChanging;

            set
            {
                if (_bankIsChanging == value) return;

                _bankIsChanging = value;
                OnPropertyChanged(nameof(BankIsChanging));
            }
        }

        private ImageSource _bankIcon;

        public ImageSource BankIcon
        {
            get => _bankIcon;

            set
            {
                if (Equals(_bankIcon, value)) return;

                _bankIcon = value;
                OnPropertyChanged(nameof(BankIcon));
            }
        }

        private string _bankAccountName;

        public string BankAccountName
        {
            get => _bankAccountName;

            set
            {
                if (string.Equals(_bankAccountName, value)) return;

                _bankAccountName = value;
                OnPropertyChanged(nameof(BankAccountName));
            }
        }

        private string _bankAccountNumber;

        public string BankAccountNumber
        {
            get => _bankAccountNumber;

            set
            {
                if (string.Equals(_bankAccountNumber, value)) return;

                _bankAccountNumber = value;
                OnPropertyChanged(nameof(BankAccountNumber));
            }
        }

        private string _bsb;

        public string BSB
        {
            get => _bsb;

            set
            {
                if (string.Equals(_bsb, value)) return;

                _bsb = value;
                OnPropertyChanged(nameof(BSB));
            }
        }
        
        private string _bankToken;

        /// <summary>
        /// SelectPaymentMethod copies this into PaymentToken only when the option string is exactly
        /// "BankAccount".
        /// </summary>
        public string BankToken
        {
            get => _bankToken;

            set
            {
                if (string.Equals(_bankToken, value)) return;

                _bankToken = value;
                OnPropertyChanged(nameof(BankToken));
            }
        }
        
        private ICommand _addBankAccountCommand;
        
        public ICommand AddBankAccountCommand
        {
            get => _addBankAccountCommand;

            set
            {
                if (!Equals(_addBankAccountCommand, value))
                {
                    _addBankAccountCommand = value;

                    OnPropertyChanged(nameof(AddBankAccountCommand));
                }
            }
        }

        #endregion

        #region Options
        
        private int _optionBankDisplayOrder;

        /// <summary>
        /// LoadData always sets one display order to 0 and the other to 1. The view can use these
        /// numbers to decide which option comes first.
        /// </summary>
        public int OptionBankDisplayOrder
        {
            get => _optionBankDisplayOrder;

            set
            {
                if (_optionBankDisplayOrder == value) return;

                _optionBankDisplayOrder = value;
                OnPropertyChanged(nameof(OptionBankDisplayOrder));
            }
        }

        private int _optionCardDisplayOrder;

        public int OptionCardDisplayOrder
        {
            get => _optionCardDisplayOrder;

            set
            {
                if (_optionCardDisplayOrder == value) return;

                _optionCardDisplayOrder = value;
                OnPropertyChanged(nameof(OptionCardDisplayOrder));
            }
        }


        #endregion
        
        
        
        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get => _cancelCommand;

            set
            {
                if (!Equals(_cancelCommand, value))
                {
                    _cancelCommand = value;
                    OnPropertyChanged(nameof(CancelCommand));
                }
            }
        }
        
        private ICommand _selectPaymentOptionCommand;

        public ICommand SelectPaymentOptionCommand
        {
            get => _selectPaymentOptionCommand;

            set
            {
                if (!Equals(_selectPaymentOptionCommand, value))
                {
                    _selectPaymentOptionCommand = value;
                    OnPropertyChanged(nameof(SelectPaymentOptionCommand));
                }
            }
        }

        /// <summary>
        /// Init replaces this with a new instance. Each later selection changes that same object
        /// before passing it on, so every push made after one Init gets the same reference.
        /// </summary>
        private DirectDebitOption _paymentOption;

        /// <summary>
        /// This page marks Card as in progress. The declaration page model keeps its own list in
        /// which Card is completed.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep {Status = StepStatus.InProgress, PrimaryText = "Card"},
            new ProgressBarStep {Status = StepStatus.NotStarted, PrimaryText = "Declaration"},
            new ProgressBarStep {Status = StepStatus.NotStarted, PrimaryText = "Summary"}
        };

        /// <summary>
        /// Gets or sets the ProgressSteps
        /// </summary>
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (!Equals(ProgressSteps, value))
                {
                    _progressSteps = value;
                    OnPropertyChanged(nameof(ProgressSteps));
                }
            }
        }

        /// <summary>
        /// Commands are built once here, so reloading data does not replace them.
        /// </summary>
        public PayByDueDateCardPageModel() : base(NavPageNames.PayByDueDateCard)
        {
            Title = "Pay By The Due Date card entry";

            InitialiseCommands();
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);
            // A fresh option is created on each Init, which drops any method or token chosen
            // earlier; the parameter is not used here beyond the base call.
            _paymentOption = new DirectDebitOption();
        }

        private void InitialiseCommands()
        {
            AddCreditCardCommand = new Command(async () => await AddCreditCard());
            
            AddBankAccountCommand = new Command(async () => await AddBankAccount());
            
            // Cancel navigates to the Home route instead of popping back one page.
            CancelCommand = new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));

            // The string parameter comes from the view's command binding and is passed to
            // SelectPaymentMethod as it is.
            SelectPaymentOptionCommand = new Command<string>(async option => await SelectPaymentMethod(option));
        }

        private async Task SelectPaymentMethod(string paymentMethod)
        {
            _paymentOption.PaymentMethod = paymentMethod;
            
            // The match is exact and case-sensitive. "BankAccount" takes BankToken, while any
            // other value, including null, takes CardToken. If no card was ever loaded, CardToken
            // is still null.
            if (paymentMethod == "BankAccount")
                _paymentOption.PaymentToken = BankToken;
            else
                _paymentOption.PaymentToken = CardToken;

            // The option becomes the parameter that the declaration page model reads in its Init.
            await NavigationService.PushAsync<PayByDueDateDeclarationPage>(_paymentOption);
        }
        

        public override async Task LoadData()
        {
            // Both flags are cleared first so that a store that has lost all its entries since the
            // last load shows neither option.
            HasBankAccount = false;
            HasCreditCard = false;
            
            //Bank
            var bankAccounts = StoredPaymentOptionsRepository.GetBankAccounts(SessionInfo.PrimaryAccountNumber).ToList();
            
            //First bank account
            if (bankAccounts.Count > 0)
            {
                // Count > 0 means this is the first stored element. The null-conditional reads
                // below still give nulls if that element itself is null.
                var bankAccount = bankAccounts.FirstOrDefault();
                HasBankAccount = true;
                BankIcon = bankAccount?.Icon();
                BankAccountName = bankAccount?.BankAccountName;
                BankAccountNumber = bankAccount?.BankAccountNumber;
                BSB = bankAccount?.BSB;
                BankToken = bankAccount?.Token;
            }
            
            //Card
            var cards = StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).ToList();

            //First card
            if(cards.Count > 0)
            {
                var card = cards.FirstOrDefault();
                HasCreditCard = true;
                // Only the first card is shown, even when several are stored.
                CardIcon = card?.Icon();
                NameOnCard = card?.NameOnCard;
                LastDigits = card?.ScrambledCardNumber;
                // The null-conditional covers the whole chain, so a null card gives a null
                // ExpirationDate instead of throwing.
                ExpirationDate = card?.ExpiryDate.ToString("MM/yy");
                CardToken = card?.Token;
            }
            
            //Set display order
            if (HasBankAccount && !HasCreditCard)
            {
                //Bank account preferred
                OptionCardDisplayOrder = 1;
                OptionBankDisplayOrder = 0;
            }
            else
            {
                //Card preferred
                OptionCardDisplayOrder = 0;
                OptionBankDisplayOrder = 1;
            }
        }

        /// <summary>
        /// Add Credit Card
        /// </summary>
        private async Task AddCreditCard()
        {
            // Pushes the page for adding a stored card. Nothing here reloads the card properties
            // afterwards.
            await NavigationService.PushAsync<FinancesAddStoredCardPage>();
        }
        
        /// <summary>
        /// Add Bank Account
        /// </summary>
        private async Task AddBankAccount()
        {
            // Pushes the page for adding a stored bank account in the same way, without refreshing
            // the bank properties here.
            await NavigationService.PushAsync<FinancesAddStoredBankAccountPage>();
        }
        
    }
}
