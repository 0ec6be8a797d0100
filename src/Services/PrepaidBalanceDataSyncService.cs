/*
 * Refreshes prepaid meter balances, either for the primary account alone or for every prepaid
 * account of the logged-in user. GetDataAsync picks the path and whether to wait for it, and
 * GetDataFromAccount does the per-account expiry check, fetch and save. Each account has its own
 * schedule entry, keyed by user name and account number.
 */
using BralaVik.RestClient.HostApiData;
using BralaVik.RestClient.Clients;
using BralaVik.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class PrepaidBalanceDataSyncService : ServerDataSyncService
    {
        public PrepaidBalanceDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            ServerRequestErrorCode result = ServerRequestErrorCode.Ok;
            try
            {
                // A forced synchronous call refreshes only the primary account, and only when its
                // primary property is prepaid. This path returns the fetch result without calling
                // NotifyForNewData.
                if (force && synchronous )
                {
                    if (SessionInfo.PrimaryPropertyInfo.IsPrePaid)
                    {
                        result = await GetDataFromAccount(SessionInfo.PrimaryAccountNumber, force);
                    }
                }
                else
                {
                    foreach (var account in SessionInfo.UserInfo.AccountInfos)
                    {
                        if (SessionInfo.IsOnPrePaidMeter(account))
                        {
                            // Synchronous calls fetch accounts one at a time, each awaited before
                            // the next.
                            if (synchronous)
                            {
                                var tmp = await GetDataFromAccount(account.AccountNumber, force);
                                // DataIsAlreadyUpToDate counts as not Ok as well. If account A is
                                // fetched Ok and account B is already up to date, the method
                                // returns DataIsAlreadyUpToDate.
                                if (tmp != ServerRequestErrorCode.Ok)
                                {
                                    // This keeps the latest failure code. Each account is still
                                    // notified when its own fetch succeeds.
                                    result = tmp;
                                }

                                if (tmp == ServerRequestErrorCode.Ok)
                                {
                                    NotifyForNewData(account.AccountNumber);
                                }
                            }
                            else
                            {
                                //fire and forget to make sure it is running in the background
                                Task.Run(async () =>
                                {
                                    // Background fetches never change result, so this path returns
                                    // Ok unless the loop itself throws. An exception inside the
                                    // task is not caught by the handler below.
                                    var taskResult = await GetDataFromAccount(account.AccountNumber, force);
                                    if (taskResult == ServerRequestErrorCode.Ok)
                                    {
                                        NotifyForNewData(account.AccountNumber);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error,e.Message,e.StackTrace);
                result = ServerRequestErrorCode.GeneralError;
            }
            return result;
        }

        /// <summary>
        /// Returns GeneralError for an empty account number. When not forced and the account's
        /// entry has not expired, it returns DataIsAlreadyUpToDate. A reply counts only when it is
        /// non-null and carries an account number; only then are the balance saved and the schedule
        /// updated. An exception from the client is not caught here and reaches the caller's
        /// handler.
        /// </summary>
        private async Task<ServerRequestErrorCode> GetDataFromAccount(string accountNumber, bool force)
        {
            if (string.IsNullOrEmpty(accountNumber))
            {
                return ServerRequestErrorCode.GeneralError;
            }

            if (!force && !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, accountNumber))
            {
                    return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }


            var response = await NordeVelPrepaidClient.GetBalanceAsync(accountNumber);

            if (response != null && !String.IsNullOrEmpty(response.AccountNumber))
            {
                DataRepositoryService.SavePrepaidBalance(response);
                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, accountNumber);
            }
            else
            {
                Logging.GetInstance().Log(Logging.Level.Error, "Prepaid fetching data error for account number: " + accountNumber);
                return ServerRequestErrorCode.GeneralError;
            }
            return ServerRequestErrorCode.Ok;
            
        }
    }
}
