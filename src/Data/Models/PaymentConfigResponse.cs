namespace BralaVik.Data.Models
{
    /// <summary>
    /// The cached payment settings. The merchant fees are percentages; the limits are dollars.
    /// </summary>
    public class PaymentConfigResponse
    {
        public double MerchantFeePrePaid { get; set; }
        public double MerchantFeePostPaid { get; set; }
        public decimal MinimalPaymentAmountPrepaid { get; set; }
        public decimal MaximumPaymentAmountPrepaid { get; set; }
        public decimal MinimalPaymentAmountPostPaid { get; set; }
        public decimal MaximumPaymentAmountPostPaid { get; set; }
    }
}
