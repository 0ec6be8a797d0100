namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Asks the back end to verify one account number before it is added.
    /// </summary>
    public class DataSyncAccountVerifyRequest
    {
        public string AccountNumber { get; set; }
    }
}
