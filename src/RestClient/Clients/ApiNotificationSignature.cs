/*
 * Route segments for notification registration, settings, history and acknowledgement.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiNotificationSignature
    {
        public const string GetNotificationRegistrationTag = "management/register";
        /// <summary>
        /// Same text as ApiPaymentSignature.PaymentConfig; both are config.
        /// </summary>
        public const string NotificationSettingsTag = "config";
        public const string GetNotificationListTag = "history";
        public const string AcknowledgeNotificationTag = "management/acknowledge";
    }
}
