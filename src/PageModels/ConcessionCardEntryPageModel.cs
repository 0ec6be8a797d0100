/*
 * Handles the first step of adding a concession card. The user enters a card name and number,
 * verifies them with the billing service for the chosen property, and then moves to the
 * declaration page. Init picks the property, and VerifyCardNumberCommand calls the service; on
 * success it builds a ConcessionCard and sets IsValidCard, which enables NextPageCommand. The
 * card, with the dependent-children count added, travels to the next page as the navigation
 * parameter. Command enablement is refreshed by raising PropertyChanged for the command
 * properties, so bindings read a fresh Command and re-run its CanExecute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace BralaVik.PageModels
{
    public class ConcessionCardEntryPageModel : BasePageModel
    {
        /// <summary>
        /// Step indicator: card in progress, declaration and summary not started.
        /// </summary>
        private ObservableCollection<ProgressBarStep> _progressSteps = new ObservableCollection<ProgressBarStep>() {
            new ProgressBarStep() { Status = StepStatus.InProgress, PrimaryText = "Card" },
            new ProgressBarStep() { Status = StepStatus.NotStarted, PrimaryText = "Declaration" },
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

        /// <summary>
        /// Starts empty rather than null so ValidateCardNumber can read Length before anything is
        /// typed. Changing it raises VerifyCardNumberCommand so the verify button's enabled state
        /// is checked again.
        /// </summary>
        string _concessionCardNumber = string.Empty;
        public string ConcessionCardNumber
        {
            get => _concessionCardNumber;
            set
            {
                if (string.Equals(_concessionCardNumber, value, System.StringComparison.Ordinal)) { return; }
                _concessionCardNumber = value;
                OnPropertyChanged(nameof(this.VerifyCardNumberCommand));
                OnPropertyChanged(nameof(ConcessionCardNumber));
            }
        }

        string _concessionCardName;
        public string ConcessionCardName
        {
            get => _concessionCardName;
            set
            {
                if (string.Equals(_concessionCardName, value, System.StringComparison.Ordinal)) { return; }
                _concessionCardName = value;
                OnPropertyChanged(nameof(this.VerifyCardNumberCommand));
                OnPropertyChanged(nameof(ConcessionCardName));
            }
        }

        /// <summary>
        /// Set to true only when the verified card type includes the dependent child rebate
        /// discount.
        /// </summary>
        private bool _showAmountOfChildren;
        public bool ShowAmountOfChildren
        {
            get => _showAmountOfChildren;
            set
            {
                if (_showAmountOfChildren == value) { return; }
                _showAmountOfChildren = value;
                OnPropertyChanged(nameof(ShowAmountOfChildren));
            }
        }

        /// <summary>
        /// Nullable so the field may be left empty; NextPage turns null into 0.
        /// </summary>
        private int? _amountOfChildren;
        public int? AmountOfChildren
        {
            get => _amountOfChildren;
            set
            {
                if (Equals(AmountOfChildren, value)) { return; }
                _amountOfChildren = value;
                OnPropertyChanged(nameof(AmountOfChildren));
            }
        }

        private PropertyInfo _concessionProperty;
        public PropertyInfo ConcessionProperty
        {
            get => _concessionProperty;
            set
            {
                if (Equals(_concessionProperty, value)) { return; }
                _concessionProperty = value;
                OnPropertyChanged(nameof(ConcessionProperty));
            }
        }

        private ConcessionCard _concessionCard;
        public ConcessionCard ConcessionCard
        {
            get => _concessionCard;
            set
            {
                if (Equals(_concessionCard, value)) { return; }
                _concessionCard = value;
                OnPropertyChanged(nameof(ConcessionCard));
            }
        }

        public ConcessionCardEntryPageModel() : base(NavPageNames.ConcessionCardEntry)
        {
            Title = "Concession card entry";
        }

        private void LoadData()
        {
            // Uses the session's concession property when one is set and otherwise the primary
            // property. Its consumer number and location are sent during verification and stored
            // on the card.
            ConcessionProperty = SessionInfo.ConcessionPropertyInfo == null ? SessionInfo.PrimaryPropertyInfo : SessionInfo.ConcessionPropertyInfo;
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);
            LoadData();
        }

        public ICommand NextPageCommand
        {
            get
            {
                // CanExecute is ValidatePage, which returns IsValidCard. The IsValidCard setter
                // raises this property so the binding picks up a new Command with the updated
                // state.
                return new Command(NextPage, ValidatePage);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => await NavigationService.GoToAsync(NavPageNames.Home));
            }
        }

        private async void NextPage()
        {
            // The children count is copied onto the verified card just before navigating, so edits
            // made after verification are included; null becomes 0.
            ConcessionCard.AmountOfChildren = AmountOfChildren ?? 0;
            await NavigationService.PushAsync<Pages.ConcessionDeclarationPage>(ConcessionCard);
        }

        private bool ValidatePage()
        {
            return IsValidCard;
        }

        public ICommand VerifyCardNumberCommand
        {
            get
            {
                return new Command(async () => await VerifyCardNumber(), ValidateCardNumber);
            }
        }

        private bool ValidateCardNumber()
        {
            // Accepts only numbers of exactly 6 or 10 characters, together with a non-empty name.
            // Example: "1234567890" with name "A" passes, "12345" fails on length, and any number
            // fails while the name is null or empty.
            var length = ConcessionCardNumber.Length == 6 || ConcessionCardNumber.Length == 10;
            var notNull = !string.IsNullOrEmpty(ConcessionCardName);
            return length && notNull;
        }

        private async Task VerifyCardNumber()
        {
            // IsBusy covers the whole call and is reset in finally, whichever path returns.
            IsBusy = true;
            try
            {
                var verifyCardNumberResult = await NordeVelBillingClient.ConcessionCardVerifyAsync(ConcessionCardName, ConcessionCardNumber, ConcessionProperty.ConsumerNumber);
                // A null result is only logged; the page stays as it is and IsValidCard is
                // unchanged.
                if (verifyCardNumberResult == null)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "Verify Concession Card failed", "");
                    return;
                }

                // Only "Ok" goes on to build the card. Two known codes alert the user and send
                // them home; any other code is logged and the method returns without marking the
                // card valid.
                switch (verifyCardNumberResult.ErrorCode)
                {
                    case "Ok":
                        break;
                    case "AlreadyInUse":
                        await PopUpService.Alert("Sorry the concession card is already in use.\n\nPlease contact Sunridge Energy on 1800 555 000", "Ok");
                        await NavigationService.GoToAsync(NavPageNames.Home);
                        return;
                    case "NotContactOfAccount":
                        await PopUpService.Alert("Sorry you need to be a contact on the account.\n\nPlease contact Sunridge Energy on 1800 555 000", "Ok");
                        await NavigationService.GoToAsync(NavPageNames.Home);
                        return;
                    default:
                        Logging.GetInstance().Log(Logging.Level.Error, "Verify Concession Card failed", verifyCardNumberResult.ErrorCode);
                        return;
                }

                // The card type code returned by the service is resolved through the local
                // concession repository to get its display name and discount list.
                var cardType = DataRepositoryService.ConcessionRepository.GetCardType(verifyCardNumberResult.CardType);
                ConcessionCard = new ConcessionCard
                {
                    ConsumerNMI = ConcessionProperty.ConsumerNumber, 
                    CardType = verifyCardNumberResult.CardType, 
                    DisplayName = cardType.DisplayName,
                    CardNumber = ConcessionCardNumber,
                    CardName = ConcessionCardName, 
                    ConsumerNMILocation = ConcessionProperty.Location,
                };

                // DiscountsJson is parsed as a list of discounts and searched for the
                // DCR_DependentChildRebate key; when it is present, the children count is shown. A
                // parse failure goes to the catch below before IsValidCard is set.
                var discount = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<DataSyncConcessionDiscount>>(cardType.DiscountsJson).Where(d => d.Key == "DCR_DependentChildRebate").FirstOrDefault();
                ShowAmountOfChildren = discount != null;

                // Set last, after the card is built, so NextPageCommand is enabled only once
                // ConcessionCard holds the verified card.
                IsValidCard = true;
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the service call, is logged and leaves
                // IsValidCard as it was.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool _isValidCard;
        public bool IsValidCard
        {
            get => _isValidCard;
            set
            {
                if (_isValidCard == value) { return; }
                _isValidCard = value;
                OnPropertyChanged(nameof(NextPageCommand));
                OnPropertyChanged(nameof(IsValidCard));
            }
        }
    }
}
