using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.RestClient.Clients;
using BralaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{

    /// <summary>
    /// Text of the alert shown on the device; lowercase property names are the key spellings APNs
    /// uses inside its alert dictionary.
    /// </summary>
    public class Alert
    {
        public string title { get; set; }
        public string subtitle { get; set; }
        public string body { get; set; }
    }
    /// <summary>
    /// Forms the standard aps dictionary; badge sets the number shown on the app icon and category
    /// selects a notification category registered by the app.
    /// </summary>
    public class ApplePayload
    {
        public Alert alert { get; set; }
        public int badge { get; set; }
        public string category { get; set; }
    }

    /// <summary>
    /// Root of the request body: aps is the APNs-defined part, while TargetPage is an app-specific
    /// key sent alongside it.
    /// </summary>
    public class iOS_APNPayload
    {
        public ApplePayload aps;
        public string TargetPage;

    }

    public partial class SendPushNotificationPage : ContentPage
    {
        private ICommand _sendNotificationCommand;
        public ICommand SendNotificationCommand
        {
            get => _sendNotificationCommand;
            // Equal values are skipped so OnPropertyChanged fires only on a real change.
            set
            {
                if (Equals(_sendNotificationCommand, value))
                    return;
                _sendNotificationCommand = value;
                OnPropertyChanged(nameof(SendNotificationCommand));
            }
        }

        private HttpClient _httpClient;
        public SendPushNotificationPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // The page is its own binding context, so XAML bindings resolve
            // SendNotificationCommand on this instance.
            BindingContext = this;
            
            // Assigned after BindingContext through the setter, so the raised change notification
            // updates the existing binding.
            SendNotificationCommand = new Command(async () => { await SendPushNotification(); });
        }

        private async Task SendPushNotification()
        {
            // DeviceId is null when no IAppInfo is registered; a send happens only if a token is
            // stored for this id.
            var deviceId = DependencyService.Get<IAppInfo>()?.DeviceId;
            var notificationToken = DataRepositoryService.NotificationTokenRepository.GetById(deviceId);

            if (notificationToken != null)
            {
                var iOSPayload = new iOS_APNPayload();
                iOSPayload.aps = new ApplePayload();
                
                iOSPayload.aps.alert = new Alert();
                iOSPayload.aps.alert.title = "DALTAVO Notification";
                iOSPayload.aps.alert.subtitle = "this is the subtitle";
                iOSPayload.aps.alert.body = "this is where the detail of your message goes";
                
                iOSPayload.aps.badge = 10;
                iOSPayload.aps.category = "MilaTro";

                iOSPayload.TargetPage = "NotificationHistory";
                // A fresh client is built for each send and disposed in the finally block.
                var httpClient = _httpClient = new HttpClient(new System.Net.Http.HttpClientHandler())
                {
                    Timeout = TimeSpan.FromMilliseconds(10000),
                    BaseAddress = new Uri("https://api.push.apple.com:443")
                };
                // Default headers apply to every request from this client; the alert push type
                // matches the alert payload built above.
                _httpClient.DefaultRequestHeaders.Add("apns-push-type", "alert");
                _httpClient.DefaultRequestHeaders.Add("apns-topic", "YOUR_APNS_TOPIC");
    
                var jsonContent = new JsonContent(iOSPayload);
            try
                {
                    // The URL is /3/device/ plus the device token; the response is not read, and
                    // the catch discards any exception.
                    await _httpClient.PostAsync("/3/device/" + notificationToken.Token, jsonContent);
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    httpClient.Dispose();
                }
            }
        }

    }
}
