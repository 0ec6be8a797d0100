namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Asks whether one account can be paid in the app.
    /// </summary>
    public class DataSyncVerifyAccountToPayAsyncRequest
    {
        public string AccountNumber { get; set; }
    }
}
