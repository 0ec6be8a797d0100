/*
 * Plain data for one cached outage: its dates, how many customers it affects, where it lies, its
 * status and the depot to contact.
 */
using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A cached outage; Type is one of DataSyncOutageResponse.OutageTypes.
    /// </summary>
    public class Outage
    {
        public int OutageId { get; set; }
        public string Type { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, so an outage can be stored before any fix time is estimated.
        /// </summary>
        public DateTime? EstimatedFixDate { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public int CustomerAffected { get; set; }
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
        public double Radius { get; set; }
        public string Status { get; set; }
        public string Region { get; set; }
        public string ServiceArea { get; set; }
        public string DepotName { get; set; }
        public string DepotContactNumber { get; set; }
    }
}
