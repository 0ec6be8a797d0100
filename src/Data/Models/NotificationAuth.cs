using SQLite;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// The device's push notification token and whether the back end has registered it.
    /// </summary>
    public class NotificationAuth
    {
        [PrimaryKey]
        public string DeviceId { get; set; }
        public string Platform { get; set; }
        public string Token { get; set; }
        public bool RegisteredWithBackend { get; set; }
    }
}
