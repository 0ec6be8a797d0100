namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// ErrorCode 0 means the account exists. AccountType is "postpaid" or "prepaid"; IsMyAccount
    /// tells whether it belongs to the logged-in user, and PaymentReference is used to pay it on
    /// the web.
    /// </summary>
    public class DataSyncVerifyAccountToPayAsyncResponse
    {
        public int ErrorCode { get; set; }
        public string AccountType { get; set; }
        public bool IsMyAccount { get; set; }
        public string PaymentReference { get; set; }
    }
}
