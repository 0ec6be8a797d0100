/*
 * One setting entry: type, display name, Active flag and Value, scoped by consumer and account
 * numbers.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationSettingsRequest
    {
        public string NotificationType { get; set; }
        public string DisplayName { get; set; }
        public bool Active { get; set; }
        public string Value { get; set; }
        public string ConsumerNumber { get; set; }
        public string AccountNumber { get; set; }
    }
}
