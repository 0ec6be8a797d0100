/*
 * Acknowledgement result reduced to a single Success flag.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationAcknowledgeResponse
    {
        public bool Success { get; set; }
    }
}
