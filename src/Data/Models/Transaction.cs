using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A transaction of an account; TransactionDate is local time.
    /// </summary>
    public class Transaction
    {
        public string TransactionId { get; set; }
        public string AccountNumber { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public DateTime TransactionDate { get; set; }
    }
}
