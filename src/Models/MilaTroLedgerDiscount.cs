namespace BralaVik.Models
{
    /// <summary>
    /// Plain data with no change notification. Display order comes from Order.
    /// </summary>
    public class MilaTroLedgerDiscount
    {
        /// <summary>
        /// The amount of discount
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// True if the discount is active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// The order this discount should be displayed
        /// </summary>
        public int Order { get; set; }
    }
}
