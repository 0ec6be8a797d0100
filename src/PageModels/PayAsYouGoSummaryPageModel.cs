/*
 * Shows the final review of a pay-as-you-go direct debit and saves the debit when the user
 * submits. Init keeps the DirectDebitOption passed as the navigation parameter. LoadData reads it
 * together with SessionInfo and ConfigInfo to fill the surcharge text, the foot note, the overdue
 * values, the first stored bank account or card, and a summary line. Submit stamps the option with
 * its type and account number, then saves it through StoredPaymentOptionsRepository. Init must
 * therefore run before LoadData, and both LoadData and Submit need the parameter to be a
 * DirectDebitOption.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient;
using BralaVik.Services;
using static BralaVik.Services.DataRepositoryService;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

#endregion

namespace BralaVik.PageModels
{
    public class PayAsYouGoSummaryPageModel : BasePageModel
    {
        public PayAsYouGoSummaryPageModel() : base(RestClient.HostApiData.NavPageNames.PayAsYouDoSummary)
        {
            Title = "Pay As You Go summary";
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);
            // The as cast yields null for any other parameter type, and LoadData and Submit read
            // members of _paymentOption directly, so the page must be opened with a
            // DirectDebitOption.
            _paymentOption = parameter as DirectDebitOption;
        }

        public override async Task LoadData()
        {
            // Surcharge wording depends on contract type. For Prepaid the fee comes off each
            // payment, and the line is empty when the fee is 0 or less. For any other type the fee
            // is added to the next invoice and is shown even at 0. The :0.00 format gives two
            // decimals, so a fee of 1.5 reads "1.50%".
            if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
            {
                if (ConfigInfo.PaymentConfig.MerchantFeePrePaid > 0)
                    CreditCardSurchargeText = $"A surcharge of {ConfigInfo.PaymentConfig.MerchantFeePrePaid:0.00}% will be subtracted from each payment";
                else
                    CreditCardSurchargeText = string.Empty;
                FootNote = "Payments appear as credit on your meter.  You can view your meter credit under Balance in the app";
            }
            else
            {
                CreditCardSurchargeText = $"A surcharge of {ConfigInfo.PaymentConfig.MerchantFeePostPaid:0.00}% will be added to your next invoice for each payment";
                FootNote = "Pay as you go allows you to make regular payments towards your bill.  Any amount remaining on your bill will still need to be paid by the due date";
            }

            // OverdueAmount is copied whatever its sign; HasOutstandingBalance records separately
            // whether it is positive.
            HasOutstandingBalance = SessionInfo.PrimaryAccount.Overdue.IsPositive();
            OverdueAmount = SessionInfo.PrimaryAccount.Overdue;
            
            // Reset first, so the flag is true only when the card branch finds a stored card.
            HasCreditCard = false;
            // Any PaymentMethod other than the exact string "BankAccount", including null, takes
            // the card branch.
            if (_paymentOption.PaymentMethod == "BankAccount")
            {
                PaymentOptionsTitle = "Stored bank account";
                // This overrides the surcharge text set above, so bank-account payments show no
                // surcharge whichever contract type applied.
                CreditCardSurchargeText = String.Empty;
                var bankAccounts = StoredPaymentOptionsRepository.GetBankAccounts(SessionInfo.PrimaryAccountNumber).ToList();
                // Only the first stored account is shown; with none, the account fields and icon
                // keep whatever values they already held, and the card branch below behaves the
                // same way.
                if (bankAccounts.Count > 0)
                {
                    var bankAccount = bankAccounts.FirstOrDefault();
                    PaymentOptionIcon = bankAccount.Icon();
                    BankAccountName = bankAccount.BankAccountName;
                    BankAccountNumber = bankAccount.BankAccountNumber;
                    BSB = bankAccount.BSB;
                }
            }
            else
            {
                PaymentOptionsTitle = "Stored card";
                var cards = StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).ToList();
                if (cards.Count > 0)
                {
                    var card = cards.FirstOrDefault();
                    HasCreditCard = true;
                    PaymentOptionIcon = card.Icon();
                    NameOnCard = card.NameOnCard;
                    LastDigits = card.ScrambledCardNumber;
                    // Expiry is shown as a two-digit month and a two-digit year separated by a
                    // slash; LastDigits takes the stored scrambled number as it is.
                    ExpirationDate = card.ExpiryDate.ToString("MM/yy");
                }
            }

            // For example, Amount 25 and Frequency "Weekly" give a first line of "$25.00 weekly",
            // with start and end dates on their own lines. DateUtil.ToString receives "no date
            // selected" as the text for a missing date. ToLower needs Frequency to be non-null.
            SummaryText = $"${_paymentOption.Amount:0.00} {_paymentOption.Frequency.ToLower()}\nStart date {DateUtil.ToString(_paymentOption.StartDate, "no date selected")}\nEnd date {DateUtil.ToString(_paymentOption.EndDate, "no date selected")}";
        }
        
        /// <summary>
        /// Runs as async void through SubmitCommand, so the catch here is the only place its
        /// failures are handled; IsBusy stays true through the save, the alert and navigation, and
        /// finally clears it on success or failure.
        /// </summary>
        private async void Submit()
        {
            IsBusy = true;
            try
            {
                // The type and account number are written onto the same option object received in
                // Init, so that object is changed in place before the repository saves it.
                _paymentOption.OptionType = "PayAsYouGo";
                _paymentOption.AccountNumber = SessionInfo.PrimaryAccountNumber;
                StoredPaymentOptionsRepository.SaveDirectDebitOption(_paymentOption);
                // The thank-you alert is awaited before navigating, so it appears over this page;
                // an exception from saving skips both and goes to the catch.
                await PopUpService.Alert("Thank you. Your direct debit request has been submitted", "Ok");
                
                await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home);
            }
            catch (Exception e)
            {
                // On failure the error is logged and the user is alerted, staying on this page
                // so the request can be tried again.
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                await PopUpService.Alert("Sorry, something went wrong while submitting your direct debit request. Please try again", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }
        

        public bool HasCreditCard
        {
            get => hasCreditCard;
            set
            {
                if (hasCreditCard == value)
                    return;
                hasCreditCard = value;
                OnPropertyChanged(nameof(HasCreditCard));
            }
        }

        public string NameOnCard
        {
            get => _nameOnCard;
            set
            {
                if (string.Equals(_nameOnCard, value, StringComparison.Ordinal))
                    return;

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
                    return;

                _lastDigits = value;
                OnPropertyChanged(nameof(LastDigits));
            }
        }

        public string ExpirationDate
        {
            get => _expirationDate;
            set
            {
                if (string.Equals(_expirationDate, value, StringComparison.Ordinal))
                    return;

                _expirationDate = value;
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public string CreditCardSurchargeText
        {
            get => _creditCardSurchargeText;
            set
            {
                if (string.Equals(_creditCardSurchargeText, value, StringComparison.Ordinal))
                    return;

                _creditCardSurchargeText = value;
                OnPropertyChanged(nameof(CreditCardSurchargeText));
            }
        }
        
        public string BankAccountName
        {
            get => _bankAccountName;
            set
            {
                if (string.Equals(_bankAccountName, value, StringComparison.Ordinal))
                    return;

                _bankAccountName = value;
                OnPropertyChanged(nameof(BankAccountName));
            }
        }
        
        public string BankAccountNumber
        {
            get => _bankAccountNumber;
            set
            {
                if (string.Equals(_bankAccountNumber, value, StringComparison.Ordinal))
                    return;

                _bankAccountNumber = value;
                OnPropertyChanged(nameof(BankAccountNumber));
            }
        }
        
        public string BSB
        {
            get => _bsb;
            set
            {
                if (string.Equals(_bsb, value, StringComparison.Ordinal))
                    return;

                _bsb = value;
                OnPropertyChanged(nameof(BSB));
            }
        }
        
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => progressSteps;
            set
            {
                if (Equals(ProgressSteps, value))
                    return;

                progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }

        public ImageSource PaymentOptionIcon
        {
            get => paymentOptionIcon;
            set
            {
                if (Equals(paymentOptionIcon, value))
                    return;

                paymentOptionIcon = value;
                OnPropertyChanged(nameof(PaymentOptionIcon));
            }
        }

        public string PaymentOptionsTitle
        {
            get => paymentOptionsTitle;
            set
            {
                if (string.Equals(paymentOptionsTitle, value, StringComparison.Ordinal))
                    return;

                paymentOptionsTitle = value;
                OnPropertyChanged(nameof(PaymentOptionsTitle));
            }
        }
        
        public bool HasOutstandingBalance    
        {
            get => _hasOutstandingBalance;
            set
            {
                if (_hasOutstandingBalance == value)
                    return;
                _hasOutstandingBalance = value;
                OnPropertyChanged(nameof(HasOutstandingBalance));
            }
        }
        
        /// <summary>
        /// Compared with == on double, so any change in value, however small, raises a
        /// notification.
        /// </summary>
        public double OverdueAmount      
        {
            get => overdueAmount;
            set
            {
                if (overdueAmount == value)
                    return;
                overdueAmount = value;
                OnPropertyChanged(nameof(OverdueAmount));
            }
        }
        
        public bool ScheduleOverdue 
        {
            get => scheduleOverdue;
            set
            {
                if (scheduleOverdue == value)
                    return;
                scheduleOverdue = value;
                OnPropertyChanged(nameof(ScheduleOverdue));
            }
        }
        
        /// <summary>
        /// The same four-step flow as the frequency page, with Frequency, Card and Declaration
        /// completed and Summary in progress.
        /// </summary>
        private ObservableCollection<ProgressBarStep> progressSteps = new ObservableCollection<ProgressBarStep>()
        {
            new ProgressBarStep(){Status = StepStatus.Completed, PrimaryText = "Frequency"},
            new ProgressBarStep(){Status = StepStatus.Completed, PrimaryText = "Card"},
            new ProgressBarStep(){Status = StepStatus.Completed, PrimaryText = "Declaration"},
            new ProgressBarStep(){Status = StepStatus.InProgress, PrimaryText = "Summary"}
        };

        /// <summary>
        /// Expression-bodied, so each read creates a new Command around Submit; CancelCommand below
        /// does the same.
        /// </summary>
        public ICommand SubmitCommand => new Command(Submit);

        public string SummaryText
        {
            get => _summaryText;
            set
            {
                if (string.Equals(_summaryText, value, StringComparison.Ordinal))
                    return;

                _summaryText = value;
                OnPropertyChanged(nameof(SummaryText));
            }
        }
        

        private bool scheduleOverdue = true;
        private bool hasCreditCard;
        private string _nameOnCard;
        private string _lastDigits;
        private string _expirationDate;
        private string _creditCardSurchargeText;
        private string _bankAccountName;
        private string _bankAccountNumber;
        private string _bsb;
        private ImageSource paymentOptionIcon;
        private string paymentOptionsTitle;
        private bool _hasOutstandingBalance;
        private double overdueAmount;
        private string _summaryText;
        private DirectDebitOption _paymentOption;

        /// <summary>
        /// Cancel returns to the home page by route, the same target Submit navigates to after a
        /// successful save.
        /// </summary>
        public ICommand CancelCommand => new Command(async () => await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home));
        
        /// <summary>
        /// Replaced on every LoadData call by one of two fixed texts, chosen by whether the
        /// contract type is Prepaid.
        /// </summary>
        public string FootNote      
        {
            get => _footNote;
            set
            {
                if (string.Equals(_footNote, value, StringComparison.Ordinal))
                    return;

                _footNote = value;
                OnPropertyChanged(nameof(FootNote));
            }
        }
        
        private string _footNote;
    }
}
