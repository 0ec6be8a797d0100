/*
 * Fetches usage intervals for each active consumer number of an account, at the one resolution
 * given at construction, and stores them. GetDataAsync picks the accounts: the primary account
 * when the call is forced and synchronous, otherwise every stored account, with properties read
 * from its JSON. GetUsageDataFromAccount walks the properties, skips inactive ones and those whose
 * schedule is still fresh, and saves each response. Subclasses only fix the resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class UsageDataSyncService : ServerDataSyncService
    {
        #region Fields
        
        /// <summary>
        /// Passed to every usage request. Schedule keys use the runtime class name, so the daily,
        /// hourly and monthly subclasses keep separate schedules for the same consumer.
        /// </summary>
        AggregateResolution _resolution;

        #endregion

        #region Constructors

        public UsageDataSyncService(AggregateResolution resolution, TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
            this._resolution = resolution;
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            ServerRequestErrorCode returnStatus = ServerRequestErrorCode.Ok;

            try
            {
                // Get usage from accounts
                if (force && synchronous)
                {
                    // This path never calls NotifyForNewData, so subscribers are not told that the
                    // primary account was refreshed.
                    returnStatus = await GetUsageDataFromAccount(SessionInfo.PrimaryAccount.Properties,
                        SessionInfo.PrimaryAccount.AccountNumber, force);
                }
                else
                {
                    // Unlike the prepaid receipts service, no contract-type filter applies here,
                    // so every stored account is visited.
                    List<Account> accounts = DataRepositoryService.AccountRepository.GetList().ToList();
                    foreach (Account account in accounts)
                    {
                        List<AccountProperty> properties =
                            JsonConvert.DeserializeObject<List<AccountProperty>>(account.PropertiesJson);

                        if (synchronous)
                        {
                            var status = await GetUsageDataFromAccount(properties, account.AccountNumber,
                                force);
                            // Once an account fails, returnStatus keeps the failure, but each
                            // account is notified when its own fetch succeeds.
                            if (status != ServerRequestErrorCode.Ok) returnStatus = status;
                            if (status == ServerRequestErrorCode.Ok)
                                NotifyForNewData(account.AccountNumber);
                        }
                        else
                        {
                            // Run reading on a separate task
                            // ReSharper disable once UnusedVariable
                            var tasksUpdate = Task.Run(async () =>
                            {
                                // Not awaited, so this account's outcome never reaches the
                                // returned status, and the fetch may end after GetDataAsync
                                // returns.
                                if (await GetUsageDataFromAccount(properties,
                                        account.AccountNumber, force) == ServerRequestErrorCode.Ok)
                                    NotifyForNewData(account.AccountNumber);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                returnStatus = ServerRequestErrorCode.GeneralError;
            }

            return returnStatus;
        }

        //-------- Immediate internal methods ------

        /// <summary>
        /// Perform the call to the API to get usage
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="accountNumber"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        private async Task<ServerRequestErrorCode> GetUsageDataFromAccount(List<AccountProperty> properties,
            string accountNumber, bool force)
        {
            // Stays Ok when nothing was fetched, so an account whose properties are all inactive
            // or up to date counts as a success and is notified in the synchronous loop.
            ServerRequestErrorCode returnStatus = ServerRequestErrorCode.Ok;
            DataSyncUsageResponse usageResponse = null;
            if (properties == null)
            {
                return ServerRequestErrorCode.GeneralError;
            }

            foreach (var property in properties)
            {
                // Each consumer number has its own schedule entry, and force requests every active
                // property regardless of expiry.
                if (force || (DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                        RequestedExpiry, SessionInfo.UserInfo.Name, property.ConsumerNumber)))
                {
                    if (property.IsActive)
                    {
                        usageResponse =
                            await NordeVelUsageClient.GetUsageAsync(property.ConsumerNumber, this._resolution);

                        if (usageResponse != null)
                        {
                            DataRepositoryService.SaveUsageIntervals(usageResponse);
                            DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                                SessionInfo.UserInfo.Name, property.ConsumerNumber);
                        }
                        else
                        {
                            // The loop continues after a null response. For example, with P1
                            // active and due with data, P2 active and due with null, and P3
                            // inactive: P1 is saved and rescheduled, P2 is retried next time, P3
                            // is skipped, and GeneralError is returned, so the account gets no
                            // notification.
                            returnStatus = ServerRequestErrorCode.GeneralError;
                        }
                    }
                }
            }

            return returnStatus;
        }

        #endregion
    }
}
