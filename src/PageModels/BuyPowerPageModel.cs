/*
 * Drives the amount step of a three-step buy-power flow (account, amount, card). It keeps the
 * entered values in the shared BuyPowerModel.Instance, so later pages read the same object. The
 * constructor resets that model and loads a help message and the configured minimum; Init then
 * takes the account number passed on navigation. NextPageCommand checks the amount against the
 * configured bounds and only then pushes the card page. The error strings drive both the message
 * text and the border colours, and they are cleared when the view disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class BuyPowerPageModel : BasePageModel
    {
        /// <summary>
        /// Null means no error; any non-null value, even an empty string, switches the border to
        /// the error colour. The setter also raises AccountNumberBorderColor because that property
        /// is computed from this one and has no setter of its own.
        /// </summary>
        private string _accountNumberError;
        public string AccountNumberError
        {
            get { return _accountNumberError; }
            set
            {
                if (string.Equals(_accountNumberError, value, StringComparison.Ordinal)) { return; }
                _accountNumberError = value;
                OnPropertyChanged(nameof(AccountNumberBorderColor));
                OnPropertyChanged(nameof(AccountNumberError));
            }
        }

        /// <summary>
        /// Default kept when the configured minimum is zero or below; see UpdatePaymentConfigData.
        /// </summary>
        private double minPaymentAmount = 10;

        public double MinPaymentAmount
        {
            get { return minPaymentAmount; }
            set
            {
                if (minPaymentAmount == value) { return; }
                minPaymentAmount = value;
                OnPropertyChanged(nameof(MinPaymentAmount));
            }
        }

        /// <summary>
        /// Fixed step indicator for this page: account done, amount in progress, card not started.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>() {
            new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Account" },
            new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Amount" },
            new ProgressBarStep() { Status = StepStatus.NotStarted, PrimaryText = "Card" }
        };

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (Equals(ProgressSteps, value)) { return; }
                _progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }

        public Color AccountNumberBorderColor
        {
            get
            {
                if (AccountNumberError != null)
                {
                    return StyleSheetValues.FunctionColors.Error;
                }
                return StyleSheetValues.BaseColors.BrandColorGrey100;
            }
        }

        /// <summary>
        /// Follows the same null-means-valid rule as AccountNumberError; Validate sets it and
        /// ViewIsDisappearing clears it.
        /// </summary>
        private string _amountError;
        public string AmountError
        {
            get { return _amountError; }
            set
            {
                if (string.Equals(_amountError, value, StringComparison.Ordinal)) { return; }
                _amountError = value;
                OnPropertyChanged(nameof(AmountBorderColor));
                OnPropertyChanged(nameof(AmountError));
            }
        }

        public Color AmountBorderColor
        {
            get
            {
                if (AmountError != null)
                {
                    return StyleSheetValues.FunctionColors.Error;
                }
                return StyleSheetValues.BaseColors.BrandColorGrey100;
            }
        }

        private BuyPowerModel _buyPowerModel;
        public BuyPowerModel BuyPowerModel
        {
            get => _buyPowerModel;
            set
            {
                if (Equals(_buyPowerModel, value)) { return; }
                _buyPowerModel = value;
                OnPropertyChanged(nameof(BuyPowerModel));
            }
        }

        private string _appliedCreditTimeMessage;
        public string AppliedCreditTimeMessage
        {
            get { return _appliedCreditTimeMessage; }
            set
            {
                if (string.Equals(_appliedCreditTimeMessage, value, StringComparison.Ordinal)) { return; }
                _appliedCreditTimeMessage = value;
                OnPropertyChanged(nameof(AppliedCreditTimeMessage));
            }
        }
        
        /// <summary>
        /// Clear runs before Instance is read, so the page starts from the state Clear leaves
        /// rather than from an earlier purchase. The help message falls back to a built-in sentence
        /// when the lookup returns null.
        /// </summary>
        public BuyPowerPageModel() : base(NavPageNames.BuyPower)
        {
            Title = "Buy power";
            BuyPowerModel.Clear();
            BuyPowerModel = BuyPowerModel.Instance;
            AppliedCreditTimeMessage = ConfigInfo.LookupHelpMessage("PrePaid_ApplyCredit_Time") ?? "Payments can take up to a few minutes to appear on the meter";
            UpdatePaymentConfigData();
            
        }

        public override void Init(object parameter)
        {
            // A non-string parameter yields null here. When the account differs from the session's
            // primary account, the display amount is blanked so a value entered for another
            // account is not carried over.
            BuyPowerModel.AccountNumber = parameter as string;
            if (BuyPowerModel.AccountNumber != SessionInfo.PrimaryAccountNumber)
            {
                BuyPowerModel.DisplayAmount = string.Empty;
            }
        }

        private void UpdatePaymentConfigData()
        {
            // Only a positive configured value replaces the current minimum. For example, a
            // configured 0 keeps the default 10, while a configured 25 sets 25.
            MinPaymentAmount = ConfigInfo.PaymentConfig.MinBuyPowerValuePrePaid > 0 ? ConfigInfo.PaymentConfig.MinBuyPowerValuePrePaid : MinPaymentAmount;
        }

        public ICommand NextPageCommand
        {
            get
            {
                // Each read of this property builds a new Command. It has no CanExecute, so the
                // button stays enabled and Validate does the gating.
                return new Command(async () => await NextPage());
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));
            }
        }

        private bool Validate()
        {

            // The checks run in order (minimum, maximum, busy), and the first failure returns
            // false. The bounds come straight from ConfigInfo, not from MinPaymentAmount. Example:
            // with a minimum of 5 and an amount of 4.5, AmountError becomes "Minimum amount is
            // $5.00", where the dollar sign is literal text before the 0.00-formatted value.
            var amount = BuyPowerModel.Amount;
            if (amount < ConfigInfo.PaymentConfig.MinBuyPowerValuePrePaid)
            {
                AmountError = $"Minimum amount is ${ConfigInfo.PaymentConfig.MinBuyPowerValuePrePaid:0.00}";
                return false;
            }
            if (amount > ConfigInfo.PaymentConfig.MaxBuyPowerValuePrePaid)
            {
                AmountError = $"Maximum amount is ${ConfigInfo.PaymentConfig.MaxBuyPowerValuePrePaid:0.00}";
                return false;
            }
            // The busy check comes after the bounds, so an out-of-range amount still sets its
            // message while a request is running.
            if (IsBusy)
            {
                return false;
            }
            return true;
        }

        private async Task NextPage()
        {
            if (!Validate())
            {
                return;
            }
            await NavigationService.PushAsync<Pages.BuyPowerCardPage>();           
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Clearing both errors also resets both borders to grey for the next visit.
            base.ViewIsDisappearing(sender, e);
            AccountNumberError = null;
            AmountError = null;
        }
    }
}
