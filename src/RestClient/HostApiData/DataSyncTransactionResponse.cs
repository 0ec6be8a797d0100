/*
 * One account transaction. TransactionDate is a DateTimeOffset, so it keeps its offset, unlike the
 * DateTime fields of the other responses.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncTransactionResponse
    {
        public string TransactionId { get; set; }
        public string AccountNumber { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public DateTimeOffset TransactionDate { get; set; }
    }
}
