/*
 * View model for the pay screen shown when nobody is signed in, offering login or registration, or
 * paying without an account. The constructor sets the title and creates LoginCommand and
 * PayCommand. LoadData picks the action label from LocalSettings.HasPIN, and Login checks the same
 * flag to choose PinPage or StartPage, so the label and the destination match while HasPIN stays
 * unchanged between load and tap. PayCommand always goes to AccountVerifyPage with no parameter.
 * LoginText and PayWithoutLoginText are only stored and announced here, since nothing in this
 * class assigns them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;


namespace BralaVik.PageModels
{
    public class PayLoggedOutPageModel : BasePageModel
    {
        string loginText;

        public string LoginText
        {
            get => loginText;
            set
            {
                // Ordinal comparison treats a change of case alone as a new value, and two nulls
                // as equal, so no notification is raised in that case.
                if (String.Equals(loginText, value, StringComparison.Ordinal))
                    return;
                loginText = value;
                OnPropertyChanged(nameof(LoginText));
            }
        }

        string payWithoutLoginText;

        public string PayWithoutLoginText
        {
            get => payWithoutLoginText;
            set
            {
                if (String.Equals(payWithoutLoginText, value, StringComparison.Ordinal))
                    return;
                payWithoutLoginText = value;
                OnPropertyChanged(nameof(PayWithoutLoginText));
            }
        }

        string actionText;

        public string ActionText
        {
            get => actionText;
            set
            {
                if (String.Equals(actionText, value, StringComparison.Ordinal))
                    return;
                actionText = value;
                OnPropertyChanged(nameof(ActionText));
            }
        }

        /// <summary>
        /// Starts as the configured post-paid merchant fee, captured at construction and not
        /// refreshed afterwards by this class.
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

        ICommand loginCommand;

        public ICommand LoginCommand
        {
            get => loginCommand;
            set
            {
                if (Equals(loginCommand, value))
                    return;
                loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        ICommand payCommand;

        public ICommand PayCommand
        {
            get => payCommand;
            set
            {
                if (Equals(payCommand, value))
                    return;
                payCommand = value;
                OnPropertyChanged(nameof(PayCommand));
            }
        }

        public PayLoggedOutPageModel() : base(NavPageNames.PayLoggedOut)
        {
            Title = "Pay logged out";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            // Command takes a synchronous action, so the async lambda runs fire-and-forget:
            // Execute returns before navigation completes.
            LoginCommand = new Command(async () => await Login());
            PayCommand = new Command(async () => await Pay());

        }

        /// <summary>
        /// HasPIN is checked at tap time, not when LoadData ran, so the page pushed follows the
        /// current setting.
        /// </summary>
        private async Task Login()
        {
            if (LocalSettings.HasPIN)
            {
                await NavigationService.PushAsync<PinPage>(null);
            }
            else
            {
                await NavigationService.PushAsync<StartPage>(null);
            }
        }

        private async Task Pay()
        {
            await NavigationService.PushAsync<AccountVerifyPage>(null);
        }

        /// <summary>
        /// All work is synchronous, so a completed task is returned instead of marking the method
        /// async.
        /// </summary>
        public override Task LoadData()
        {
            // A device with a stored PIN shows "Log in", and one without shows "Register",
            // matching the two branches in Login.
            ActionText = LocalSettings.HasPIN ? "Log in" : "Register";
            return Task.CompletedTask;
        }
    }

}
