namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Requests the payment receipts of one account.
    /// </summary>
    public class DataSyncReceiptRequest
    {
        public string AccountNumber { get; set; }
    }
}
