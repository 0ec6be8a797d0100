/*
 * Backs the finances screen shown while logged out, which offers a single action whose label and
 * target depend on whether a PIN is stored locally. LoadData sets ActionText to "Log in" or
 * "Register" from LocalSettings.HasPIN. ActionCommand, built in the constructor, pushes the PIN
 * page or the start page on the same test. HasPIN is read separately at each use, so the label
 * reflects the setting when LoadData ran and the target reflects it when the command runs.
 */
namespace BralaVik.PageModels
{
    using BralaVik.RestClient.HostApiData;
    using BralaVik.Services;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Command = Xamarin.Forms.Command;

    /// <summary>
    ///     Model for the finances page when logged out
    /// </summary>
    public class FinancesLoggedOutPageModel : BasePageModel
    {
        private string actionText;
        private ICommand actionCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinancesLoggedOutPageModel"/> class.
        /// </summary>
        public FinancesLoggedOutPageModel()
            : base(NavPageNames.FinancesLoggedOut)
        {
            this.Title = "Finances logged out";
            this.InitialiseCommands();
        }

        public string ActionText { get => this.actionText;
            set
            {
                // Ordinal comparison, so a change that differs only in letter case still notifies
                // the view.
                if (string.Equals(this.actionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.actionText = value;
                this.OnPropertyChanged(nameof(this.ActionText));
            }
        }

        public ICommand ActionCommand { get => this.actionCommand;
            set
            {
                if (Equals(this.actionCommand, value))
                {
                    return;
                }

                this.actionCommand = value;
                this.OnPropertyChanged(nameof(this.ActionCommand));
            }
        }

        /// <summary>
        ///     Initialise commands
        /// </summary>
        private void InitialiseCommands()
        {
            // The command is created once, so the bound command never changes after construction.
            this.ActionCommand = new Command(async () =>
            {
                await this.Login();
            });
        }

        private async Task Login()
        {
            // With a stored PIN the user goes to the PIN page; otherwise the user goes to the
            // start page to register.
            if (LocalSettings.HasPIN)
            {
                await this.NavigationService.PushAsync<Pages.PinPage>();
            }
            else
            {
                await this.NavigationService.PushAsync<Pages.StartPage>();
            }
        }

        /// <summary>
        ///    Initial data loading
        /// </summary>
        public override async Task LoadData()
        {
            // Sets the label from the same flag that Login checks, so "Log in" pairs with the PIN
            // page and "Register" with the start page.
            this.ActionText = LocalSettings.HasPIN ? "Log in" : "Register";
        }
    }
}
