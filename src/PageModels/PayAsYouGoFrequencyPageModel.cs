/*
 * Collects the amount, frequency and date range for a recurring pay-as-you-go payment, and hands
 * them on as a DirectDebitOption when pushing the card page, but only once the amount passes
 * validation. The constructor builds both commands first, because the SelectedFrequency setter
 * casts NextPageCommand to Command to refresh it. MinEndDate and MaxEndDate are computed on each
 * read, so changes to StartDate or SelectedFrequency raise notifications for them and bound date
 * limits follow. NextPage runs Validate, which writes the error text; a failing amount only turns
 * on PaymentAmountError and the user stays on this page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.RestClient;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using BralaVik.Pages;
using BralaVik.Helpers;
using static BralaVik.Services.DataRepositoryService;

namespace BralaVik.PageModels
{
    public class PayAsYouGoFrequencyPageModel:BasePageModel
    {
        public PayAsYouGoFrequencyPageModel() : base(RestClient.HostApiData.NavPageNames.PayAsYouGoFrequency)
        {
            Title = "Pay As You Go frequency";
            // Must run in the constructor: the SelectedFrequency setter casts NextPageCommand to
            // Command and calls ChangeCanExecute, which would throw on a null command.
            InitialiseCommands();
        }
        
        public override void Init(object parameter)
        {
            base.Init(parameter);
        }

        private void InitialiseCommands()
        {
            // Cancel leaves the whole flow by routing to the home page, not by popping back one
            // page.
            CancelCommand = new Command(async () => await NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.Home));
            NextPageCommand = new Command(async () => await NextPage());
        }

        private async Task NextPage()
        {
            // Validate has already set PaymentAmountErrorText when it returns false, so the else
            // branch only needs to raise the flag.
            if (Validate())
            {
                // The amount is parsed again from the formatted DisplayAmount text, so the value
                // passed on is the same number Validate just checked.
                var paymentOption = new DirectDebitOption()
                {
                    Amount = InputFormatting.StripStringToDouble(DisplayAmount),
                    Frequency = SelectedFrequency,
                    StartDate = StartDate,
                    EndDate = EndDate
                };
                // The option object is the navigation parameter for the card page; the summary
                // page's Init expects this same DirectDebitOption type.
                await NavigationService.PushAsync<PayAsYouGoCardPage>(paymentOption);
            }
            else
            {
                PaymentAmountError = true;
            }
        }
        
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                    return;

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }
        
        public ICommand NextPageCommand
        {
            get => _nextpageCommand;
            set
            {
                if (Equals(_nextpageCommand, value))
                    return;

                _nextpageCommand = value;
                OnPropertyChanged(nameof(NextPageCommand));
            }
        }
        
        public List<string> FrequencyPicker
        {
            get => _frequencyPickerList;
            set
            {
                if (Equals(FrequencyPicker, value))
                    return;

                _frequencyPickerList = value;
                OnPropertyChanged(nameof(FrequencyPicker));
            }
        }
        
        public string SelectedFrequency
        {
            get => _selectedFrequency;
            set
            {
                // Ordinal comparison means a change only in letter case still counts as a new
                // value and re-raises the notifications.
                if (string.Equals(_selectedFrequency, value, StringComparison.Ordinal))
                    return;

                // MinEndDate uses the frequency's day count, and MaxEndDate builds on MinEndDate,
                // so both are re-announced with the frequency; ChangeCanExecute asks bound
                // controls to re-query NextPageCommand.
                _selectedFrequency = value;
                OnPropertyChanged(nameof(MinEndDate));
                OnPropertyChanged(nameof(MaxEndDate));
                OnPropertyChanged(nameof(SelectedFrequency));
                ((Command)NextPageCommand).ChangeCanExecute();
            }
        }
        
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (DateTime.Equals(_startDate, value))
                    return;

                // StartDate moves both end-date limits, so they are re-announced along with it;
                // EndDate itself is left unchanged here.
                _startDate = value;
                OnPropertyChanged(nameof(MinEndDate));
                OnPropertyChanged(nameof(MaxEndDate));
                OnPropertyChanged(nameof(StartDate));
            }
        }
        
        public DateTime MinStartDate
        {
            get => _minStartDate;
            set
            {
                if (DateTime.Equals(_minStartDate, value))
                    return;

                _minStartDate = value;
                OnPropertyChanged(nameof(MinStartDate));
            }
        }

        public DateTime MaxStartDate
        {
            get => _maxStartDate;
            set
            {
                if (DateTime.Equals(_maxStartDate, value))
                    return;

                _maxStartDate = value;
                OnPropertyChanged(nameof(MaxStartDate));
            }
        }
        
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (DateTime.Equals(_endDate, value))
                    return;

                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        /// <summary>
        /// The earliest end date is one whole period plus a day after the start. For a Weekly plan
        /// starting on day D it is D + 7 + 1 = D + 8, and Monthly gives D + 32. An unknown or null
        /// frequency counts as 0 days, giving D + 1. MaxEndDate adds exactly 365 more days, so a
        /// Weekly range runs from D + 8 to D + 373.
        /// </summary>
        public DateTime MinEndDate => StartDate.AddDays(PayFrequency.DaysInFrequency(SelectedFrequency)+1);
        public DateTime MaxEndDate => MinEndDate.AddDays(365);
        
        
        
        
        /// <summary>
        /// Maps the picker's frequency strings to a period length in days; the constants match the
        /// entries in _frequencyPickerList, so each picker choice gets a non-zero length.
        /// </summary>
        public class PayFrequency
        {
            public const string Weekly = "Weekly";
            public const string Fortnightly = "Fortnightly";
            public const string Monthly = "Monthly";

            public static int DaysInFrequency(string frequencyString)
            {
                // A string switch compares exactly, including case, so "weekly" and null both fall
                // to the default of 0.
                switch (frequencyString)
                {
                    case Weekly:
                        return 7;
                    case Fortnightly:
                        return 14;
                    case Monthly:
                        // A month is counted as a fixed 31 days rather than a calendar month, so a
                        // Monthly MinEndDate is always 32 days after the start.
                        return 31;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Picker entries must be spelled exactly like the PayFrequency constants, or
        /// DaysInFrequency returns 0 for them.
        /// </summary>
        private List<string> _frequencyPickerList = new List<string>() { "Weekly", "Fortnightly", "Monthly" };
        private string _selectedFrequency = "Weekly";
        /// <summary>
        /// These defaults come from DateTime.Now, including its time of day, when each page model
        /// is created: the start is tomorrow, the start may fall from tomorrow up to 29 days ahead,
        /// and the end is a year out.
        /// </summary>
        private DateTime _startDate = DateTime.Now.AddDays(1);
        private DateTime _minStartDate = DateTime.Now.AddDays(1);
        private DateTime _maxStartDate = DateTime.Now.AddDays(29);
        private DateTime _endDate = DateTime.Now.AddDays(365);

        public bool PaymentAmountError
        {
            get => _paymentAmountError;
            set
            {
                if (_paymentAmountError == value)
                    return;
                _paymentAmountError = value;
                OnPropertyChanged(nameof(PaymentAmountError));
            }
        }
        
        public string PaymentAmountErrorText
        {
            get => _paymentAmountErrorText;
            set
            {
                if (string.Equals(_paymentAmountErrorText, value, StringComparison.Ordinal))
                    return;

                _paymentAmountErrorText = value;
                OnPropertyChanged(nameof(PaymentAmountErrorText));
            }
        }
        
        /// <summary>
        /// Integer limits for Validate; both ends are inclusive, since only amounts strictly above
        /// 5000 or strictly below 10 are rejected.
        /// </summary>
        private const int MaxPaymentAmount = 5000;
        private const int MinPaymentAmount = 10;

        public bool FieldsAreValid
        {
            get => _fieldsAreValid;
            set
            {
                if (_fieldsAreValid == value)
                    return;
                _fieldsAreValid = value;
                OnPropertyChanged(nameof(FieldsAreValid));
            }
        }
        
        public string DisplayAmount
        {
            get => _displayAmount;
            set
            {
                if (string.Equals(_displayAmount, value, StringComparison.Ordinal))
                    return;
                // The early return compares the raw input with the stored text, but what is stored
                // is the dollar-formatted form, which is the value binding then reads back.
                _displayAmount = InputFormatting.FormatToDollar(value);
                OnPropertyChanged(nameof(DisplayAmount));
            }
        }

        private ICommand _cancelCommand;
        private ICommand _nextpageCommand;
        private bool _paymentAmountError;
        private string _paymentAmountErrorText;
        private bool _fieldsAreValid = false;
        private string _displayAmount;

        private bool Validate()
        {
            bool valid = true;
            // For example, an amount parsed as 4.5 fails with the $10.00 message, 5000 passes both
            // checks, and 5000.01 fails the maximum; the maximum is checked first, so each call
            // sets at most one message.
            var enteredAmount = InputFormatting.StripStringToDouble(DisplayAmount);
            if (enteredAmount > MaxPaymentAmount)
            {
                PaymentAmountErrorText = "Maximum amount is $5000.00";
                return false;
            }

            if (enteredAmount < MinPaymentAmount)
            {
                PaymentAmountErrorText = "Minimum amount is $10.00";
                return false;
            }

            return valid;
        }

        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => _progressSteps;
            set
            {
                if (Equals(ProgressSteps, value))
                    return;

                _progressSteps = value;
                OnPropertyChanged(nameof(ProgressSteps));
            }
        }
        
        /// <summary>
        /// The Frequency, Card, Declaration, Summary flow, with this page's Frequency step in
        /// progress and the rest not started.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>()
        {
            new ProgressBarStep(){Status = StepStatus.InProgress, PrimaryText = "Frequency"},
            new ProgressBarStep(){Status = StepStatus.NotStarted, PrimaryText = "Card"},
            new ProgressBarStep(){Status = StepStatus.NotStarted, PrimaryText = "Declaration"},
            new ProgressBarStep(){Status = StepStatus.NotStarted, PrimaryText = "Summary"}
        };

        public override async Task LoadData()
        {
        }
    }
}
