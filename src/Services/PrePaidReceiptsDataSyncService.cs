/*
 * Fetches prepaid receipts from the billing client and stores them, one account at a time.
 * GetDataAsync chooses the accounts: only the primary account when the call is both forced and
 * synchronous, otherwise every stored account whose first property has the contract type
 * "Prepaid". GetDataFromAccount skips accounts whose sync schedule is still fresh, then saves the
 * receipts and moves the schedule forward. Each per-account success in the loop is announced
 * through NotifyForNewData.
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
    public class PrePaidReceiptsDataSyncService : ServerDataSyncService
    {
        #region Constructors

        public PrePaidReceiptsDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(requestExpiry, syncOnLogin)
        {
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // Starts at Ok and is overwritten by any failing account. A later success never resets
            // it, but each account is notified when its own fetch succeeds.
            ServerRequestErrorCode returnStatus = ServerRequestErrorCode.Ok;
            try
            {
                // get prepaid receipts from accounts
                if (force && synchronous)
                {
                    // This path never calls NotifyForNewData, so subscribers are not told that the
                    // primary account was refreshed.
                    returnStatus = await GetDataFromAccount(SessionInfo.PrimaryAccountNumber, force);
                }
                else
                {
                    List<Account> accounts = DataRepositoryService.AccountRepository.GetList().ToList();
                    foreach (Account account in accounts)
                    {
                        List<AccountProperty> propertyList =
                            JsonConvert.DeserializeObject<List<AccountProperty>>(account.PropertiesJson);
                        // A null or empty property list skips the account, and only the first
                        // entry's ContractType is compared. For example, accounts A (Prepaid,
                        // fetch Ok), B (Prepaid, up to date) and C (another type) give a
                        // notification for A only, no request for C, and a result of Ok.
                        if (propertyList != null && propertyList.Count > 0 &&
                            propertyList[0].ContractType == "Prepaid")
                        {
                            if (synchronous)
                            {
                                var status = await GetDataFromAccount(account.AccountNumber, force);
                                if (status != ServerRequestErrorCode.Ok &&
                                    status != ServerRequestErrorCode.DataIsAlreadyUpToDate) returnStatus = status;
                                if (status == ServerRequestErrorCode.Ok) NotifyForNewData(account.AccountNumber);
                            }
                            else
                            {
                                // ReSharper disable once UnusedVariable
                                var tasksUpdate = Task.Run(async () =>
                                {
                                    // This runs on the thread pool and is not awaited, so
                                    // GetDataAsync returns before the fetch ends and the outcome
                                    // never reaches the returned status. Only a success leads to a
                                    // notification.
                                    if (await GetDataFromAccount(account.AccountNumber, force) == ServerRequestErrorCode.Ok)
                                        NotifyForNewData(account.AccountNumber);
                                });
                            }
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
        private async Task<ServerRequestErrorCode> GetDataFromAccount(string accountNumber, bool force)
        {
            if (string.IsNullOrEmpty(accountNumber))
            {
                return ServerRequestErrorCode.GeneralError;
            }

            // The schedule entry is keyed by this class's name, the user's name and the account
            // number, so each account's expiry is tracked on its own. Passing force bypasses the
            // check.
            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name,
                RequestedExpiry, SessionInfo.UserInfo.Name, accountNumber))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            var receipts = await NordeVelBillingClient.GetReceiptsAsync(accountNumber);
            if (receipts != null)
            {
                DataRepositoryService.SaveReceipts(receipts);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name,
                    SessionInfo.UserInfo.Name, accountNumber);
            }
            else
            {
                // The schedule is not moved forward on a null response, so the next unforced sync
                // tries this account again.
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;
        }

        #endregion
    }
}
