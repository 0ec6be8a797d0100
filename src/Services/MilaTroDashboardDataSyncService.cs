/*
 * Downloads all MilaTro dashboards for the logged-in user and stores them. It honours a per-user
 * sync schedule and notifies listeners once new data is saved.
 */
using System;
using System.Threading.Tasks;

using BralaVik.RestClient.Clients;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class MilaTroDashboardDataSyncService : ServerDataSyncService
    {
        public MilaTroDashboardDataSyncService(System.TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        /// <summary>
        /// The expiry check comes before the HasMilaTro check, so the schedule is only ever updated
        /// for users who have the feature.
        /// </summary>
        protected async override Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The empty string is the account key, so one schedule entry covers the whole user
            // rather than each account.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, this.RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            // Users without MilaTro get DataIsAlreadyUpToDate, and no request is sent.
            if (SessionInfo.UserInfo.HasMilaTro)
            {
                try
                {
                    try
                    {
                        var result = await NordeVelBillingClient.GetAllMilaTroDashboardsAsync();

                        // Saving, the schedule update and the notification happen only after the
                        // fetch succeeds; an exception at any of these steps skips the rest and
                        // ends in GeneralError.
                        DataRepositoryService.SaveMilaTroDashboards(result);

                        DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");

                        // The empty account number passed to the notification matches the
                        // user-wide schedule key.
                        NotifyForNewData("");

                        return ServerRequestErrorCode.Ok;
                    }
                    catch (Exception ex)
                    {
                        Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                    }
                }
                catch (Exception ex)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                }
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.DataIsAlreadyUpToDate;
        }
    }
}
