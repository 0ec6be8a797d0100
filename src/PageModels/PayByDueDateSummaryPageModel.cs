/*
 * Page model for the summary step of a pay-by-due-date direct debit setup. Init takes the
 * DirectDebitOption handed over by navigation. LoadData then fills the bindable properties from
 * the session's primary account, the payment config and the first stored bank account or card,
 * chosen by the option's PaymentMethod. Submit stamps the option with a type and account number,
 * saves it through the repository, shows a confirmation and returns home. Init must run before
 * LoadData or Submit, because both dereference the stored option. Every setter raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using static BralaVik.Services.DataRepositoryService;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class PayByDueDateSummaryPageModel : BasePageModel
    {
        /// <summary>
        /// Set to true only when LoadData takes the card branch and finds at least one stored card.
        /// </summary>
        private bool _hasCreditCard;
        public bool HasCreditCard
        {
            get => _hasCreditCard;
            set
            {
                if (_hasCreditCard == value)
                {
                    return;
                }

                _hasCreditCard = value;
                OnPropertyChanged(nameof(HasCreditCard));
            }
        }
        private string _nameOnCard;
        public string NameOnCard
        {
            get => _nameOnCard;
            set
            {
                // Ordinal comparison is an exact, case-sensitive character match, and two nulls
                // count as equal, so assigning null again raises no notification.
                if (string.Equals(_nameOnCard, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_lastDigits, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastDigits = value;
                OnPropertyChanged(nameof(LastDigits));
            }
        }
        private string _expirationDate;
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
        private string _creditCardSurchargeText;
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
        private string _bankAccountName;
        public string BankAccountName
        {
            get => _bankAccountName;
            set
            {
                if (string.Equals(_bankAccountName, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_bankAccountNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_bsb, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bsb = value;
                OnPropertyChanged(nameof(BSB));
            }
        }

        /// <summary>
        /// Three fixed steps: the first two are marked Completed and Summary is InProgress, which
        /// places this page last in the flow.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
            {
                new ProgressBarStep
                {
                    Status =  StepStatus.Completed,
                    PrimaryText = "Card"
                },
                new ProgressBarStep
                {
                    Status = StepStatus.Completed,
                    PrimaryText = "Declaration"
                },
                new ProgressBarStep
                {
                    Status = StepStatus.InProgress,
                    PrimaryText = "Summary"
                }
            };
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: a
                // new collection holding the same steps still raises a notification.
                if (Equals(ProgressSteps, value))
                {
                    return;
                }

                _progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }

        private ImageSource _paymentOptionIcon;
        public ImageSource PaymentOptionIcon
        {
            get => _paymentOptionIcon;
            set
            {
                if (Equals(_paymentOptionIcon, value))
                {
                    return;
                }

                _paymentOptionIcon = value;
                OnPropertyChanged(nameof(PaymentOptionIcon));
            }
        }
        private string _paymentOptionsTitle;
        public string PaymentOptionsTitle
        {
            get => _paymentOptionsTitle;
            set
            {
                if (string.Equals(_paymentOptionsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _paymentOptionsTitle = value;
                OnPropertyChanged(nameof(PaymentOptionsTitle));
            }
        }

        private bool _hasOutstandingBalance;
        public bool HasOutstandingBalance
        {
            get => _hasOutstandingBalance;
            set
            {
                if (_hasOutstandingBalance == value)
                {
                    return;
                }

                _hasOutstandingBalance = value;
                OnPropertyChanged(nameof(HasOutstandingBalance));
            }
        }
        private double _overdueAmount;
        public double OverdueAmount
        {
            get => _overdueAmount;
            set
            {
                // Exact double comparison, so any difference in the overdue figure, however small,
                // triggers a notification.
                if (_overdueAmount == value)
                {
                    return;
                }

                _overdueAmount = value;
                OnPropertyChanged(nameof(OverdueAmount));
            }
        }
        /// <summary>
        /// Starts as true, so bindings read true until something assigns it.
        /// </summary>
        private bool _scheduleOverdue = true;

        public bool ScheduleOverdue
        {
            get => _scheduleOverdue;
            set
            {
                if (_scheduleOverdue == value)
                {
                    return;
                }

                _scheduleOverdue = value;
                OnPropertyChanged(nameof(ScheduleOverdue));
            }
        }

        /// <summary>
        /// The expression body builds a new Command on every read of the property.
        /// </summary>
        public ICommand SubmitCommand => new Command(Submit);
        /// <summary>
        /// Navigates home without saving anything or changing the payment option.
        /// </summary>
        public ICommand CancelCommand => new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));

        public PayByDueDateSummaryPageModel() : base(NavPageNames.PayByDueDateSummary) => Title = "Pay By The Due Date summary";

        private DirectDebitOption _paymentOption;
        public override void Init(object parameter)
        {
            base.Init(parameter);
            // The as cast yields null rather than throwing when the parameter is not a
            // DirectDebitOption, and LoadData and Submit would then fail on their first use of the
            // option.
            _paymentOption = parameter as DirectDebitOption;
        }
        
        public override async Task LoadData()
        {
            // The flag and the amount both come from the same Overdue value on the session's
            // primary account.
            HasOutstandingBalance = SessionInfo.PrimaryAccount.Overdue.IsPositive();
            OverdueAmount = SessionInfo.PrimaryAccount.Overdue;

            // For Prepaid contracts the text appears only when the prepaid fee is above zero and
            // says the fee is subtracted from the payment. The % sits outside the braces, so a fee
            // of 1.5 renders as "1.50%" and is not scaled by 100.
            if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
            {
                if (ConfigInfo.PaymentConfig.MerchantFeePrePaid > 0)
                {
                    CreditCardSurchargeText =
                        $"A surcharge of {ConfigInfo.PaymentConfig.MerchantFeePrePaid:0.00}% will be"
                        + $" subtracted from your payment";
                }
                else
                {
                    CreditCardSurchargeText = string.Empty;
                }
            }
            else
            {
                // Any contract type other than exactly "Prepaid" gets the postpaid wording, even
                // when the fee is zero, which renders as "0.00%".
                CreditCardSurchargeText =
                    $"A surcharge of {ConfigInfo.PaymentConfig.MerchantFeePostPaid:0.00}% will be"
                    + $" added to your next invoice";
            }

            // Reset before the branch so that a reload that finds no card hides details from an
            // earlier load.
            HasCreditCard = false;

            // Exact, case-sensitive match; any other value, including null, falls through to the
            // card branch.
            if (_paymentOption.PaymentMethod == "BankAccount")
            {
                PaymentOptionsTitle = "Stored bank account";
                // Overrides the surcharge text computed above, so bank account payments never show
                // a surcharge.
                CreditCardSurchargeText = string.Empty;
                var accountsList = StoredPaymentOptionsRepository
                    .GetBankAccounts(SessionInfo.PrimaryAccountNumber)
                    .ToList();
                // Only the first stored account is shown. When none exist, the bank properties and
                // icon keep whatever values they already had.
                if (accountsList.Count > 0)
                {
                    var account = accountsList.FirstOrDefault();

                    PaymentOptionIcon = account.Icon();
                    BankAccountName = account.BankAccountName;
                    BankAccountNumber = account.BankAccountNumber;
                    BSB = account.BSB;
                }
            }
            else
            {
                PaymentOptionsTitle = "Stored card";
                var creditCardsList = StoredPaymentOptionsRepository
                    .GetCards(SessionInfo.PrimaryAccountNumber)
                    .ToList();

                // Same rule as the bank branch: the first stored card wins, and an empty list
                // leaves HasCreditCard false and the card fields unchanged.
                if (creditCardsList.Count > 0)
                {
                    var creditCard = creditCardsList.FirstOrDefault();

                    HasCreditCard = true;
                    PaymentOptionIcon = creditCard.Icon();
                    NameOnCard = creditCard.NameOnCard;
                    // Receives the repository's ScrambledCardNumber as stored, without further
                    // formatting.
                    LastDigits = creditCard.ScrambledCardNumber;
                    // Formatted as a two-digit month and a two-digit year separated by a slash.
                    ExpirationDate = creditCard.ExpiryDate.ToString("MM/yy");
                }
            }
        }

        /// <summary>
        /// Declared async void to fit the Command(Action) constructor, so no caller can await it or
        /// see its exceptions; the try block catches them here instead.
        /// </summary>
        private async void Submit()
        {
            IsBusy = true;
            try
            {
                // Mutates the same option instance received in Init, so any other holder of that
                // object sees the new type and account number.
                _paymentOption.OptionType = "PayByTheDueDate";
                _paymentOption.AccountNumber = SessionInfo.PrimaryAccountNumber;
                // The save call is synchronous. If it throws, the alert and the navigation are
                // skipped and the user stays on this page.
                StoredPaymentOptionsRepository.SaveDirectDebitOption(_paymentOption);

                await PopUpService.Alert("Thank you. Your direct debit request has been submitted", "Ok");
                await NavigationService.GoToAsync(NavPageNames.Home);
            }
            catch (Exception ex)
            {
                // Failures are only logged, with message and stack trace at Error level, and no
                // alert is shown to the user.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
            finally
            {
                // Runs on both success and failure, so the busy indicator always clears.
                IsBusy = false;
            }
        }
    }
}
