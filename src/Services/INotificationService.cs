/*
 * Mixes awaitable calls for settings, history and acknowledgements with synchronous calls for the
 * push token and for received pushes.
 */
using System.Threading.Tasks;
using BralaVik.Data.Models;

namespace BralaVik.Services
{
    /// <summary>
    /// Push registration, the notification history and notification settings.
    /// </summary>
    public interface INotificationService
    {
        Task<bool> SetNotificationSettingsAsync(NotificationSetting settings);
        Task GetNotificationListAsync();
        Task AcknowledgeNotification(string notificationId);
        /// <summary>
        /// Takes no id, unlike AcknowledgeNotification.
        /// </summary>
        Task RetryAcknowledgeNotification();
        /// <summary>
        /// Returns a bool?, like the client's GetNotificationRegistrationAsync.
        /// </summary>
        Task<bool?> SetupPushNotifications();
        void RegisterPushToken(string token, PlatformType platform);
        void HandleReceivedPushNotification();
    }
}
