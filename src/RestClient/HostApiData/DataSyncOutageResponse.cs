/*
 * Outage list response: DataSyncOutageResponse derives from DtoResponse with
 * DataSyncOutageResponseResult as its type argument, and nests the Outage record and the
 * OutageTypes names.
 */
using System;
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncOutageResponse : DtoResponse<DataSyncOutageResponseResult>
    {
        /// <summary>
        /// One outage: a location given as center latitude and longitude with an integer Radius,
        /// timing fields and depot contact details.
        /// </summary>
        public class Outage
        {
            public int OutageSK { get; set; }
            public string OutageType { get; set; }
            public DateTime CreatedDate { get; set; }
            public DateTime StartDateTime { get; set; }
            /// <summary>
            /// Nullable, unlike the other three timestamps, which always carry a value.
            /// </summary>
            public DateTime? EstimatedFixDateTime { get; set; }
            public DateTime UpdatedDateTime { get; set; }
            public int CustomersAffected { get; set; }
            public double CenterLatitude { get; set; }
            public double CenterLongitude { get; set; }
            public int Radius { get; set; }
            public string Status { get; set; }
            public string Region { get; set; }
            public string DepotName { get; set; }
            public string DepotContactNumber { get; set; }
            public string ServiceArea { get; set; }
        }

        /// <summary>
        /// Outage type strings; CurrentPosition sits alongside Planned and Unplanned.
        /// </summary>
        public class OutageTypes
        {
            public const string Unplanned = "Unplanned";
            public const string Planned = "Planned";
            public const string CurrentPosition = "CurrentPosition";
        }
    }

    public class DataSyncOutageResponseResult
    {
        /// <summary>
        /// No initializer, so Outages is null until set.
        /// </summary>
        public List<DataSyncOutageResponse.Outage> Outages { get; set; }
    }
}
