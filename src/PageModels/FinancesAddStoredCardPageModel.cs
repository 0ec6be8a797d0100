/*
 * Stores a credit card for the primary account number and then closes the page. The save command
 * runs Save, which builds a StoredCreditCard with fixed details, an expiry five years from today
 * and a token taken from Random.NextDouble, then passes it to the stored payment options
 * repository. Any exception is answered with a generic retry alert, and the page is popped whether
 * the save worked or not.
 */
namespace BralaVik.PageModels
{
    using BralaVik.Data.Models;
    using BralaVik.Pages;
    using BralaVik.RestClient.HostApiData;
    using BralaVik.Services;
    using Syncfusion.SfPicker.XForms;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Command = Xamarin.Forms.Command;

    /// <summary>
    ///     Model for adding a stored card
    /// </summary>
    public class FinancesAddStoredCardPageModel : BasePageModel
    {
        private ICommand saveCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinancesAddStoredCardPageModel"/> class.
        /// </summary>
        public FinancesAddStoredCardPageModel()
            : base(NavPageNames.FinancesAddCard)
        {
            this.Title = "Add card";
            SaveCommand = new Command(async () =>
            {
                await this.Save();
            });
        }

        /// <summary>
        ///     Gets or sets the save command.
        /// </summary>
        public ICommand SaveCommand { get => this.saveCommand;
            set
            {
                if (Equals(this.saveCommand, value))
                {
                    return;
                }

                this.saveCommand = value;
                this.OnPropertyChanged(nameof(this.SaveCommand));
            }
        }

        /// <summary>
        ///    Initial data loading
        /// </summary>
        public override async Task LoadData()
        {
        }

        /// <summary>
        /// Save
        /// </summary>
        private async Task Save()
        {
            Random rand = new Random();

            // ExpiryDate is today's date plus five years at midnight. ScrambledCardNumber is
            // stored in the form shown, and the token is a random double in [0, 1) turned into
            // text.
            var card = new StoredCreditCard()
            {
                AccountNumber = SessionInfo.PrimaryAccountNumber,
                CardType = "Visa",
                ExpiryDate = DateTime.Today.AddYears(5),
                ScrambledCardNumber = "409888...570",
                NameOnCard = "Jane Sample",
                Token = rand.NextDouble().ToString()
            };

            // Every exception from AddCard is caught, whatever its cause, and reported with the
            // same message.
            try
            {
                DataRepositoryService.StoredPaymentOptionsRepository.AddCard(card);
            }
            catch
            {
                await PopUpService.Alert(
                    "Sorry, we cannot save your details at this time.\n\nPlease try again later",
                    "Ok");
            }
            finally
            {
                // Runs after either outcome, so the page always closes once the save has been
                // attempted.
                await this.NavigationService.PopAsync();
            }
        }
    }
}
