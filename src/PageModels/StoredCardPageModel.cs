/*
 * Shows the first stored card for the primary account and lets the user change its expiry through
 * a two-column month/year picker. SelectedExpirationDate is the picker value, stored as a month
 * string and a four-digit year string. BackupExpirationDate is the last accepted value, and
 * NeedsCardSaving compares the two. Edit takes a snapshot, Cancel and Discard restore it, and Save
 * takes a new one. The page offers to save on leaving only if the two differ. The attribute lets
 * PropertyChanged.Fody add change notifications to the auto-properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.Services;
using PropertyChanged;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    [AddINotifyPropertyChangedInterface]
    public class StoredCardPageModel : BasePageModel
    {
        public StoredCardPageModel() : base(RestClient.HostApiData.NavPageNames.StoredCard)
        {
            Title = "Stored card";
            InitialiseCommands();
            Dates = new ObservableCollection<object>();
            Headers = new ObservableCollection<string>();
            // PopulateDates must run before Month and Year are added to Dates, or the picker
            // columns would be null.
            PopulateDates();
            Dates.Add(Month);
            Dates.Add(Year);
            Headers.Add("Month");
            Headers.Add("Year");
        }

        private void InitialiseCommands()
        {
            AddCreditCardCommand = new Command(
                async () =>
                {
                    await AddCreditCard();
                });
            DeleteCardCommand = new Command(
                async () =>
                {
                    await DeleteCard();
                });
            EditCardCommand = new Command(
                async () =>
                {
                    await EditCard();
                });
            SaveCommand = new Command(
                async () =>
                {
                    await Save();
                });
            DiscardCommand = new Command(
                async () =>
                {
                    await Discard();
                });
            CancelDateCommand = new Command(
                async () =>
                {
                    await CancelDate();
                });
        }

        public override async Task LoadData()
        {
            // Starts with no card so that, after a deletion, the page hides the card when the
            // account has none left.
            HasCreditCard = false;

            if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
            {
                InfoText =
                    "Stored card can be used to buy power.\nYour stored card will be available to purchase meter credit under Buy in the app";
            }
            else
            {
                InfoText = "Stored card can be used to make a payment and set-up direct debit or payment plans";
            }

            // Only the first card is shown even if several are stored for the account.
            var cards = DataRepositoryService.StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber).ToList();
            if (cards.Count>0)
            {
                var card = cards.FirstOrDefault();
                HasCreditCard = true;
                CardIcon = card.Icon();
                _cardToken = card.Token;
                NameOnCard = card.NameOnCard;
                LastDigits = card.ScrambledCardNumber;
                var expDate = new ObservableCollection<object>();
                // The month is formatted with two digits, for example 3 becomes "03", so it
                // matches the picker's month values.
                expDate.Add(card.ExpiryDate.Month.ToString("D2"));
                expDate.Add(card.ExpiryDate.Year.ToString());
                SelectedExpirationDate = expDate;
            }

            // With no card, the snapshot is the initial pair of empty strings, so NeedsCardSaving
            // starts false.
            BackupExpirationDate = SelectedExpirationDate;
        }

        public bool HasCreditCard { get; set; }
        public ImageSource CardIcon { get; set; }

        /// <summary>
        /// Compares month (index 0) and year (index 1) separately; for example, a backup of
        /// ["03","2027"] and a selection of ["03","2028"] gives true.
        /// </summary>
        public bool NeedsCardSaving => 
            string.Compare((string)BackupExpirationDate[0], (string)SelectedExpirationDate[0]) != 0 ||
            string.Compare((string)BackupExpirationDate[1], (string)SelectedExpirationDate[1]) != 0;

        public string NameOnCard { get; set; }
        public string LastDigits { get; set; }
        public string ExpirationDate => ExpMonth + "/" + ExpYear;
        public string ExpMonth { get; set; }
        public string ExpYear { get; set; }
        public bool ShowDatePicker { get; set; }

        private ObservableCollection<object> _selectedExpirationDate = new ObservableCollection<object> { string.Empty, string.Empty };
        public ObservableCollection<object> SelectedExpirationDate
        {
            get => _selectedExpirationDate;
            set
            {
                // ObservableCollection does not override Equals, so this skips only when the exact
                // same instance is assigned again.
                if (Equals(SelectedExpirationDate, value))
                {
                    return;
                }
                _selectedExpirationDate = value;
                // A null month becomes "01". The year keeps its last two digits ("2027" becomes
                // "27", and a null year becomes "71"), so ExpirationDate reads like "03/27".
                ExpMonth = (string) _selectedExpirationDate[0] ?? "01";
                ExpYear = ((string) _selectedExpirationDate[1] ?? "1971").Substring(2, 2);
            }
        }
        public ObservableCollection<object> BackupExpirationDate { get; set; }
        public ObservableCollection<object> Dates { get; set; }
        public ObservableCollection<string> Headers { get; set; }
        public string InfoText { get; set; }
        private ObservableCollection<string> Month { get; set; }
        private ObservableCollection<string> Year { get; set; }
        public ICommand AddCreditCardCommand { get; set; }
        public ICommand AddBankAccountCommand { get; set; }
        public ICommand EditCardCommand { get; set; }
        public ICommand DeleteCardCommand { get; set; }
        public ICommand EditBankCommand { get; set; }
        public ICommand DeleteBankCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand DiscardCommand { get; set; }
        public ICommand DatePickedCommand { get; set; }
        public ICommand CancelDateCommand { get; set; }

        

        /// <summary>
        /// Months are "01" to "12". Years run from the current year to twenty years later,
        /// inclusive, which gives 21 entries.
        /// </summary>
        private void PopulateDates()
        {
            Month = new ObservableCollection<string>();
            Year = new ObservableCollection<string>();
            for (var i = 1; i <= 12; i++)
            {
                if (i < 10)
                {
                    Month.Add("0" + i);
                }
                else
                {
                    Month.Add(i.ToString());
                }
            }

            var y = DateTime.Now.Year;
            while (y <= (DateTime.Now.Year + 20))
            {
                Year.Add(y.ToString());
                y++;
            }
        }

        private async Task CancelDate()
        {
            // Assigns the snapshot instance itself rather than a copy, so afterwards the selection
            // and the snapshot are the same collection.
            SelectedExpirationDate = BackupExpirationDate;
        }

        private async Task Save()
        {
            // Updating the snapshot after the alert makes NeedsCardSaving false, so leaving the
            // page will not prompt.
            await PopUpService.Alert("Your data has been saved");
            BackupExpirationDate = SelectedExpirationDate;
        }

        private async Task Discard()
        {
            SelectedExpirationDate = BackupExpirationDate;
        }

        private async Task DeleteCard()
        {
            // Deletion is blocked while any direct debit option uses this card, meaning its
            // PaymentMethod is "Card" and its token matches.
            if (DataRepositoryService.StoredPaymentOptionsRepository.GetDirectDebitOptions(SessionInfo.PrimaryAccountNumber)
                .Where(option => option.PaymentMethod == "Card" && option.PaymentToken == _cardToken).Count() == 0)
            {
                if (await PopUpService.Choice("Remove your card details?", "Yes", "No"))
                {
                    DataRepositoryService.StoredPaymentOptionsRepository.RemoveCard(_cardToken);
                    // Reloading shows the account's next stored card, or hides the card area if
                    // none is left.
                    await LoadData();
                }
            }
            else
            {
                await PopUpService.Alert(
                    "VERY IMPORTANT\n\nSorry, your card details are currently in use for a payment plan.\n\nPlease contact Example Utility on 1800 000 000");
            }
        }

        private async Task EditCard()
        {
            // Takes a snapshot before showing the picker so Cancel and Discard can restore the
            // date.
            BackupExpirationDate = SelectedExpirationDate;
            ShowDatePicker = true;
        }

        private async Task AddCreditCard()
        {
            await NavigationService.PushAsync<FinancesAddStoredCardPage>();
        }

        /// <summary>
        /// Set by LoadData from the displayed card and used by DeleteCard to match and remove it.
        /// </summary>
        private string _cardToken;

        public override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The base handler runs first, then the user is prompted only if the selected expiry
            // differs from the snapshot.
            base.ViewIsDisappearing(sender, e);
            if (NeedsCardSaving)
                if (await PopUpService.Choice("You haven't saved your data. Would you like to do it now?", "Save",
                    "Discard"))
                {
                    await PopUpService.Alert("Data saved");
                }
        }
    }
}
