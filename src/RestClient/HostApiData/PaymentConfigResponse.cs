/*
 * Payment limits and surcharge percentages for prepaid and postpaid, all decimal, with a separate
 * minimum and maximum for each.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class PaymentConfigResponse
    {
        public decimal MinimalPaymentAmountPrepaid { get; set; }
        public decimal MaximumPaymentAmountPrepaid { get; set; }
        public decimal MinimalPaymentAmountPostPaid { get; set; }
        public decimal MaximumPaymentAmountPostPaid { get; set; }
        public decimal SurchargePercentagePrepaid { get; set; }
        public decimal SurchargePercentagePostpaid { get; set; }
    }
}
