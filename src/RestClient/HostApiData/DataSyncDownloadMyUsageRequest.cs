/*
 * Request naming an account, a consumer and a StartDate to EndDate range for a usage download.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncDownloadMyUsageRequest
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
