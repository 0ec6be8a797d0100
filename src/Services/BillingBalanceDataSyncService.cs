/*
 * Refreshes the signed-in user's billing balance from the billing client and stores it locally, as
 * one concrete sync task run by the ServerDataSyncService base. Unless forced, it returns early
 * while the schedule says the data is still fresh; otherwise it saves the balance, stamps the
 * schedule, reloads account infos and notifies listeners.
 */
using System;
using System.Threading.Tasks;

using BralaVik.Helpers;
using BralaVik.RestClient;
using BralaVik.RestClient.Clients;

namespace BralaVik.Services
{
    public class BillingBalanceDataSyncService : ServerDataSyncService
    {
        public BillingBalanceDataSyncService(TimeSpan requestExpiry, bool syncOnLogin)
            : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The schedule is keyed by this class's name plus the user name, so each sync type and
            // user expires separately.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            ServerRequestErrorCode result;
            try
            {
                var balance = await NordeVelBillingClient.GetBillingBalanceAsync();
                DataRepositoryService.SaveBillingBalance(balance);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name, SessionInfo.UserInfo.Name, "");
                SessionInfo.LoadAccountInfos();
                NotifyForNewData("");
                result = ServerRequestErrorCode.Ok;
            }
            catch (Exception ex)
            {
                // A failure before UpdateSchedule leaves the schedule unstamped, so the next
                // unforced call fetches again.
                Logging.GetInstance().Log(Helpers.Logging.Level.Error, ex.Message, ex.StackTrace);
                result = ServerRequestErrorCode.GeneralError;
            }

            return result;
        }
    }
}
