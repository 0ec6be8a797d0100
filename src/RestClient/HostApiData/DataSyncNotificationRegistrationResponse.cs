/*
 * Registration result reduced to a single Success flag.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationRegistrationResponse
    {
        public bool Success { get; set; }
    }
}
