/*
 * One card payment receipt: the amount, the masked card, the fee, the GST and a receipt link.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncReceiptResponse
    {
        public string AccountNumber { get; set; }
        public string TransactionId { get; set; }
        public string ReceiptNumber { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public double AmountPaid { get; set; }
        public string CardType { get; set; }
        public string MaskedCardNumber { get; set; }
        public double Fee { get; set; }
        /// <summary>
        /// Fee and FeePercentage arrive as separate values, and nothing here derives one from the
        /// other.
        /// </summary>
        public double FeePercentage { get; set; }
        public double GST { get; set; }
        public string ReceiptURL { get; set; }
    }
}
