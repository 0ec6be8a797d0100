using System;
using BralaVik.Data.Models;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Dashboard state of one property: Type "onpeak" comes with OnPeak, "Message" with Message.
    /// </summary>
    public class DataSyncMilaTroDashboardResponse
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Type { get; set; }
        public MilaTroDashboardOnPeak OnPeak { get; set; }
        public MilaTroDashboardMessage Message { get; set; }
    }
}
