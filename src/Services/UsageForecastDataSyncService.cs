/*
 * Fetches a usage forecast summary per account and stores it with the account number. GetDataAsync
 * fetches only the primary account when the call is forced and synchronous, otherwise every stored
 * account. GetForecastFromAccount skips accounts whose schedule is still fresh, then saves the
 * summary and moves the schedule forward.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;

namespace BralaVik.Services
{
    public class UsageForecastDataSyncService : ServerDataSyncService
    {
        #region Constructors

        public UsageForecastDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            ServerRequestErrorCode returnStatus = ServerRequestErrorCode.Ok;

            try
            {
                // get forecast from accounts
                if (force && synchronous)
                {
                    // An empty primary account number yields GeneralError, and this path sends no
                    // notification.
                    returnStatus = await GetForecastFromAccount(SessionInfo.PrimaryAccountNumber, force);
                }
                else
                {
                    System.Collections.Generic.List<BralaVik.Data.Models.Account> accounts = DataRepositoryService.AccountRepository.GetList().ToList();
                    foreach (BralaVik.Data.Models.Account account in accounts)
                    {
                        if (synchronous)
                        {
                            // Unlike the prepaid receipts service, any status other than Ok,
                            // DataIsAlreadyUpToDate included, becomes the returned status. For
                            // example, accounts returning Ok and then DataIsAlreadyUpToDate end
                            // the pass with DataIsAlreadyUpToDate.
                            var status = await GetForecastFromAccount(account.AccountNumber, force);
                            // A failure sticks for the rest of the pass, but each account is
                            // notified when its own fetch succeeds.
                            if (status != ServerRequestErrorCode.Ok) returnStatus = status;
                            if (status == ServerRequestErrorCode.Ok) NotifyForNewData(account.AccountNumber);
                        }
                        else
                        {
                            // Run reading on a separate task
                            // ReSharper disable once UnusedVariable
                            var tasksUpdate = Task.Run(async () =>
                            {
                                // Not awaited, so a later failure of this fetch is not reflected
                                // in the returned status. Only a success triggers the
                                // notification.
                                if (await GetForecastFromAccount(account.AccountNumber, force) == ServerRequestErrorCode.Ok)
                                    NotifyForNewData(account.AccountNumber);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from reading the account list and from the synchronous fetches
                // and their notifications. Exceptions inside the background tasks already started
                // are not caught here.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                returnStatus = ServerRequestErrorCode.GeneralError;
            }

            return returnStatus;
        }

        //-------- Immediate internal methods ------
        private async Task<ServerRequestErrorCode> GetForecastFromAccount(string accountNumber, bool force)
        {
            if (string.IsNullOrEmpty(accountNumber))
            {
                return ServerRequestErrorCode.GeneralError;
            }

            // Schedule entries are keyed per account number under this class's name, and force
            // bypasses the check.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                RequestedExpiry, SessionInfo.UserInfo.Name, accountNumber))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            var usageForecast = await NordeVelUsageClient.GetUsageForecastAsync(accountNumber);
            if (usageForecast != null)
            {
                DataRepositoryService.SaveUsageForecastSummary(usageForecast, accountNumber);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                    SessionInfo.UserInfo.Name, accountNumber);
            }
            else
            {
                // A null forecast leaves the schedule unchanged, so the account is requested again
                // on the next unforced sync.
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }

        #endregion
    }
}
