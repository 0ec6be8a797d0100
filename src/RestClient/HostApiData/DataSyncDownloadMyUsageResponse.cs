/*
 * ProcessResult is free text; Ok gives the one value defined here.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncDownloadMyUsageResponse
    {
        public const string Ok = "Ok";
        public string ProcessResult { get; set; }
    }
}
