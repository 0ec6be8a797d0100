/*
 * Record of a completed payment: receipt and account numbers, method, time and amount paid as a
 * decimal.
 */
using System;

namespace BralaVik.Models
{
    public class PayPaymentDetails
    {
        public string ReceiptNumber { get; set; }
        public string AccountNumber { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime PaymentDateTime { get; set; }
        public decimal AmountPaid { get; set; }
    }
}
