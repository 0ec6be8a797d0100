/*
 * Backs the declaration step of the Pay As You Go flow. It keeps the DirectDebitOption passed in
 * through Init and forwards that same object to the summary page when Next runs. Next is enabled
 * only while HasAccepted is true. The progress bar shows Frequency and Card completed and
 * Declaration in progress.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.Models;

namespace BralaVik.PageModels
{
    public class PayAsYouGoDeclarationPageModel : BasePageModel
    {
        #region Public properties

        ObservableCollection<ProgressBarStep> progressSteps = new ObservableCollection<ProgressBarStep>
        {
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed, PrimaryText = "Frequency" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed, PrimaryText = "Card" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress, PrimaryText = "Declaration" },
            new ProgressBarStep { Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted, PrimaryText = "Summary" }
        };
        
        public ObservableCollection<ProgressBarStep> ProgressSteps
        {
            get => progressSteps;
            set
            {
                if (Equals(ProgressSteps, value))
                    return;
                progressSteps = value;
                OnPropertyChanged();
            }
        }
        
        bool hasAccepted;
        public bool HasAccepted
        {
            get => hasAccepted;
            set
            {
                if (hasAccepted == value)
                    return;
                hasAccepted = value;
                // NextCommand builds a new Command on every read, so announcing its name makes the
                // binding fetch a fresh command whose CanExecute checks the current HasAccepted.
                OnPropertyChanged(nameof(NextCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each get returns a new Command tied to Next and CanExecute.
        /// </summary>
        public ICommand NextCommand => new Command(Next, CanExecute);

        public ICommand CancelCommand => new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));
        
        #endregion

        private Data.Models.DirectDebitOption _payAsYouGo;
        
        public PayAsYouGoDeclarationPageModel() : base(NavPageNames.PayAsYouGoDeclaration)
        {
            Title = "Pay As You Go declaration";
        }
        
        public override void Init(object parameter)
        {
            base.Init(parameter);
            // The as cast yields null for any other parameter type, and that value is forwarded
            // unchanged by Next.
            _payAsYouGo = parameter as Data.Models.DirectDebitOption;
        }

        /// <summary>
        /// async void fits Command's Action parameter; the push completes after Next returns.
        /// </summary>
        async void Next()
        {
            await NavigationService.PushAsync<PayAsYouGoSummaryPage>(_payAsYouGo);
        }

        bool CanExecute()
        {
            return HasAccepted;
        }
    }
}
