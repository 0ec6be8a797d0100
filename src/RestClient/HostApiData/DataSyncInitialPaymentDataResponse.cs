/*
 * Payment start result; ErrorCode is nullable here, unlike the int ErrorCode in
 * DataSyncPaymentDetailsResponse.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncInitialPaymentDataResponse
    {
        public bool Success { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string TransactionId { get; set; }
        public string PaymentProviderURL { get; set; }
    }
}
