/*
 * Runs a repeating timer that, every 30 seconds unless stopped, checks whether this device's
 * stored notification token still needs registering with the backend. If it does,
 * push-notification setup runs on a background task, but only when there is internet access.
 * Stopping only sets a flag that the timer callback checks.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class BackgroundSynchroniseService : IBackgroundSynchroniseService
    {
        private const double RegisterForNotificationsUpdateIntervalSeconds = 30;
        private const double NotificationUpdateIntervalSeconds = 300; // 5 mins
        /// <summary>
        /// Marked volatile because it is written by Start/Stop and read inside the timer callback.
        /// </summary>
        private volatile bool _stopTasks;

        public void StartBackgroundSynchronisation()
        {
            _stopTasks = false;

            StartIncomingBackgroundServiceUpdates(); // Notifications
        }

        public void StopBackgroundSynchronisation()
        {
            _stopTasks = true;
        }


        private void StartIncomingBackgroundServiceUpdates()
        {
            try
            {
                Device.StartTimer(TimeSpan.FromSeconds(RegisterForNotificationsUpdateIntervalSeconds), () =>
                {
                    if (!_stopTasks)
                    {
                        RegisterForNotifications();
                    }

                    // Returning true keeps the timer repeating, so after Stop it keeps firing and
                    // just does nothing until Start clears the flag.
                    return true;
                });
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when there is no stored token for this device or it is already registered.
        /// Otherwise it starts setup without awaiting it, so the timer is not held up. It returns
        /// false on every path.
        /// </summary>
        private bool RegisterForNotifications()
        {
            var tokenDetails = DataRepositoryService.NotificationTokenRepository.GetById(DependencyService.Get<IAppInfo>().DeviceId);

            if (tokenDetails == null || tokenDetails.RegisteredWithBackend)
            {
                return false;
            }

            Logging.GetInstance().Log(Logging.Level.Debug, "-- Background Task --", "Register for notifications");
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Only register if there is network!
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await NotificationService.GetInstance().SetupPushNotifications();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from setup are caught here inside the task, since nothing awaits
                    // the started task.
                    Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                }
            });

            return false;
        }

    }
}
