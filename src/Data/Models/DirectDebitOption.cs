using SQLite;
using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A stored direct debit choice, at most one per OptionType ("PayAsYouGo" or "PayByTheDueDate")
    /// and account. PaymentMethod is "BankAccount" or "Card"; PaymentToken is the token of the
    /// stored bank account or card.
    /// </summary>
    public class DirectDebitOption
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string AccountNumber { get; set; }
        public string OptionType { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentToken { get; set; }
        public double Amount { get; set; }
        public string Frequency { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
