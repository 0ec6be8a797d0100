namespace BralaVik.Data.Models
{
    /// <summary>
    /// Ledger of one property. LedgerJson holds a list of Models.MilaTroLedger and DiscountJson a
    /// list of Models.MilaTroLedgerDiscount, as JSON.
    /// </summary>
    public class MilaTroLedgers
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public string BreachState { get; set; }
        public string LedgerJson { get; set; }
        public string DiscountJson { get; set; }
    }
}
