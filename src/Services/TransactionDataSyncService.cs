/*
 * Refreshes all transactions from the billing client when the per-user schedule has expired or the
 * call is forced. It then saves them, moves the schedule forward, reloads the session's account
 * information and notifies subscribers.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;

namespace BralaVik.Services
{
    public class TransactionDataSyncService : ServerDataSyncService
    {
        #region Constructors

        public TransactionDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            try
            {
                DataRepositoryService.SaveTransactions(await NordeVelBillingClient.GetTransactionsAsync());
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                    SessionInfo.UserInfo.Name, "");
                // Runs only after the save and the schedule update succeed, and before the
                // notification. A throw here leaves the schedule moved forward but sends no
                // message and returns GeneralError.
                SessionInfo.LoadAccountInfos();

                NotifyForNewData();
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }

        #endregion
    }
}
