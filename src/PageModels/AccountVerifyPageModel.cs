/*
 * Drives the first step of a three-step payment flow. The user enters an account number, Verify
 * checks it, and a valid number is passed to PaymentService, which is built from this page model's
 * own navigation and pop-up services. ValidateInput runs first and only sets HasAccountNumberError
 * for the view. The alert path in Verify is reached only after that check has passed.
 * CancelCommand leaves the flow for the home page.
 */
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Action = System.Action;
using Command = Xamarin.Forms.Command;
using ProgressBarStep = BralaVik.Models.ProgressBarStep;

namespace BralaVik.PageModels
{
    public class AccountVerifyPageModel : BasePageModel
    {
        private PaymentService _paymentService;
        private string _accountNumber;
        private bool _hasAccountNumberError;
        /// <summary>
        /// Feeds the progress bar: on this page the first step is in progress and the other two are
        /// waiting.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep
            {
                Status = StepStatus.InProgress,
                PrimaryText = "Account",
            },
            new ProgressBarStep
            {
                Status = StepStatus.NotStarted,
                PrimaryText = "Amount",
            },
            new ProgressBarStep
            {
                Status = StepStatus.NotStarted,
                PrimaryText = "Card",
            }
        };

        public string AccountNumber
        {
            get => _accountNumber;
            set
            {
                // The comparison is ordinal, so a change of letter case alone still counts as a
                // new value and raises the notification.
                if(string.Equals(_accountNumber, value, StringComparison.Ordinal)) return;
                _accountNumber = value;
                OnPropertyChanged(nameof(AccountNumber));
            }
        }
        
        public bool HasAccountNumberError
        {
            get => _hasAccountNumberError;
            set
            {
                if (_hasAccountNumberError == value) return;
                _hasAccountNumberError = value;
                OnPropertyChanged(nameof(HasAccountNumberError));
            }
        }

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (Equals(ProgressSteps, value)) return;
                _progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }
        public AccountVerifyPageModel() : base(NavPageNames.AccountVerify)
        {
            Title = "Pay";
            _paymentService = new PaymentService(NavigationService, PopUpService, this);
        }

        public ICommand VerifyCommand => new Command(Verify);

        public ICommand CancelCommand => new Command(async () =>
        {
            await NavigationService.GoToAsync(NavPageNames.Home);
        });

        private async void Verify()
        {
            if(ValidateInput())
            {
                // A tap while IsBusy is set is dropped without a message, but ValidateInput has
                // already run and refreshed the error flag.
                if (IsBusy)
                {
                    return;
                }
                
                // ValidateInput uses IsNullOrEmpty, so an entry of six spaces passes it with no
                // error flag, then fails this whitespace test and gets the alert instead.
                if (string.IsNullOrWhiteSpace(AccountNumber) || AccountNumber.Length != 6)
                {
                    await InvalidDisplayAlert();
                    return;
                }

                await _paymentService.CheckAndNavigate(AccountNumber);
            }
        }

        private async Task InvalidDisplayAlert()
        {
            await PopUpService.Alert("The account number is not valid.\n\nPlease try again", "Ok");
        }
        /// <summary>
        /// The flag is cleared before the test so that a corrected entry removes an earlier error.
        /// Any length other than exactly six, such as five or seven characters, sets the flag and
        /// returns false.
        /// </summary>
        private bool ValidateInput()
        {
            var result = true;
            HasAccountNumberError = false;
            if (string.IsNullOrEmpty(AccountNumber) || AccountNumber.Length != 6)
            {
                result = false;
                HasAccountNumberError = true;
            }
            return result;
        }
    }
}
