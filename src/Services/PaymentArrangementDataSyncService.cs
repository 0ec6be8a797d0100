/*
 * Fetches the logged-in user's payment arrangements and stores them when force is set or the
 * user's schedule entry for this class has expired. Ok is returned only after the save, the
 * schedule update and NotifyForNewData have all run. Any exception on that path is logged and
 * gives GeneralError, and the schedule stays as it was, so the next call fetches again.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class PaymentArrangementDataSyncService : ServerDataSyncService
    {
        public PaymentArrangementDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                    return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            try
            {
                try
                {
                    DataRepositoryService.SavePaymentArrangements(await NordeVelBillingClient.GetAllPaymentArrangementsAsync());
                    DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");
                    NotifyForNewData("");
                    return ServerRequestErrorCode.Ok;
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
            }

            // Reached only when an exception was caught above.
            return ServerRequestErrorCode.GeneralError;
        }
    }
}
