using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// Shape shared by the payment arrangement and direct debit tables: one due payment of an
    /// account.
    /// </summary>
    public abstract class ScheduledPayment
    {
        public string AccountNumber { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public DateTime DueDate { get; set; }
    }
}
