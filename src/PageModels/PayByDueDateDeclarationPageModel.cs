/*
 * Second step of the flow: it takes the DirectDebitOption passed in by the card page and, once the
 * user has accepted the declaration, passes it unchanged to the summary page. The next command can
 * run only while HasAccepted is true.
 */
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Pages;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.ObjectModel;
using BralaVik.RestClient.HostApiData;
using Syncfusion.XForms.ProgressBar;

namespace BralaVik.PageModels
{
    public class PayByDueDateDeclarationPageModel : BasePageModel
    {
        private bool _hasAccepted;
        private DirectDebitOption _paymentOption;

        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep {Status = StepStatus.Completed, PrimaryText = "Card"},
            new ProgressBarStep {Status = StepStatus.InProgress, PrimaryText = "Declaration"},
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

        #region Properties

        public bool HasAccepted
        {
            get => _hasAccepted;

            set
            {
                if (_hasAccepted == value) return;

                _hasAccepted = value;
                // The NextCommand getter builds a new Command on each read. Raising a change for
                // it makes the binding fetch a fresh command whose CanExecute reads the updated
                // HasAccepted, which enables or disables the button.
                OnPropertyChanged(nameof(NextCommand));
                OnPropertyChanged(nameof(HasAccepted));
            }
        }

        #endregion

        #region Commands
        
        /// <summary>
        /// CanExecute is passed as the predicate, so the command reflects HasAccepted at the moment
        /// it was created.
        /// </summary>
        public ICommand NextCommand => new Command(Next, CanExecute);

        
        public ICommand CancelCommand => new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));

        #endregion

        public PayByDueDateDeclarationPageModel() : base(NavPageNames.PayByDueDateDeclaration)
        {
            Title = "Pay By The Due Date declaration";
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);

            // The as cast yields null for any other parameter type, and Next still forwards that
            // null.
            _paymentOption = parameter as DirectDebitOption;
        }

        #region Methods
        
        /// <summary>
        /// async void lets this method fit the Action that the Command constructor takes.
        /// </summary>
        private async void Next()
        {
            await NavigationService.PushAsync<PayByDueDateSummaryPage>(_paymentOption);
        }

        private bool CanExecute()
        {
            return HasAccepted;
        }

        #endregion
    }
}
