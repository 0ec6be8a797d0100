/*
 * Payment details keyed by TransactionId; the money values AmountPaid, Fee, FeePercentage and GST
 * are decimal, while ErrorCode is a plain int that defaults to zero.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPaymentDetailsResponse
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool TransactionFinished { get; set; }
        public string TransactionId { get; set; }
        public string ReceiptNumber { get; set; }
        public string AccountNumber { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public decimal AmountPaid { get; set; }
        public decimal Fee { get; set; }
        public decimal FeePercentage { get; set; }
        public decimal GST { get; set; }
        public string ReceiptURL { get; set; }
        /// <summary>
        /// Only a flag; no details of the other card are kept here.
        /// </summary>
        public bool HasPaidWithOtherCard { get; set; }
    }
}
