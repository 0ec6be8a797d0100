/*
 * Wraps a stored receipt and formats its transaction time through DateTimeUtil; set Model before
 * reading the display string.
 */
using BralaVik.Helpers;
using static BralaVik.Data.Models.PaymentReceipt;

namespace BralaVik.Models
{
    public class PaymentReceipt
    {
        public Data.Models.PaymentReceipt Model { get; set; }
        public string DisplayTransactionDateTime { get { return DateTimeUtil.ToString(Model.TransactionDateTime); } }
    }
}
