/*
 * Downloads app-wide reference data from the server in seven parallel tasks and saves each result
 * as soon as it arrives: payment config, contacts, tips, energy tips, appliances, help messages
 * and outage tips. A non-forced call does nothing unless the sync schedule for this class says the
 * data is due. The schedule is only advanced, and listeners only notified, when six of the results
 * are non-null; outage tips are not part of that check. Otherwise the next call fetches everything
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class GeneralInfoDataSyncService : ServerDataSyncService
    {
        public GeneralInfoDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) : base(requestExpiry, syncOnLogin) { }

        protected override async Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous)
        {
            // The schedule is keyed by the class name, the session user name and an empty string.
            // UpdateSchedule below uses the same key.
            if (force == false && DataRepositoryService.DataSyncScheduleRepository.CheckForUpdate(GetType().Name, RequestedExpiry, SessionInfo.UserInfo.Name, "") == false)
                return ServerRequestErrorCode.DataIsAlreadyUpToDate;

            // These locals are written inside the tasks and read only after WhenAll has finished,
            // so the check below sees every assignment.
            PaymentConfigResponse paymentConfigResponse = null;
            List<DataSyncContactsResponse> contacts = null;
            List<DataSyncTipsResponse> tips = null;
            List<DataSyncEnergyTipsResponse> energytips = null;
            DataSyncAppliancesResponse appliances = null;
            List<DataSyncHelpMessageResponse> helpMessages = null;
            DataSyncOutageTipsResponse outageTips = null;

            try
            {
                // This is the only task that catches its own exceptions. A failed payment config
                // call therefore just leaves the response null and does not turn the result into
                // GeneralError.
                var paymentConfigTask = Task.Run(async () =>
                {
                    try
                    {
                        paymentConfigResponse = await NordeVelPaymentClient.GetPaymentConfigurationAsync();
                        if (paymentConfigResponse != null)
                        {
                            DataRepositoryService.SavePaymentConfiguration(paymentConfigResponse);
                            // Reloads ConfigInfo right away so the new payment configuration is
                            // used without waiting for the other downloads.
                            ConfigInfo.ReadFromDb();
                        }
                    }
                    catch { }
                });

                // An exception in this task or in any of the unwrapped tasks below comes out of
                // WhenAll and ends up in the catch as GeneralError. Data that other tasks have
                // already saved stays saved.
                var contactsTask = Task.Run(async () =>
                {
                    contacts = await NordeVelInitialisingClient.GetContactsAsync();
                    if (contacts != null)
                        DataRepositoryService.SaveContacts(contacts);
                });

                var tipsTask = Task.Run(async () =>
                {
                    tips = await NordeVelInitialisingClient.GetTipsAsync();
                    if (tips != null)
                        DataRepositoryService.SaveTips(tips);
                });

                var energyTipsTask = Task.Run(async () =>
                {
                    energytips = await NordeVelInitialisingClient.GetEnergyTipsAsync();
                    if (energytips != null)
                        DataRepositoryService.SaveEnergyTips(energytips);
                });

                var appliancesTask = Task.Run(async () =>
                {
                    appliances = await NordeVelInitialisingClient.GetAppliancesAsync();
                    if (appliances != null)
                        DataRepositoryService.SaveAppliances(appliances);
                });

                var helpMessagesTask = Task.Run(async () =>
                {
                    helpMessages = await NordeVelInitialisingClient.GetHelpMessages();
                    if (helpMessages != null)
                        DataRepositoryService.SaveHelpMessages(helpMessages);
                });
                
                var outageTipsTask = Task.Run(async () =>
                {
                    outageTips = await NordeVelInitialisingClient.GetOutageTipsAsync();
                    if (outageTips != null)
                        DataRepositoryService.SaveOutageTips(outageTips);
                });

                await Task.WhenAll(paymentConfigTask, contactsTask, tipsTask, energyTipsTask, appliancesTask, helpMessagesTask, outageTipsTask);

                // Example: if helpMessages comes back null, the other data is still saved, but the
                // schedule is not updated and no notification is sent.
                if (helpMessages != null && appliances != null && energytips != null && tips != null && contacts != null && paymentConfigResponse != null)
                {
                    ConfigInfo.ReadFromDb();
                    DataRepositoryService.DataSyncScheduleRepository.UpdateSchedule(GetType().Name, SessionInfo.UserInfo.Name, "");
                    NotifyForNewData("");
                }

                // Ok is returned even when the check above failed.
                return ServerRequestErrorCode.Ok;
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }

        }
    }
}
