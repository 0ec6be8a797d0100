/*
 * One usage point per AggregateDate; Usage, Cost and Buyback are nullable, so each may be absent
 * independently.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DTOUsageData
    {
        public DateTime AggregateDate { get; set; }
        public double? Usage { get; set; }
        public double? Cost { get; set; }
        public double? Buyback { get; set; }
    }
}
