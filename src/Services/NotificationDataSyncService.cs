/*
 * Syncs server notifications for the logged-in user and shows each unacknowledged one as a modal
 * popup. The fetch runs only when no modal page is open. The call then waits until every modal is
 * closed before it updates the sync schedule and raises NotifyForNewData.
 */
using BralaVik.RestClient.HostApiData;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BralaVik.Services.Interfaces;
using BralaVik.Pages;
using BralaVik.Helpers;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Models;

namespace BralaVik.Services
{
    public class NotificationDataSyncService : ServerDataSyncService
    {
        INavigationService _navigationService;
        public NotificationDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
            _navigationService = DependencyInjectionManager.Resolve<INavigationService>();
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // Pruning runs before the expiry check, so old notifications are removed on every
            // call, even when no fetch follows.
            DataRepositoryService.NotificationRepository.DeleteOlderThan(30);
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                    return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            try
            {
                // If a modal is already open, the fetch and popups are skipped, but the schedule
                // is still updated below.
                if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                {
                    await NotificationService.GetInstance().GetNotificationListAsync();
                    var unackedList = DataRepositoryService.NotificationRepository.GetUnAcknowledgedList("AllType");
                    
                    // Popups are pushed one after another on the main thread, with a 300 ms pause
                    // between pushes.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        foreach (var item in unackedList)
                        {
                            var jsonString = JsonConvert.SerializeObject(item);
                            await _navigationService.PushModalAsync<NotificationPopupPage>(item);
                            await Task.Delay(300);
                        }
                    });

                    await NotificationService.GetInstance().RetryAcknowledgeNotification();

                    // Polls every 500 ms, so this task does not complete until the user has
                    // dismissed all modal pages.
                    while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        await Task.Delay(500);
                    }
                }

                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");
                NotifyForNewData("");
            }
            catch(Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }
            return ServerRequestErrorCode.Ok;
        }
    }
}
