/*
 * Stores a bank account for the primary account number and then closes the page. The save command
 * runs Save, which builds a StoredBankAccount from fixed details and a token taken from
 * Random.NextDouble, then passes it to the stored payment options repository. If the repository
 * throws, an alert is shown, and the page is popped in every case.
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
    ///     Model for adding a stored bank account
    /// </summary>
    public class FinancesAddStoredBankAccountPageModel : BasePageModel
    {
        private ICommand saveCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinancesAddStoredBankAccountPageModel"/> class.
        /// </summary>
        public FinancesAddStoredBankAccountPageModel()
            : base(NavPageNames.FinancesAddBankAccount)
        {
            this.Title = "Add bank account";
            // The command wraps Save in an async lambda, so executing the command does not wait
            // for the save or the navigation to finish.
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
            // The token is the text of a random double in [0, 1). The alert below refers to a
            // failure on an already stored token.
            Random rand = new Random();

            var account = new StoredBankAccount
            {
                AccountNumber = SessionInfo.PrimaryAccountNumber,
                Token = rand.NextDouble().ToString(),
                BankAccountName = "Jane Sample",
                BankAccountNumber = "123456",
                BankName = "BankWest",
                BSB = "310309"
            };

            // Any exception from AddBankAccount is caught without inspection and answered only
            // with the alert. The finally block pops the page whether the add succeeded or failed,
            // so the user always leaves this page after saving.
            try
            {
                DataRepositoryService.StoredPaymentOptionsRepository.AddBankAccount(account);
            }
            catch
            {
                await PopUpService.Alert("Can't store card. Probably already stored with the same token", "Ok");
            }
            finally
            {
                await this.NavigationService.PopAsync();
            }
        }
    }
}
