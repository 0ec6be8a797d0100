/*
 * Supports the buy screen for a logged-in user. The surcharge starts from the configured prepaid
 * merchant fee, and the credit-timing message comes from a help-message lookup with a built-in
 * fallback. One command opens the buy page for the primary account, and the other opens account
 * verification to buy for a different account.
 */
using System;
using System.Windows.Input;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class BuyLoggedInPageModel : BasePageModel
    {
        /// <summary>
        /// Read from config once, when the instance is created; later config changes reach the view
        /// only through the setter.
        /// </summary>
        private double surcharge = ConfigInfo.PaymentConfig.MerchantFeePrePaid;
        private string appliedCreditTimeMessage;
        private ICommand _ActionCommand;
        private ICommand _BuyOtherAccountCommand;

        public BuyLoggedInPageModel() : base(NavPageNames.BuyLoggedIn)
        {
            Title = "Buy";

            InitialiseCommands();
            // The fallback text applies only when the lookup returns null, not when it returns an
            // empty string.
            AppliedCreditTimeMessage = ConfigInfo.LookupHelpMessage("PrePaid_ApplyCredit_Time") ?? "Payments can take up to a few minutes to appear on the meter";
        }

        public double Surcharge
        {
            get { return surcharge; }
            set
            {
                if(surcharge == value)
                {
                    return;
                }
                surcharge = value;
                OnPropertyChanged();
            }
        }

        public string AppliedCreditTimeMessage
        {
            get { return appliedCreditTimeMessage; }
            set
            {
                if (appliedCreditTimeMessage == value)
                {
                    return;
                }
                appliedCreditTimeMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the session on each access and raises no change notification, so the view sees a
        /// new account only when it reads again.
        /// </summary>
        public string AccountNumber
        {
            get
            {
                return SessionInfo.PrimaryAccountNumber;
            }
        }

        public ICommand ActionCommand
        {
            get { return _ActionCommand; }
            set
            {
                if (Equals(_ActionCommand, value))
                {
                    return;
                }

                _ActionCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BuyOtherAccountCommand
        {
            get { return _BuyOtherAccountCommand; }
            set
            {
                if (Equals(_BuyOtherAccountCommand, value))
                {
                    return;
                }

                _BuyOtherAccountCommand = value;
                OnPropertyChanged();
            }
        }

        private void InitialiseCommands()
        {
            // The buy page receives the primary account number as its navigation parameter, while
            // the verify page gets null and starts with no account chosen.
            ActionCommand = new Command(async () => await NavigationService.PushAsync< BuyPowerPage >(SessionInfo.PrimaryAccountNumber));
            BuyOtherAccountCommand = new Command(async () => await NavigationService.PushAsync<AccountVerifyPage>(null));        
        }
    }
}
