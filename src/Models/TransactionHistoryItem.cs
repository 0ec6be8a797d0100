/*
 * One transaction row with its statement id, description and balance, the raw date and amount, and
 * preformatted DisplayDate and DisplayAmount strings that are set separately from the raw values.
 */
using BralaVik.RestClient.HostApiData;
using System;

namespace BralaVik.Models
{
    /// <summary>
    /// Transaction history item added by BralaVik
    /// </summary>
    public class TransactionHistoryItem
    {
        public string StatementDesc { get; set; }
        public long StatementId { get; set; }
        public double StatementBalance { get; set; }
        public DateTime Date { get; set; }
        public string DisplayDate { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public string DisplayAmount { get; set; }
    }
}
