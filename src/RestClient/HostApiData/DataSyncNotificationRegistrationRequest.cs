/*
 * Registration data made of Platform, PnsHandle and DeviceId strings.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationRegistrationRequest
    {
        public string Platform { get; set; }
        public string PnsHandle { get; set; }
        public string DeviceId { get; set; }
    }
}
