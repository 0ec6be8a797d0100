/*
 * Refreshes tracker rules from the initialising client when the per-user schedule has expired or
 * the call is forced. It then saves them, moves the schedule forward and notifies subscribers with
 * an empty account number.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;

namespace BralaVik.Services
{
    public class TrackerRulesDataSyncService : ServerDataSyncService
    {
        #region Constructors

        public TrackerRulesDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // Keyed by this class's name, the user's name and an empty account number, so there is
            // one schedule entry per user.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            try
            {
                DataRepositoryService.SaveTrackerRules(
                    await NordeVelInitialisingClient.GetTrackerRulesAsync());
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                    SessionInfo.UserInfo.Name, "");
                NotifyForNewData();
            }
            catch (Exception ex)
            {
                // A failure skips the schedule update, so the rules are requested again on the
                // next unforced sync.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }

        #endregion
    }
}
