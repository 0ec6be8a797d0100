/*
 * Keeps this device's push-notification state and passes notification settings, list fetches and
 * acknowledgements to the notification REST client, storing results in the local repositories. The
 * push token record is keyed by device id. RegisterPushToken creates or updates it and marks it
 * unregistered when the token is new or changed. SetupPushNotifications later reads that record,
 * asks the backend, and marks it registered on success. A received push forces the notification
 * and outage sync services to refresh. Most backend errors are logged rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Shared instance, created lazily by GetInstance and reused by every caller afterwards.
        /// </summary>
        static NotificationService _instance;

        public static INotificationService GetInstance()
        {
            if(_instance == null)
            {
                _instance = new NotificationService();
            }
            return _instance;
        }

        /// <summary>
        /// Copies the model's fields one to one, with TypeId going into NotificationType. There is
        /// no try/catch here, so client exceptions reach the caller, and the client's bool is
        /// returned unchanged.
        /// </summary>
        public async Task<bool> SetNotificationSettingsAsync(NotificationSetting settings)
        {
            var res = await NordeVelNotificationClient.SetNotificationSettings(new DataSyncNotificationSettingsRequest
            { Active = settings.Active,
                ConsumerNumber = settings.ConsumerNumber,
                NotificationType = settings.TypeId,
                Value = settings.Value,
                AccountNumber = settings.AccountNumber
            });

            return res;
        }

        public async Task GetNotificationListAsync()
        {
            try
            {
                var notifications = await NordeVelNotificationClient.GetNotificationList();
                // Saving only happens if the fetch completes. If it throws, nothing is stored and
                // the error is only logged.
                DataRepositoryService.SaveNotifications(notifications);
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
        }

        public async Task AcknowledgeNotification(string notificationId)
        {
            try
            {
                var ackReply = await NordeVelNotificationClient.AcknowledgeNotification(notificationId);

                // The local acknowledgement flag is set only when the backend reports success. An
                // unsuccessful reply or an exception leaves the local flag as it was.
                if(ackReply.Success)
                {
                    DataRepositoryService.NotificationRepository.UpdateAcknowledgementFromBackend(notificationId, true);
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "NotificationAcknowledge not successful", "");
                }
             }
            catch(Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
}

        public async Task RetryAcknowledgeNotification()
        {
            // A null list means there is nothing to retry and the method returns at once.
            var notiList = DataRepositoryService.NotificationRepository.GetBackendAcknowledgeFailedList();
            if (notiList == null)
                return;
            foreach(var item in notiList)
            {
                // Each retry is awaited in turn, so they run one at a time.
                // AcknowledgeNotification catches its own exceptions, so one failure does not stop
                // the loop.
                await AcknowledgeNotification(item.NotificatioId);
                // Logged after every attempt, whatever its outcome.
                Logging.GetInstance().Log(Logging.Level.Debug, "Retry of NotificationAcknowledgment", $"Notification Id: {item.NotificatioId}");

            }
        }

        /// <summary>
        /// Registers device for push notifications, should be called at least once when starting the app
        /// </summary>
        /// <returns>the backend registration result; false if no push token is stored; null if the request failed</returns>
        public async Task<bool?> SetupPushNotifications()
        {
            // Stays null if the request throws, so callers can tell a failed request apart from a
            // backend answer of false.
            bool? registrationSuccess = null;
            var notificationAuthRepo = DataRepositoryService.NotificationTokenRepository;
            var notificationAuth = notificationAuthRepo.GetById(DependencyService.Get<IAppInfo>().DeviceId);
            // No stored record for this device id means no token has been saved yet. That case
            // returns false, not null.
            if(notificationAuth == null)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, "Push Notification Setup failed", "");
                return false;
            }

            try
            {
                //Check if user is already registered
                registrationSuccess = await NordeVelNotificationClient.GetNotificationRegistrationAsync(notificationAuth);

                // Only an explicit true marks the record as registered and saves it. False or null
                // leaves the stored record untouched.
                if (registrationSuccess.HasValue && registrationSuccess.Value)
                {
                    //If success save update result in notificationAuth data -> harmonizes with token notifications
                    notificationAuth.RegisteredWithBackend = true;
                    notificationAuthRepo.Save(notificationAuth);
                    Logging.GetInstance().Log(Logging.Level.Debug, "Push Notification Setup successfully completed", "");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
            }
            // Example: the backend answers false, so false is returned and the record is
            // unchanged. If the request throws instead, null is returned.
            return registrationSuccess;
        }

        public void RegisterPushToken(string token, PlatformType platform)
        {
            var notificationAuthRepo = DataRepositoryService.NotificationTokenRepository;
            NotificationAuth notificationAuth;
            var appInfo = DependencyService.Get<IAppInfo>();
            // A null or empty token stores nothing and keeps any existing record as it is.
            if (string.IsNullOrEmpty(token))
                return;
            if(notificationAuthRepo.TokenExists(appInfo.DeviceId))
            {
                Logging.GetInstance().Log(Logging.Level.Info, "notifications token exists", "");
                notificationAuth = notificationAuthRepo.GetById(appInfo.DeviceId);
                // A missing or different stored token is replaced, and RegisteredWithBackend is
                // reset to false until SetupPushNotifications confirms the new token. If the token
                // matches, the record keeps its flag. The platform of an existing record is never
                // updated here.
                if(string.IsNullOrEmpty(notificationAuth.Token) ||
                    !notificationAuth.Token.Equals(token))
                {
                    Logging.GetInstance().Log(Logging.Level.Info, "notifications token out of date", "");
                    notificationAuth.Token = token;
                    notificationAuth.RegisteredWithBackend = false;
                    Logging.GetInstance().Log(Logging.Level.Info, "Saving notification token to DB", "");

                }
            }
            else
            {
                Logging.GetInstance().Log(Logging.Level.Info, "notifications token does not exist, creating new token object", "");
                // A new record starts unregistered, with the platform stored as the enum's name.
                notificationAuth = new NotificationAuth
                {
                    DeviceId = appInfo.DeviceId,
                    Platform = platform.ToString(),
                    Token = token,
                    RegisteredWithBackend = false
                };
            }
            Logging.GetInstance().Log(Logging.Level.Info, "Saving notification token to DB", "");
            // Runs after both branches, so an unchanged existing record is saved again too.
            DataRepositoryService.NotificationTokenRepository.Save(notificationAuth);
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and its exceptions do not reach
        /// them. The notification refresh finishes before the outage refresh starts.
        /// </summary>
        public async void HandleReceivedPushNotification()
        {
            //If notification system is extended to dynamically create notification content -> notification content has to
            //be parsed and stored before processing notification, since notifications are ordered by datetime
            //multiple notifications can be parsed at once
            await DataSyncServiceManager.GetInstance().ForceRefresh<NotificationDataSyncService>();
            await DataSyncServiceManager.GetInstance().ForceRefresh<OutageDataSyncService>();

        }
    }
}
