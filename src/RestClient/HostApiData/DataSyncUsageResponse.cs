/*
 * Usage series for one consumer at one resolution; UsageList is null until set.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncUsageResponse
    {
        public string ConsumerNumber { get; set; }
        public AggregateResolution Resolution { get; set; }
        public List<DTOUsageData> UsageList { get; set; }
    }
}
