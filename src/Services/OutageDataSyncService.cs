/*
 * Fetches outage data and stores it through DataRepositoryService when force is set or this
 * class's schedule entry has expired. The schedule is checked and updated with an empty user name,
 * so one entry covers all users.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{   public class OutageDataSyncService : ServerDataSyncService
    {
        public OutageDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, RequestedExpiry, "", ""))
            {
                    return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            DataSyncOutageResponse response = null;
            try
            {
                // Any exception from the client is reported as Timeout, whatever its cause.
                response = await NordeVelOutageClient.GetOutageAsync();
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                return ServerRequestErrorCode.Timeout;
            }

            if (response != null)
            {
                DataRepositoryService.SaveOutages(response);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, "", "");
                NotifyForNewData("");
            }
            else
            {
                // A null response leaves the schedule untouched, so the next call tries again.
                return ServerRequestErrorCode.GeneralError;
            }


            return ServerRequestErrorCode.Ok;
        }
    }
}
