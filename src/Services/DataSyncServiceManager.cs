/*
 * Keeps one shared set of background data-sync services, each keyed by its own type, and decides
 * when they run. Init must run first, because it builds the dictionary that ForceRefresh,
 * NewLocalData, LoadLoginData and SyncAll all read. Init does four things in order: it loads
 * account info for a logged-in user, registers each service with its requested expiry, blocks on a
 * retry alert until the device is online when the host API table is empty, and then forces the app
 * config sync. After that it syncs everything once and starts a repeating timer that calls
 * SyncAll. LoadLoginData forces four services in a fixed order and logs the user out at the first
 * one that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class DataSyncServiceManager
    {
        /// <summary>
        /// Created on the first GetInstance call and reused by every later call.
        /// </summary>
        static DataSyncServiceManager _DataSyncServiceManager;
        /// <summary>
        /// Stays null until Init runs. ForceRefresh&lt;T&gt; and NewLocalData&lt;T&gt; index it by
        /// typeof(T), so a type that was never added here throws KeyNotFoundException.
        /// </summary>
        Dictionary<Type, ServerDataSyncService> _dataSyncServices;
        /// <summary>
        /// Starts at MaxValue so that the first expiry compared in Init replaces it. With the
        /// expiries below it ends at 00:01:00, the PrePaidReceipts value.
        /// </summary>
        TimeSpan DataTimerInterval = TimeSpan.MaxValue;
        IPopUpService _popUpService;

        /// <summary>
        /// The constructor is private, so instances can only come from GetInstance.
        /// </summary>
        DataSyncServiceManager()
        {
            _popUpService = DependencyInjectionManager.Resolve<IPopUpService>();
        }

        public async Task Init()
        {
            // Account infos are loaded only when the session user is not marked as logged out.
            if (SessionInfo.UserInfo.IsLoggedOut == false)
            {
                SessionInfo.LoadAccountInfos();
            }

            _dataSyncServices = new Dictionary<Type, ServerDataSyncService>();
            // The TimeSpan arguments are hours, minutes and seconds, so (12, 00, 10) means 12 h 10
            // s and (24, 00, 10) means 1 day 10 s. The bool goes to the base constructor, whose
            // parameter GeneralInfoDataSyncService names syncOnLogin.
            _dataSyncServices.Add(typeof(AppConfigDataSyncService), new AppConfigDataSyncService(new TimeSpan(12, 00, 10), false));
            _dataSyncServices.Add(typeof(GeneralInfoDataSyncService), new GeneralInfoDataSyncService(new TimeSpan(12, 00, 00), false));
            _dataSyncServices.Add(typeof(BillingBalanceDataSyncService), new BillingBalanceDataSyncService(new TimeSpan(00, 15, 10), true));
            _dataSyncServices.Add(typeof(AccountsDataSyncService), new AccountsDataSyncService(new TimeSpan(12, 00, 00), true));
            _dataSyncServices.Add(typeof(PersonalDataSyncService), new PersonalDataSyncService(new TimeSpan(12, 00, 00), true));
            _dataSyncServices.Add(typeof(PlanDataSyncService), new PlanDataSyncService(new TimeSpan(12, 00, 10), true));
            _dataSyncServices.Add(typeof(UsageForecastDataSyncService), new UsageForecastDataSyncService(new TimeSpan(06, 00, 10), true));
            _dataSyncServices.Add(typeof(UsageHourlyDataSyncService), new UsageHourlyDataSyncService(new TimeSpan(00, 15, 10), true));
            _dataSyncServices.Add(typeof(UsageDailyDataSyncService), new UsageDailyDataSyncService(new TimeSpan(12, 00, 10), true));
            _dataSyncServices.Add(typeof(UsageMonthlyDataSyncService), new UsageMonthlyDataSyncService(new TimeSpan(24, 00, 10), true));
            _dataSyncServices.Add(typeof(MilaTroDashboardDataSyncService), new MilaTroDashboardDataSyncService(new TimeSpan(00, 05, 10), true));
            _dataSyncServices.Add(typeof(MilaTroLedgersDataSyncService), new MilaTroLedgersDataSyncService(new TimeSpan(12, 00, 05), true));
            _dataSyncServices.Add(typeof(StatementDataSyncService), new StatementDataSyncService(new TimeSpan(12, 00, 10), true));
            _dataSyncServices.Add(typeof(TransactionDataSyncService), new TransactionDataSyncService(new TimeSpan(00, 15, 10), true));
            _dataSyncServices.Add(typeof(PaymentArrangementDataSyncService), new PaymentArrangementDataSyncService(new TimeSpan(12, 00, 05), true));
            _dataSyncServices.Add(typeof(MeterDataSyncService), new MeterDataSyncService(new TimeSpan(00, 15, 00), true));
            _dataSyncServices.Add(typeof(PrepaidBalanceDataSyncService), new PrepaidBalanceDataSyncService(new TimeSpan(00, 15, 00), true));
            _dataSyncServices.Add(typeof(PrePaidReceiptsDataSyncService), new PrePaidReceiptsDataSyncService(new TimeSpan(00, 01, 00), true));
            _dataSyncServices.Add(typeof(ConcessionDataSyncService), new ConcessionDataSyncService(new TimeSpan(12, 00, 10), false));
            _dataSyncServices.Add(typeof(OutageDataSyncService), new OutageDataSyncService(new TimeSpan(00, 05, 00), false));
            _dataSyncServices.Add(typeof(TrackerRulesDataSyncService), new TrackerRulesDataSyncService(new TimeSpan(00, 30, 00), false));
            _dataSyncServices.Add(typeof(NotificationDataSyncService), new NotificationDataSyncService(new TimeSpan(00, 05, 10), true));
            

            // Finds the shortest requested expiry, which becomes the timer period so that the most
            // frequent service is never checked late.
            foreach (var service in _dataSyncServices)
            {
                if (service.Value.RequestedExpiry < DataTimerInterval)
                {
                    DataTimerInterval = service.Value.RequestedExpiry;
                }
            }

            // initial refresh
            var list = DataRepositoryService.HostApiRepository.GetList().ToList();
            // An empty host API table is treated as a fresh install, and config must come from the
            // server before anything else runs.
            if (list.Count == 0)
            {
                // The loop leaves only once Connectivity reports internet access. Each dismissal
                // of the alert triggers a fresh check.
                while (true)
                {
                    if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                        break;
                    await _popUpService.Alert("You have just installed a new version of the app. You must be online in order to complete installation", "Retry");
                }
                // The app config is fetched before SyncAll. Its error code is not checked.
                await ForceRefresh<AppConfigDataSyncService>();
            }

            await SyncAll();
            // Device.StartTimer keeps repeating as long as the callback returns true. Services
            // such as GeneralInfoDataSyncService skip the work on each tick unless their own
            // schedule says the data is due.
            Device.StartTimer(TimeSpan.FromMilliseconds(DataTimerInterval.TotalMilliseconds), TimeIsUpToRefresh);

        }

        public async Task<ServerRequestErrorCode> ForceRefresh<T>()
        {
            // A forced sync bypasses the service's schedule check. It fails with a missing-key
            // error if Init has not registered T.
            return await _dataSyncServices[typeof(T)].ForceSyncData();
        }

        public async Task LoadLoginData()
        {
            // Personal, plan, accounts and concession data are fetched in that order. The first
            // non-Ok code stops the sequence, so neither the later services nor SyncAll run.
            var errorCode = await ForceRefresh<PersonalDataSyncService>();
            if (errorCode != ServerRequestErrorCode.Ok)
            {
                await CancelLogin(nameof(PersonalDataSyncService), errorCode);
                return;
            }

            errorCode = await ForceRefresh<PlanDataSyncService>();
            if (errorCode != ServerRequestErrorCode.Ok)
            {
                await CancelLogin(nameof(PlanDataSyncService), errorCode);
                return;
            }

            errorCode = await ForceRefresh<AccountsDataSyncService>();
            if (errorCode != ServerRequestErrorCode.Ok)
            {
                await CancelLogin(nameof(AccountsDataSyncService), errorCode);
                return;
            }

            errorCode = await ForceRefresh<ConcessionDataSyncService>();
            if (errorCode != ServerRequestErrorCode.Ok)
            {
                await CancelLogin(nameof(ConcessionDataSyncService), errorCode);
                return;
            }

            await SyncAll();
        }

        /// <summary>
        /// Logs which module failed, logs the user out through DataSyncService and then tells the
        /// user.
        /// </summary>
        async Task CancelLogin(string syncServiceName, ServerRequestErrorCode serverErrorCode)
        {
            Logging.GetInstance().Log(Logging.Level.Error, $"Loading login data failed in module {syncServiceName} with error {serverErrorCode}");
            await DataSyncService.GetInstance().Logout();
            await _popUpService.Alert("Sorry, we couldn't log you in.\n\nPlease try again", "Ok");
        }

        public void NewLocalData<T>()
        {
            _dataSyncServices[typeof(T)].NewLocalData();
        }

        public static DataSyncServiceManager GetInstance()
        {

            if (_DataSyncServiceManager == null)
                _DataSyncServiceManager = new DataSyncServiceManager();

            return _DataSyncServiceManager;

        }

        /// <summary>
        /// Services run one after another. The first exception stops the rest of this pass, and it
        /// is logged as Fatal instead of rethrown, so the timer callback keeps working.
        /// </summary>
        async Task SyncAll()
        {
            try
            {
                foreach (var service in _dataSyncServices)
                {
                    await service.Value.SyncData();
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
            }
        }

        private bool TimeIsUpToRefresh()
        {
            // The returned task is discarded, so the timer thread does not wait for the sync.
            // Returning true keeps the timer scheduled.
            _ = SyncAll();
            return true;
        }

        public void ResetDataSyncService()
        {
            // Drop and recreate empties both tables. With the host API table empty, the next Init
            // takes the first-install path that waits for internet.
            DataRepositoryService.HostApiRepository.DropTable();
            DataRepositoryService.HostApiRepository.CreateTable();

            DataRepositoryService.DataSyncScheduleRepository.DropTable();
            DataRepositoryService.DataSyncScheduleRepository.CreateTable();
        }
    }
}
