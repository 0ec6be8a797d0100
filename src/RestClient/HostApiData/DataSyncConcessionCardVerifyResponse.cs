namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// ErrorCode is "Ok", "AlreadyInUse" or "NotContactOfAccount".
    /// </summary>
    public class DataSyncConcessionCardVerifyResponse
    {
        public string ErrorCode { get; set; }
        public string CardType { get; set; }
        public string ConsumerNumber { get; set; }
    }
}
