/*
 * Settings category names; Outages is plural here, unlike the Outage value in
 * DataSyncNotificationId.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationSettingsId
    {
        public const string Outages = "Outages";
        public const string Usage = "Usage";
        public const string Billing = "Billing";
        public const string Payments = "Payments";
        public const string BillPrediction = "BillPrediction";
    }
}
