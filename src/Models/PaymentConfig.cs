/*
 * Payment settings holding merchant fees and the minimum and maximum buy-power values, each split
 * between prepaid and postpaid accounts.
 */
namespace BralaVik.Models
{
    public class PaymentConfig
    {
        public double MerchantFeePostPaid { get; set; }
        public double MerchantFeePrePaid { get; set; }
        public double MaxBuyPowerValuePrePaid { get; set; }
        public double MinBuyPowerValuePrePaid { get; set; }
        public double MaxBuyPowerValuePostPaid { get; set; }
        public double MinBuyPowerValuePostPaid { get; set; }
    }
}
