/*
 * Payment route segments split into postpaid and prepaid groups, plus shared config and receipts
 * paths.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiPaymentSignature
    {
        public const string PayTag = "postpaid/pay";
        public const string DetailsTag = "postpaid/details";

        public const string AccountValidateTag = "prepaid/account/validate";
        public const string PrepaidTag = "prepaid";
        public const string PrepaidSubmitTag = "prepaid/submit";
        public const string PaymentDetailsTag = "prepaid/payment/details";

        public const string PaymentConfig = "config";
        /// <summary>
        /// Plural receipts, while ApiBillingSignature.ReceiptsTag is the singular receipt.
        /// </summary>
        public const string ReceiptsTag = "receipts";
    }
}
