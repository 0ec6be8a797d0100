// Stands in for Xamarin.Essentials.Connectivity: the phone's network as DeviceStandIn.NetworkAccess says.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}";
    }

    public static class Connectivity
    {
        /// <summary>
        /// Read from DeviceStandIn, not the phone. ConnectivityChanged fires only when
        /// DeviceStandIn.NetworkAccess is set to a new value, not on a real network change.
        /// </summary>
        public static NetworkAccess NetworkAccess => DeviceStandIn.NetworkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Any network at all is taken to come over WiFi.
        static IEnumerable<ConnectionProfile> Profiles(NetworkAccess access) =>
            access == NetworkAccess.None || access == NetworkAccess.Unknown
                ? new ConnectionProfile[0]
                : new[] { ConnectionProfile.WiFi };

        internal static void OnConnectivityChanged(NetworkAccess access) =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access, Profiles(access)));
    }
}
