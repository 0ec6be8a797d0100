/*
 * Handles the amount step of the postpaid payment flow. The constructor resets the shared
 * BuyPowerModel and sets the allowed range from configuration and the primary account. It then
 * pre-fills the amount from a scheduled payment or the overdue balance. Init sets the account
 * number and clears that pre-fill when the account is not the primary one. NextPageCommand pushes
 * the card page only after the amount passes validation; the card page's model reads the same
 * BuyPowerModel instance.
 */
namespace BralaVik.PageModels
{
    using Data.Models;
    using Helpers;
    using Models;
    using RestClient.HostApiData;
    using Services;
    using Syncfusion.XForms.ProgressBar;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class PayPowerPageModel : BasePageModel
    {
        /// <summary>
        /// Upper limit used by Validate. UpdatePaymentConfigData sets it to the larger of the
        /// configured maximum and the overdue amount.
        /// </summary>
        private double MaxBuyPowerValuePostPaid;

        public double MinPaymentAmount
        {
            get => _minPaymentAmount;
            set
            {
                if (_minPaymentAmount == value)
                {
                    return;
                }
                _minPaymentAmount = value;
                OnPropertyChanged(nameof(MinPaymentAmount));
            }
        }

        /// <summary>
        /// Starts at 10 and is replaced by the configured minimum in the constructor. Validate
        /// checks against the configured minimum directly, not against this property.
        /// </summary>
        private double _minPaymentAmount = 10;
        private string _amountError;

        /// <summary>
        /// Amount is the current step, and the card step has not started yet.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>()
        {
                new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Account"},
                new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Amount"},
                new ProgressBarStep() { Status = StepStatus.NotStarted, PrimaryText = "Card" }
        };

        private BuyPowerModel _buyPowerModel;
        private string _appliedCreditTimeMessage;
        private ICommand _showInfoCommand;

        #region properties

        public string AmountError
        {
            get => _amountError;
            set
            {
                if (string.Equals(_amountError, value, StringComparison.Ordinal))
                {
                    return;
                }
                _amountError = value;
                OnPropertyChanged(nameof(AmountError));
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

        public string AppliedCreditTimeMessage
        {
            get => _appliedCreditTimeMessage;
            set
            {
                if (string.Equals(_appliedCreditTimeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _appliedCreditTimeMessage = value;
                OnPropertyChanged(nameof(AppliedCreditTimeMessage));
            }
        }

        public ICommand ShowInfoCommand
        {
            get => _showInfoCommand;
            set
            {
                if (Equals(_showInfoCommand, value))
                {
                    return;
                }
                _showInfoCommand = value;
                OnPropertyChanged(nameof(ShowInfoCommand));
            }
        }

        #endregion

        public PayPowerPageModel() : base(NavPageNames.PayPower)
        {
            Title = "Pay now";

            // The shared model is cleared and re-read before UpdatePaymentConfigData writes the
            // pre-filled amount to it.
            BuyPowerModel.Clear();
            BuyPowerModel = BuyPowerModel.Instance;

            AppliedCreditTimeMessage = ConfigInfo.LookupHelpMessage("PostPaid_ApplyCredit_Time") ?? "Payments can take up to 2 hours to appear on your account";

            UpdatePaymentConfigData();

            ShowInfoCommand = new Command(async () =>
                            {
                                await PopUpService.Alert(DisplayTextLibrary.GetToolTip(DisplayTextLibrary.ToolTip.Disconnected), "Ok");
                            });
        }

        /// <summary>
        /// Runs after the constructor, so it can undo the constructor's pre-fill. A null or
        /// non-string parameter gives a null account number, which differs from any set primary
        /// account number and so clears the amount.
        /// </summary>
        public override void Init(object parameter)
        {
            BuyPowerModel.AccountNumber = parameter as string;

            // when changing account we want to clear the display amount and repopulate it, otherwise retain if the same account
            if (BuyPowerModel.AccountNumber != SessionInfo.PrimaryAccountNumber)
            {
                BuyPowerModel.DisplayAmount = string.Empty;
            }
        }

        /// <summary>
        /// Example: an overdue amount of 520.00 with a configured maximum of 500.00 sets the limit
        /// to 520.00, while an overdue amount of 120.00 keeps 500.00.
        /// </summary>
        private void UpdatePaymentConfigData()
        {
            // update the max amount if the overdue amount is bigger. strictly this should never happen but this is a protection against someone putting in a lower value in the config inadvertedly in the future
            if (SessionInfo.PrimaryAccount.Overdue > ConfigInfo.PaymentConfig.MaxBuyPowerValuePostPaid)
            {
                MaxBuyPowerValuePostPaid = SessionInfo.PrimaryAccount.Overdue;
            }
            else
            {
                MaxBuyPowerValuePostPaid = ConfigInfo.PaymentConfig.MaxBuyPowerValuePostPaid;
            }
            MinPaymentAmount = ConfigInfo.PaymentConfig.MinBuyPowerValuePostPaid;

            // Pre-fill order: the first future payment arrangement, else the first direct debit
            // for the primary account, else the overdue amount. A null or empty list falls through
            // to the next source. Example: with no arrangements and a direct debit of 85.5, the
            // display shows "85.50". A zero or negative result leaves the field empty.
            double amount = SessionInfo.PrimaryAccount.FuturePaymentArrangements?.FirstOrDefault()?.Amount
                ?? DataRepositoryService.PaymentArrangementRepository.GetDirectDebitPayments(SessionInfo.PrimaryAccountNumber)
                ?.FirstOrDefault()?.Amount
                ?? SessionInfo.PrimaryAccount.Overdue;
            BuyPowerModel.DisplayAmount = amount > 0 ? amount.ToString("0.00") : string.Empty;
        }


        /// <summary>
        /// A new Command is created on every read of the property.
        /// </summary>
        public ICommand NextPageCommand => new Command(async () =>
        {
            await NextPage();
        });

        public ICommand CancelCommand => new Command(async () =>
        {
            await NavigationService.GoToAsync(NavPageNames.Home);
        });

        private async Task NextPage()
        {
            if (!Validate())
            {
                return;
            }

            await NavigationService.PushAsync<Pages.PayPowerCardPage>();
        }

        /// <summary>
        /// Both limits are inclusive: an amount equal to the minimum or to MaxBuyPowerValuePostPaid
        /// passes. Example: with a minimum of 10, an amount of 5 sets "Minimum amount is $10.00"
        /// and blocks navigation. A passing check leaves AmountError as it is.
        /// </summary>
        private bool Validate()
        {
            double amount = BuyPowerModel.Amount;

            if (amount < ConfigInfo.PaymentConfig.MinBuyPowerValuePostPaid)
            {
                AmountError = string.Format("Minimum amount is ${0:0.00}", ConfigInfo.PaymentConfig.MinBuyPowerValuePostPaid);
                return false;
            }

            if (amount > MaxBuyPowerValuePostPaid)
            {
                AmountError = string.Format("Maximum amount is ${0:0.00}", MaxBuyPowerValuePostPaid);
                return false;
            }

            return true;
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Clears the validation message so it is not shown when the user returns to this page.
            AmountError = string.Empty;
            base.ViewIsDisappearing(sender, e);
        }
    }
}
