/*
 * Fetches the logged-in user's personal details and saves them when force is set or the user's
 * schedule entry for this class has expired. A null reply or an exception gives GeneralError
 * without updating the schedule, so the next call tries again; exceptions are logged at Fatal
 * level.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class PersonalDataSyncService : ServerDataSyncService
    {
        public PersonalDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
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
                var personalDetailsResponse = await NordeVelInitialisingClient.GetPersonalDetailsAsync();
                if (personalDetailsResponse != null)
                {
                    DataRepositoryService.SavePersonalDetails(personalDetailsResponse);
                    // The schedule is updated only after the save, so a throwing save leaves the
                    // data due on the next call.
                    DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, "");
                    NotifyForNewData("");

                    return ServerRequestErrorCode.Ok;
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal,e.Message,e.StackTrace);
            }
            return ServerRequestErrorCode.GeneralError;
        }

    }
}
