namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Removes one account from the user's login.
    /// </summary>
    public class DataSyncAccountRemoveRequest
    {
        public string AccountNumber { get; set; }
    }
}
