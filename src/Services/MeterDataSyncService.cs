/*
 * Refreshes stored meter data for the user's pre-paid accounts. GetDataAsync chooses which
 * accounts to fetch and whether to await each fetch. GetMeterFromAccount does the per-account
 * work: it checks the sync schedule, calls the network client, saves the response, marks the
 * schedule and raises a new-data notification. The schedule is keyed by class name, user name and
 * account number, so each account expires on its own.
 */
using System;
using System.Threading.Tasks;

using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Data.Models;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class MeterDataSyncService : ServerDataSyncService
    {
        public MeterDataSyncService(System.TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin)
        {
        }
         
        protected async override Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            ServerRequestErrorCode internalResult = ServerRequestErrorCode.Ok;

            // Any exception, including one thrown by an awaited per-account fetch, is logged and
            // turned into GeneralError.
            try
            {
                //load data
                if (force && synchronous)
                {
                    if (SessionInfo.PrimaryPropertyInfo.IsPrePaid)
                    {
                        internalResult = await GetMeterFromAccount(SessionInfo.PrimaryAccountNumber, force);
                    }
                }
                else
                {
                    var accountInfos = SessionInfo.UserInfo.AccountInfos;
                    foreach (var account in accountInfos)
                    {
                        if (SessionInfo.IsOnPrePaidMeter(account))
                        {
                            // Awaited fetches report their failures: a later non-Ok code replaces
                            // an earlier one, so the last account that did not return Ok decides
                            // the result.
                            if (synchronous)
                            {
                                var result = await GetMeterFromAccount(account.AccountNumber, force);
                                if (result != ServerRequestErrorCode.Ok)
                                    internalResult = result;
                            }
                            else
                            {
                                // Background fetches are not awaited, so neither the returned code
                                // nor the surrounding catch reflects them.
                                Task.Run(async () =>
                                {
                                    var result = await GetMeterFromAccount(account.AccountNumber, force);
                                    if (result == ServerRequestErrorCode.Ok)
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
                internalResult = ServerRequestErrorCode.GeneralError;
            }

            return internalResult;
        }

        async Task<ServerRequestErrorCode> GetMeterFromAccount(string accountNumber, bool force)
        {
            if (string.IsNullOrEmpty(accountNumber))
                return ServerRequestErrorCode.GeneralError;

            // Unless forced, the fetch is skipped when the schedule says this account's data has
            // not expired.
            if (!force &&
                !DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(this.GetType().Name, this.RequestedExpiry, SessionInfo.UserInfo.Name, accountNumber))
            {
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;
            }

            DataSyncMetersResponse dataSyncMetersResponse = await NordeVelNetworkClient.GetMetersAsync(accountNumber);

            if (dataSyncMetersResponse != null)
            {
                // Saving comes before the schedule update, so if saving throws, the account is not
                // marked as synced.
                DataRepositoryService.SaveMeters(dataSyncMetersResponse);

                DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(this.GetType().Name, SessionInfo.UserInfo.Name, accountNumber);

                NotifyForNewData(accountNumber);
            }
            else
            {
                return ServerRequestErrorCode.GeneralError;
            }

            return ServerRequestErrorCode.Ok;

        }
    }
}
