/*
 * View model for the pay screen shown to a signed-in user. The constructor sets the title and
 * creates both commands. ActionCommand pushes PayPowerPage with the primary account number as its
 * parameter. PayAsGuestCommand pushes AccountVerifyPage with no parameter. Each property setter
 * raises change notification only when the new value differs from the stored one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;


namespace BralaVik.PageModels
{
    public class PayLoggedInPageModel : BasePageModel
    {
        /// <summary>
        /// The surcharge is read from the post-paid merchant fee in ConfigInfo once, when the
        /// instance is created, so later config changes reach the view only through the setter.
        /// </summary>
        double surcharge = ConfigInfo.PaymentConfig.MerchantFeePostPaid;

        public double Surcharge
        {
            get => surcharge;
            set
            {
                if (surcharge == value)
                    return;
                surcharge = value;
                OnPropertyChanged(nameof(Surcharge));
            }
        }

        /// <summary>
        /// Computed on each read and never announced through OnPropertyChanged, so a binding keeps
        /// its first value if the session's primary account changes while the page is open.
        /// </summary>
        public string AccountNumber => SessionInfo.PrimaryAccountNumber;

        ICommand actionCommand;

        public ICommand ActionCommand
        {
            get => actionCommand;
            set
            {
                if (Equals(actionCommand, value))
                    return;
                actionCommand = value;
                OnPropertyChanged(nameof(ActionCommand));
            }
        }

        ICommand payAsGuestCommand;

        public ICommand PayAsGuestCommand
        {
            get => payAsGuestCommand;
            set
            {
                if (Equals(payAsGuestCommand, value))
                    return;
                payAsGuestCommand = value;
                OnPropertyChanged(nameof(PayAsGuestCommand));
            }
        }

        public PayLoggedInPageModel() : base(NavPageNames.PayLoggedIn)
        {
            Title = "Pay";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            ActionCommand = new Command(async () => await Next());

            PayAsGuestCommand = new Command(async () => await NavigationService.PushAsync<AccountVerifyPage>(null));
        }

        private async Task Next()
        {
            // The account number is read from SessionInfo when the command runs, not when it was
            // created.
            await NavigationService.PushAsync<PayPowerPage>(SessionInfo.PrimaryAccountNumber);
        }
    }

}
