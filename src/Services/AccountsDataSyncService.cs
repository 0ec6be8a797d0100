/*
 * Syncs the user's billing accounts from the server into the local store and then rebuilds the
 * in-memory session from that store. A run is skipped unless it is forced or the schedule says the
 * data has expired. After a successful save it reloads SessionInfo, records the sync time and
 * notifies listeners, in that order.
 */
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using System;
using System.Threading.Tasks;
using BralaVik.RestClient.Clients;
using static BralaVik.Helpers.Logging;

namespace BralaVik.Services
{
    public class AccountsDataSyncService : ServerDataSyncService
    {
        public AccountsDataSyncService(TimeSpan requestExpiry, bool syncOnLogin)
            : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The schedule is keyed by the runtime class name and the logged-in user's name, so
            // each subclass and each user has its own expiry.
            if(!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name, this.RequestedExpiry, SessionInfo.UserInfo.Name))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }
            
            System.Collections.Generic.List<DataSyncAccountResponse> accounts;

            try
            {
                accounts = await NordeVelBillingClient.GetAllAccountsAsync();
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Level.Error, ex.Message, ex.StackTrace);
                // Any failure of the request, not only a timeout, is logged and reported as
                // Timeout. Stored data and the schedule are left untouched.
                return ServerRequestErrorCode.Timeout;
            }

            if (accounts != null)
            {
                foreach (var account in accounts)
                {
                    foreach (var property in account.Properties)
                    {
                        //for now the app crashes if we get null for the PlanHistory, so crate one
                        if (property.PlanHistory == null)
                        {
                            // A single open-ended entry built from the property's current plan
                            // codes and start date.
                            PlanHistory p = new PlanHistory() { LowerPlanCode = property.LowerPlanCode, PlanCode = property.PlanCode, PlanStart = property.PlanStart, PlanEnd = null };
                            property.PlanHistory = new PlanHistory[] { p };
                        }
                    }
                }

                // Saving must come before LoadAccountInfos, which reads the accounts back from the
                // repositories rather than from this response.
                DataRepositoryService.SaveAccounts(accounts);

                SessionInfo.LoadAccountInfos();

                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name, SessionInfo.UserInfo.Name);

                NotifyForNewData();
            }
            else
            {
                Logging.GetInstance().Log(Level.Fatal, "No accounts available");                
                // A null list counts as an error, so the schedule is not advanced and the next run
                // tries again.
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }
    }
}
