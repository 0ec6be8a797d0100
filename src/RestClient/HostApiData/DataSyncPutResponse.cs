namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Outcome of a request that only stores data; ErrorMessage says why it failed.
    /// </summary>
    public class DataSyncPutResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
