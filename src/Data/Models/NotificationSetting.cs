using SQLite;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A notification setting of one property, identified by ConsumerNumber and TypeId (a
    /// SettingType name).
    /// </summary>
    public class NotificationSetting
    {
        /// <summary>
        /// The setting kinds, named as in DataSyncNotificationSettingsId.
        /// </summary>
        public enum SettingType
        {
            Outages,
            Usage,
            Billing,
            Payments,
            BillPrediction
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public string TypeId { get; set; }
        public string DisplayName { get; set; }
        public string Details { get; set; }
        public bool Active { get; set; }
        public string Value { get; set; }
    }
}
