/*
 * Logging request carrying only a Type string.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncLoggingRequest
    {
        public string Type { get; set; }
    }
}
