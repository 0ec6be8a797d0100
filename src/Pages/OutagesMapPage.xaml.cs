/*
 * Shows outages on a map and reacts to pin taps, reset requests and share requests. Tapping a pin
 * reloads the page model's data, turns circles on and zooms to that outage's radius; resetting
 * hides circles, reloads and zooms back out to a fixed wide view. While shown, the page listens
 * for share and reset messages, and it sends its own messages when a pin is selected or cleared.
 * Sharing saves a map screenshot to the cache folder, puts it on the page model, then opens
 * sharing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using BralaVik.Components;
using BralaVik.PageModels;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BralaVik.Pages
{
    public partial class OutagesMapPage : BasePage
    {
        public OutagesMapPage()
        {
            InitializeComponent();
            ResetMapView();
        }

        /// <summary>
        /// Async void, so the constructor continues before loading finishes, and the load is
        /// skipped while there is no binding context.
        /// </summary>
        private async void ResetMapView()
        {
            map.HideCircles = true;
            if (BindingContext != null)
            {
                await ((OutagesMapPageModel)BindingContext).LoadData();
            }
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(-24.504736, 122.315156), Distance.FromMeters(1000000)));
        }

        private void OnPinListChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to ItemsSource copies the model's map outages to the map.
            if (e.PropertyName == "ItemsSource")
            {
                map.Outages = ((OutagesMapPageModel)BindingContext).MapOutages;
            }
        }

        private async void Pin_MarkerClicked(object sender, PinClickedEventArgs e)
        {
            e.HideInfoWindow = true;
            map.HideCircles = false;
            await ((OutagesMapPageModel)BindingContext).LoadData();
            var pin = sender as Pin;
            OutagePin selectedOutage = map.GetOutagePin(pin.Position);
            // The zoom radius is scaled by width over height on wide maps, so a map 400 wide and
            // 200 high doubles the padding multiplier.
            double radiusMultiplier = OutageMap.MapPaddingMultiplier;
            if (map.Height < map.Width)
            {
                radiusMultiplier = radiusMultiplier * map.Width / map.Height;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Listeners hear of the selection first, and the map moves 200 ms later.
                MessagingCenter.Send<object, OutagePin>(this, "OutagePinClickedMessage", selectedOutage);
                await Task.Delay(200);
                map.MoveToRegion(MapSpan.FromCenterAndRadius(selectedOutage.Position, Distance.FromMeters(selectedOutage.Outage.Radius * radiusMultiplier)));
            });
        }

        /// <summary>
        /// Sends the unselect message, waits 200 ms, then runs the same reset as the constructor.
        /// </summary>
        private void OnResetMap(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                MessagingCenter.Send<object>(this, "OutagePinUnClickedMessage");
                await Task.Delay(200);
                ResetMapView();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers are registered on each appearance and removed in OnDisappearing, so share
            // and reset messages are handled only while the page is shown.
            MessagingCenter.Subscribe<object>(this, "OutageShareMessage", async (obj) =>
            {
                await ShareMap();
            });
            MessagingCenter.Subscribe<object>(this, "ResetMapMessage", (obj) =>
            {
                ResetMapView();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<object>(this, "ResetMapMessage");
            MessagingCenter.Unsubscribe<object>(this, "OutageShareMessage");
        }

        private async Task ShareMap()
        {
            byte[] screenshot = await SessionInfo.ScreenshotManager.CaptureAsync(map);
            string imagePath = Path.Combine(FileSystem.CacheDirectory, "Outage map.png");
            // File.Create overwrites any earlier screenshot at the same cache path.
            FileStream stream = File.Create(imagePath);
            stream.Write(screenshot, 0, screenshot.Length);
            stream.Close();
            var viewModel = BindingContext as OutagesMapPageModel;
            // The image stays on the model for one second before the share call and is cleared
            // after that call returns.
            viewModel.MapImage = ImageSource.FromFile(imagePath);
            await Task.Delay(1000);
            await Services.Share.ShareScreen("ExampleUtilityOutageMap.png", "Outage map");
            viewModel.MapImage = null;
        }
    }
}
