/*
 * Handles the last step of the concession flow: it shows the ConcessionCard built by the earlier
 * steps and submits it. Submit sends the card number and consumer number to the billing service.
 * Only on an "Ok" result does it record the card in the local concession repository, tell the
 * concession sync service there is new local data, confirm to the user and return home. Failures
 * are logged without any message to the user, and the page stays open.
 */
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace BralaVik.PageModels
{
    public class ConcessionSummaryPageModel : BasePageModel
    {
        /// <summary>
        /// Step indicator: card and declaration done, summary in progress.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>() {
            new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Card" },
            new ProgressBarStep() { Status = StepStatus.Completed, PrimaryText = "Declaration" },
            new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Summary" }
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

        private ConcessionCard _newConcessionCard;
        public ConcessionCard NewConcessionCard
        {
            get => _newConcessionCard;
            set
            {
                if (Equals(_newConcessionCard, value)) { return; }
                _newConcessionCard = value;
                OnPropertyChanged(nameof(NewConcessionCard));
            }
        }
        public ConcessionSummaryPageModel() : base(NavPageNames.ConcessionSummary)
        {
            Title = "Concession summary";
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);

            // The is check already rules out null; a parameter of any other type leaves
            // NewConcessionCard unchanged.
            if (parameter != null && parameter is ConcessionCard)
            {
                NewConcessionCard = parameter as ConcessionCard;
            }

        }

        public ICommand SubmitCommand
        {
            get
            {
                return new Command(Submit);
            }
        }

        private async void Submit()
        {
            // IsBusy stays set until the finally block, covering the service call and the alert
            // and navigation that follow it.
            IsBusy = true;
            try
            {
                var addCardResult = await NordeVelBillingClient.ConcessionCardAddAsync(NewConcessionCard.CardNumber, NewConcessionCard.ConsumerNMI);
                // Any code other than "Ok" stops here, so nothing is saved locally and the user
                // stays on the page.
                if (addCardResult.ErrorCode != "Ok")
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "Submitting Concession Card failed", addCardResult.ErrorCode);
                    return;
                }

                // save records
                DataRepositoryService.ConcessionRepository.AddCard(NewConcessionCard.CardNumber, NewConcessionCard.CardName, NewConcessionCard.CardType, SessionInfo.PrimaryAccountNumber, NewConcessionCard.ConsumerNMI);
                // Runs after the local record is written, so the data the sync service is told
                // about already exists.
                DataSyncServiceManager.GetInstance().NewLocalData<ConcessionDataSyncService>();

                await PopUpService.Alert("Thank you. Your concession card information has been submitted", "Ok");
                await NavigationService.GoToAsync(NavPageNames.Home);
            }
            catch (Exception ex)
            {
                // Exceptions from any step are logged and the page stays open.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));
            }
        }

        public ICommand InfoLinkCommand
        {
            get
            {
                return new Command(async () => await InfoLink());
            }
        }

        private async Task InfoLink()
        {
            // Opens the internal website page with "Concessions" as its parameter.
            await NavigationService.PushAsync<Pages.InternalWebsitePage>("Concessions");
        }
    }
}
