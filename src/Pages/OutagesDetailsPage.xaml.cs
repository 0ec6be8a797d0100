/*
 * Shows one outage on a map. When the page appears, it stores its binding context as the model,
 * centers and zooms the map on the current outage and subscribes to a share message. When the page
 * disappears, it unsubscribes. On a share, it captures the map as a PNG in the cache directory,
 * sets that image on the model, shares it, then clears the image.
 */
using BralaVik.Components;
using BralaVik.PageModels;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutagesDetailsPage : BasePage
    {
        private const double MinimumMapSpanInMeters = 100.0;
        private OutagesDetailsPageModel _viewModel;
        public OutagesDetailsPage()
        {
            InitializeComponent();
        }

        public void RedrawMap()
        {
            Position coordinates = new Position(_viewModel.CurrentOutage.CenterLatitude, _viewModel.CurrentOutage.CenterLongitude);
            var radiusMultiplier = OutageMap.MapPaddingMultiplier;
            // On a view wider than tall, the radius grows by the width-to-height ratio. For
            // example, 400x200 gives 2.4, so a 500 m radius becomes 1200 m.
            if (map.Height < map.Width)
                radiusMultiplier = radiusMultiplier * map.Width / map.Height;
            // The radius never drops below 100 m, so an outage with a zero or tiny radius still
            // gets a visible span.
            var radiusInMeters = System.Math.Max(MinimumMapSpanInMeters, _viewModel.CurrentOutage.Radius * radiusMultiplier);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(coordinates, Distance.FromMeters(radiusInMeters)));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // RedrawMap and ShareMap read this field, so it is set before RedrawMap runs; a
            // binding context of another type leaves it null.
            _viewModel = BindingContext as OutagesDetailsPageModel;
            MessagingCenter.Subscribe<object>(this, "OutageShareMessage", async message =>
            {
                await ShareMap();
            });
            RedrawMap();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here stops a page that is off screen from still answering share
            // messages.
            MessagingCenter.Unsubscribe<object>(this, "OutageShareMessage");
        }

        private void OnPinListChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an ItemsSource change copies the model's map outages onto the map; other
            // property changes are ignored.
            if (e.PropertyName == "ItemsSource")
                map.Outages = ((OutagesDetailsPageModel)BindingContext).MapOutages;
        }

        private async System.Threading.Tasks.Task ShareMap()
        {
            var bytes = await SessionInfo.ScreenshotManager.CaptureAsync(map);
            var nameOfFile = System.IO.Path.Combine(FileSystem.CacheDirectory, "Outage map.png");
            var f = System.IO.File.Create(nameOfFile);
            f.Write(bytes, 0, bytes.Length);
            f.Close();
            _viewModel.MapImage = ImageSource.FromFile(nameOfFile);
            await System.Threading.Tasks.Task.Delay(1000);
            await BralaVik.Services.Share.ShareScreen("LorsaRaOutageMap.png", "Outage map");
            _viewModel.MapImage = null;
        }
    }
}
