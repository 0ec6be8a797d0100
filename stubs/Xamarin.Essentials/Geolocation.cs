// Stands in for Xamarin.Essentials.Geolocation and Location: the phone's last known position from DeviceStandIn.LastKnownLocation.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public static class Geolocation
    {
        /// <summary>The position the phone last had; null when it has none.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(DeviceStandIn.LastKnownLocation);
    }
}
