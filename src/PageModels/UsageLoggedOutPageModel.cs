/*
 * Runs the usage page shown when logged out, which offers a single action whose label and target
 * depend on whether a PIN is stored locally. LoadData sets the label to "Log in" or "Register".
 * The command checks HasPIN again when it runs, opening the PIN page or the start page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.RestClient;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class UsageLoggedOutPageModel: BasePageModel
    {
        public UsageLoggedOutPageModel() : base(RestClient.HostApiData.NavPageNames.UsageLoggedOut)
        {
            Title = "Usage logged out";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            ActionCommand = new Command(
                async () => { await Login(); }
            );
        }

        /// <summary>
        /// Checks HasPIN at tap time rather than relying on the label, so navigation follows the
        /// current setting even if LoadData has not run since it changed.
        /// </summary>
        private async Task Login()
        {
            if (LocalSettings.HasPIN)
            {
                await NavigationService.PushAsync<Pages.PinPage>();
            }
            else
            {
                await NavigationService.PushAsync<Pages.StartPage>();
            }
            return;
        }

        public override async Task LoadData()
        {
            ActionText = LocalSettings.HasPIN ? "Log in" : "Register";
        }

        public string ActionText { get; set; }
        public ICommand ActionCommand { get; set; }

    }
}
