/*
 * Billing cycle forecast for one account and consumer: current usage and spend, daily spend and
 * the end-of-cycle estimate as doubles, bounded by CycleStartDate and CycleEndDate.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncUsageForecastResponse
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public string PropertyAddress { get; set; }
        public double CurrentUsage { get; set; }
        public double CurrentSpend { get; set; }
        public double SpendPerDay { get; set; }
        public double CycleEndSpendEstimate { get; set; }
        public DateTime CycleStartDate { get; set; }
        public DateTime CycleEndDate { get; set; }
    }
}
