/*
 * Declares the notification service calls: the registration check, the history list, the settings
 * update and the acknowledgement of one notification by its id.
 */
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.RestClient.Clients
{
    /// <summary>
    /// The calls of the notification service.
    /// </summary>
    public interface IHPSyncNotificationClient
    {
        /// <summary>
        /// The result is a nullable bool, so callers get three possible outcomes.
        /// </summary>
        Task<bool?> GetNotificationRegistrationAsync(NotificationAuth notificationAuth);
        Task<DataSyncNotificationHistoryResponse> GetNotificationList();
        Task<bool> SetNotificationSettings(DataSyncNotificationSettingsRequest settings);
        Task<DataSyncNotificationAcknowledgeResponse> AcknowledgeNotification(string notificationId);
    }
}
