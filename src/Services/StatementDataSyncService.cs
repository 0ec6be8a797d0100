/*
 * Refreshes every statement for the logged-in user when the schedule has expired or the call is
 * forced. It then saves them, moves the schedule forward and notifies subscribers with an empty
 * account number.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;

namespace BralaVik.Services
{
    public class StatementDataSyncService : ServerDataSyncService
    {
        #region Constructors

        public StatementDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The empty account number gives one schedule entry per user for this service, and the
            // synchronous flag is not read here.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            try
            {
                DataRepositoryService.SaveStatements(await NordeVelBillingClient.GetAllStatementsAsync());
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                SessionInfo.UserInfo.Name, "");

                NotifyForNewData();
            }
            catch (Exception ex)
            {
                // An exception from the fetch or the save skips the schedule update and the
                // notification, so the next unforced sync tries again.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }

        #endregion
    }
}
