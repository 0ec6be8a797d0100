/*
 * Backs the Emergency WA page. Its single command opens a URL, read from configuration under the
 * key "EmergencyWA", in the system-preferred browser. If that URL is null or empty, nothing opens
 * and an error is logged instead.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

using BralaVik.RestClient.HostApiData;
using BralaVik.Helpers;

namespace BralaVik.PageModels
{
    public class OutagesEmergencyWAPageModel : BasePageModel
    {
        // Data
        private ICommand _emergencyLinkCommand;

        public ICommand EmergencyLinkCommand
        {
            get => _emergencyLinkCommand;
            set
            {
                if (Equals(_emergencyLinkCommand, value))
                {
                    return;
                }
                _emergencyLinkCommand = value;
                OnPropertyChanged(Props.EmergencyLinkCommand);
            }
        }

        public OutagesEmergencyWAPageModel() : base(NavPageNames.OutagesEmergencyWA)
        {
            Title = "Emergency WA";
            InitCommands();
        }

        private void InitCommands()
        {
            EmergencyLinkCommand = new Command(async () =>
            {
                await OpenEmergencyWA();
            });
        }

        /// <summary>
        /// This page loads no data, so the override completes at once.
        /// </summary>
        public override async Task LoadData()
        {
        }

        private async Task OpenEmergencyWA()
        {
            // The link is looked up at each tap, so a URL supplied after the page opened is still
            // used.
            var url = ConfigInfo.GetUrl("EmergencyWA");

            if (!string.IsNullOrEmpty(url))
            {
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                // With no URL the tap does nothing visible; the only trace is this error log
                // entry.
                Logging.GetInstance().Log(Logging.Level.Error, "no url for Emergency WA provided from backend");
            }
        }

        public static class Props
        {
            public static readonly PropertyChangedEventArgs EmergencyLinkCommand = new PropertyChangedEventArgs( "EmergencyLinkCommand" );
        }
    }
}
