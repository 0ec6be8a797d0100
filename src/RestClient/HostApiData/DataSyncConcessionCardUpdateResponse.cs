namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// ErrorCode is "Ok" on success.
    /// </summary>
    public class DataSyncConcessionCardUpdateResponse
    {
        public string ErrorCode { get; set; }
    }
}
