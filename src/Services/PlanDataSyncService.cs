/*
 * Fetches all plans, saves them and reloads configuration from the database when force is set or
 * the user's schedule entry for this class has expired. Failures map to three codes: an exception
 * from the fetch gives Timeout, a null reply gives GeneralError, and an exception anywhere else
 * gives ExceptionError.
 */
using BralaVik.RestClient.HostApiData;
using BralaVik.RestClient.Clients;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class PlanDataSyncService : ServerDataSyncService
    {
        public PlanDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            try
            {
                if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, ""))
                {
                        return ServerRequestErrorCode.DataIsAlreadyUpToDate;
                }
                
                List<DataSyncPlanResponse> response = null;
                try
                {
                    response = await NordeVelBillingClient.GetAllPlansAsync();
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                    return ServerRequestErrorCode.Timeout;
                }

                if (response != null)
                {
                    DataRepositoryService.SavePlans(response);
                    // Reloads ConfigInfo from the database after the plans are saved and before
                    // the schedule is marked fresh.
                    ConfigInfo.ReadFromDb();
                    DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");
                    NotifyForNewData("");
                    return ServerRequestErrorCode.Ok;
                }
                return ServerRequestErrorCode.GeneralError;
            }
            catch (Exception e)
            {
                              Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                              return ServerRequestErrorCode.ExceptionError;
            }
        }
    }
}
