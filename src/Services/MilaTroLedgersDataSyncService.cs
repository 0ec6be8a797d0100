/*
 * Downloads all MilaTro ledgers for the logged-in user and stores them, in the same order as the
 * dashboard sync: schedule check, feature check, save, schedule update, then notification.
 */
using System;
using System.Threading.Tasks;

using BralaVik.RestClient.Clients;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class MilaTroLedgersDataSyncService : ServerDataSyncService
    {
        public MilaTroLedgersDataSyncService(System.TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        protected async override Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // Unless forced, a single user-wide schedule entry (empty account key) decides whether
            // the ledgers are fetched at all.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, this.RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            // Without MilaTro the method reports DataIsAlreadyUpToDate and makes no request.
            if (SessionInfo.UserInfo.HasMilaTro)
            {
                try
                {
                    try
                    {
                        var result = await NordeVelBillingClient.GetAllMilaTroLedgersAsync();

                        DataRepositoryService.SaveMilaTroLedgers(result);

                        DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");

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
                // Any failure while fetching, saving or notifying is logged and reported as
                // GeneralError; the schedule is only updated after the save succeeds.
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.DataIsAlreadyUpToDate;
        }
    }
}
