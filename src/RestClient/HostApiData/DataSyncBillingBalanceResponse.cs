/*
 * Balance and overdue state of one account.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncBillingBalanceResponse
    {
        public string AccountNumber { get; set; }
        public double Balance { get; set; }
        /// <summary>
        /// Not nullable, so a missing value reads as DateTime.MinValue.
        /// </summary>
        public DateTime EarliestOverdueDate { get; set; }
        public double OverdueAmount { get; set; }
    }
}
