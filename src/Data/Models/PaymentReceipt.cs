using SQLite;
using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A payment receipt, identified by account and receipt number; Id is the local row key.
    /// </summary>
    public class PaymentReceipt
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string AccountNumber { get; set; }
        public string PaymentId { get; set; }
        public string ReceiptNumber { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public double Amount { get; set; }
        public string CardType { get; set; }
        public string MaskedCardNumber { get; set; }
        public double Fee { get; set; }
        public double FeePercentage { get; set; }
        public double GST { get; set; }
        public string ReceiptURL { get; set; }
    }
}
