/*
 * Request naming one notification by id to acknowledge.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationAcknowledgeRequest
    {
        public string NotificationId { get; set; }
    }
}
