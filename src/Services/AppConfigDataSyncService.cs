/*
 * Refreshes the app configuration. It fetches the configuration from the initialising client,
 * saves it, reloads ConfigInfo from the store, records the sync in the schedule and notifies
 * listeners. The run is skipped unless it is forced or the schedule for this class and user has
 * expired. Every failure inside GetDataAsync, including the exception thrown when no configuration
 * arrives, is reported as GeneralError and leaves the schedule unchanged, so a later run retries.
 */
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static BralaVik.Helpers.Logging;

namespace BralaVik.Services
{
    public class AppConfigDataSyncService : ServerDataSyncService
    {
        public AppConfigDataSyncService(TimeSpan requestExpiry, bool syncOnLogin)
            : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            try
            {
                // update could have been triggered elsewhere so check again
                if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name))
                {
                    return ServerRequestErrorCode.DataIsAlreadyUpToDate;
                }

                var rec = new string(SessionInfo.UserInfo.AuthToken?.ToCharArray());

                await GetConfigDataFromServer();

                // Must follow the save, because ReadFromDb reads from the local repositories, not
                // from the response.
                ConfigInfo.ReadFromDb();

                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name, SessionInfo.UserInfo.Name);

                NotifyForNewData();

                return ServerRequestErrorCode.Ok;
            }
            catch
            {
                return ServerRequestErrorCode.GeneralError;
            }
        }

        async Task GetConfigDataFromServer()
        {
            // Request errors are logged and leave configuration null, so they take the same path
            // as an empty response.
            DataSyncConfigurationResponse configuration = null;

            try
            {
                configuration = await NordeVelInitialisingClient.GetConfigurationAsync();
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Level.Error, ex.Message, ex.StackTrace);
            }

            if (configuration == null)
            {
                // Only a logged-out user with no stored host APIs is told that the server is
                // unreachable and has the app closed. With stored APIs the app keeps running on
                // the saved configuration.
                if (SessionInfo.UserInfo.IsLoggedOut)
                {
                    var apis = DataRepositoryService.HostApiRepository.GetList().ToList();

                    if (apis.Count == 0)
                    {
                        IPopUpService _popupService = DependencyInjectionManager.Resolve<BralaVik.Services.Interfaces.IPopUpService>();
                        await _popupService.Alert("We are sorry. The app cannot connect to the server at this time.\n\nPlease try again later", "Exit");
                        
                        DependencyService.Get<BralaVik.Helpers.IApplicationUtilities>().CloseApplication();
                    }
                }
                // Thrown in every null case, even after the close request, so GetDataAsync returns
                // GeneralError.
                throw new Exception("Sorry, we couldn't connect to the server.\n\nPlease try again later");
            }

            // Save Configuration
            DataRepositoryService.SaveConfiguration(configuration);
        }
    }
}
