/*
 * Fetches the user's concession data from the billing client and saves it locally, as a sync task
 * run by the ServerDataSyncService base. Unforced calls return early while the schedule still
 * counts the data as fresh. Only a non-null response is saved, stamps the schedule and notifies
 * listeners; a null response yields GeneralError.
 */
using BralaVik.Helpers;
using BralaVik.RestClient;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using System;
using System.Threading.Tasks;

namespace BralaVik.Services
{
    public class ConcessionDataSyncService : ServerDataSyncService
    {
        public ConcessionDataSyncService(TimeSpan requestExpiry, bool syncOnLogin)
            : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The schedule is keyed by this class's name and the user name, with an empty third
            // key.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, ""))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            DataSyncConcessionResponse concession = null;
            try
            {
                concession = await NordeVelBillingClient.GetConcessionAsync();
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Helpers.Logging.Level.Error, ex.Message, ex.StackTrace);
                // Any exception from the fetch, whatever its cause, is reported as Timeout rather
                // than GeneralError; nothing is saved or stamped, so a later call retries.
                return ServerRequestErrorCode.Timeout;
            }

            if (concession != null)
            {
                DataRepositoryService.SaveConcession(concession);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name, SessionInfo.UserInfo.Name, "");
                NotifyForNewData("");
            }
            else
            {
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }
    }
}
