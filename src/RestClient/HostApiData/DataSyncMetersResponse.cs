/*
 * Account to properties to meters tree, in which Properties and Meters have no initializer and
 * stay null until set.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncMetersResponse
    {
        public string AccountNumber { get; set; }
        public List<Property> Properties { get; set; }

        /// <summary>
        /// Four status strings; MeterConnectionState below is a plain string, so it can hold any
        /// value, listed here or not.
        /// </summary>
        public static class MeterStatus
        {
            public const string Armed = "RMT_PROV_RES_STAT_ARMED";
            public const string Connected = "RMT_PROV_RES_STAT_CONNECTED";
            public const string Unknown = "RMT_PROV_RES_STAT_UNKNOWN";
            public const string Disconnected = "RMT_PROV_RES_STAT_DISCONNECTED";
        }
    }

    public class Property
    {
        public string ConsumerNumber { get; set; }
        public List<Meter> Meters { get; set; }
    }

    public class Meter
    {
        public string MeterNumber { get; set; }
        public string MeterConnectionState { get; set; }
    }
}
