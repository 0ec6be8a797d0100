/*
 * History request by device id, with a ContinuationToken string.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationHistoryRequest
    {
        public string DeviceId { get; set; }
        public string ContinuationToken { get; set; }
    }
}
