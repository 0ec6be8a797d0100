/*
 * Handles the middle, declaration step of the concession flow. It receives the verified
 * ConcessionCard from the entry page and passes it unchanged to the summary page. Moving on is
 * allowed only while HasAccepted is true.
 */
using System;
using System.Windows.Input;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
namespace BralaVik.PageModels
{
    public class ConcessionDeclarationPageModel : BasePageModel
    {
        bool _hasAccepted;
        private ConcessionCard SelectedConcessionCard;

        /// <summary>
        /// Step indicator: card done, declaration in progress, summary not started.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>() {
            new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Card" },
            new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Declaration" },
            new ProgressBarStep() { Status = StepStatus.NotStarted, PrimaryText = "Summary" }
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

        public bool HasAccepted
        {
            get
            {
                return _hasAccepted;
            }
            set
            {
                // Changing acceptance raises NextCommand, so bindings fetch a new Command whose
                // CanExecute reads the new HasAccepted value.
                if (_hasAccepted == value) { return; }
                _hasAccepted = value;
                OnPropertyChanged(nameof(this.NextCommand));
                OnPropertyChanged(nameof(HasAccepted));
                (NextCommand as Command).ChangeCanExecute();
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return new Command(Next, CanExecute);
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));
            }
        }

        public ConcessionDeclarationPageModel() : base(NavPageNames.ConcessionDeclaration)
        {
            Title = "Concession declaration";
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);
            // Only a ConcessionCard parameter is kept; anything else leaves SelectedConcessionCard
            // as it was, which is null on a new instance.
            if (parameter != null && parameter is ConcessionCard)
            {
                SelectedConcessionCard = parameter as ConcessionCard;
            }
        }

        private async void Next()
        {
            // Passes the card on so the summary page can show and submit it.
            await NavigationService.PushAsync<Pages.ConcessionSummaryPage>(SelectedConcessionCard);
        }

        private bool CanExecute()
        {
            return HasAccepted;
        }
    }
}
