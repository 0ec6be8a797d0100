// Stands in for the phone behind Xamarin.Essentials: the settings and the output hook that the classes of this assembly read.
using System;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone would know or show. Each value starts from an environment variable and can be
    /// changed by the program that plays the phone:
    /// BRALAVIK_DATA_DIR (app data and cache folders), BRALAVIK_NETWORK_ACCESS (a NetworkAccess name),
    /// BRALAVIK_LOCATION ("latitude,longitude") and BRALAVIK_APP_VERSION.
    /// </summary>
    public static class DeviceStandIn
    {
        static NetworkAccess _networkAccess = ReadNetworkAccess();

        /// <summary>Where device actions (dialer, browser, launcher, share) are written; Console.WriteLine unless replaced.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>The folder holding the app's data and cache folders.</summary>
        public static string DataDirectory { get; set; } = ReadDataDirectory();

        /// <summary>The app's version, as VersionTracking sees it.</summary>
        public static string AppVersion { get; set; } =
            Environment.GetEnvironmentVariable("BRALAVIK_APP_VERSION") is string v && v.Length > 0 ? v : "1.0.0";

        /// <summary>The phone's last known position; null when it has none.</summary>
        public static Location LastKnownLocation { get; set; } = ReadLocation();

        /// <summary>The network the phone has; a change raises Connectivity.ConnectivityChanged.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (_networkAccess == value)
                    return;
                _networkAccess = value;
                Connectivity.OnConnectivityChanged(value);
            }
        }

        internal static void Print(string text) => Output?.Invoke(text);

        static string ReadDataDirectory()
        {
            var configured = Environment.GetEnvironmentVariable("BRALAVIK_DATA_DIR");
            if (!string.IsNullOrEmpty(configured))
                return configured;
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return string.IsNullOrEmpty(home)
                ? Path.Combine(Path.GetTempPath(), "bralavik")
                : Path.Combine(home, ".bralavik");
        }

        static NetworkAccess ReadNetworkAccess()
        {
            var configured = Environment.GetEnvironmentVariable("BRALAVIK_NETWORK_ACCESS");
            return Enum.TryParse(configured, true, out NetworkAccess access) ? access : NetworkAccess.Internet;
        }

        static Location ReadLocation()
        {
            var parts = (Environment.GetEnvironmentVariable("BRALAVIK_LOCATION") ?? string.Empty).Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return new Location(latitude, longitude);
            return null;
        }
    }
}
