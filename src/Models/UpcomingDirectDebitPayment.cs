using System;

namespace BralaVik.Models
{
    /// <summary>
    /// An item in the upcoming payments view
    /// </summary>
    public class UpcomingDirectDebitPayment
    {
        public DateTime PaymentDateTime { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public bool DisplayDescription { get; set; }
        /// <summary>
        /// Always the opposite of DisplayDescription, so a row shows either the description or all
        /// fields.
        /// </summary>
        public bool DisplayAll { get { return !DisplayDescription; } }
    }

}
