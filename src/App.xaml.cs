/*
 * Starts and hosts the Xamarin.Forms application. The constructor registers licensing and App
 * Center, shows a StartupPage, resolves the popup and navigation services and runs a jailbreak and
 * emulator check that can close the app. OnStart then awaits Initialise. If offline startup data
 * exists, Initialise builds the mapper, records version changes, creates or rebuilds the local
 * tables, loads the logged-in user, registers the navigation tabs and targets, initialises sync
 * and session data and finally swaps in the main navigation page. The popup service is static so
 * that handleException can show alerts once an App has been constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Security;
using BralaVik.Services;
using BralaVik.Models;
using BralaVik.Services.Interfaces;
using StandardExceptions;

using Syncfusion.Licensing;
using System.Diagnostics;
using Plugin.FirebaseAnalytics;
using BralaVik.Data.Models.HAPI;

namespace BralaVik
{
    public partial class App : Application
    {
        /// <summary>
        /// Resolved in the constructor; SetNavigationRoutes uses it during Initialise to rebuild
        /// the tab and page registry.
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// Static so the static handleException can reach it. It is only assigned in the
        /// constructor, so alerts work only after an App instance exists.
        /// </summary>
        static IPopUpService _popUpService;
        IBackgroundSynchroniseService _backgroundSynchroniseService;
        /// <summary>
        /// Platform helper that ApplicationClose uses to end the process after the jailbreak alert
        /// has been dismissed.
        /// </summary>
        IApplicationUtilities _applicationUtilities;

        /// <summary>
        /// Sets up everything that must exist before OnStart. The heavier, asynchronous startup
        /// work is left to Initialise.
        /// </summary>
        public App()
        {
            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - Application starting in PCL");
            // Syncfusion start up config - commercial licence key
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // An App Center start failure is logged as fatal but swallowed, so the app still
            // starts without analytics and crash reporting.
            try
            {
                AppCenter.Start("ios=YOUR_IOS_APP_SECRET;android=YOUR_ANDROID_APP_SECRET;",
                typeof(Analytics), typeof(Crashes));
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
            }

            InitializeComponent();

            // A placeholder page shown until Initialise replaces it with either the main
            // navigation page or a ClosingPage.
            MainPage = new StartupPage();

            // Both services are resolved before CheckForJailbreak, because ApplicationClose needs
            // the popup service.
            _popUpService = DependencyInjectionManager.Resolve<IPopUpService>();
            _navigationService = DependencyInjectionManager.Resolve<INavigationService>();

            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - Initialized components of App in PCL");
            // Must be assigned before CheckForJailbreak runs, since ApplicationClose calls
            // CloseApplication on it.
            _applicationUtilities = Xamarin.Forms.DependencyService.Get<BralaVik.Helpers.IApplicationUtilities>();

            // Runs once at construction; OnResume repeats the check each time the app returns to
            // the foreground.
            CheckForJailbreak();
        }

        /// <summary>
        /// Asks the platform security service two separate questions. A positive answer to either
        /// one starts the close sequence in ApplicationClose.
        /// </summary>
        public void CheckForJailbreak()
        {
            if (Xamarin.Forms.DependencyService.Get<IHardwareSecurity>().IsJailBreaked())
            {
                ApplicationClose();
            }
           
            if (Xamarin.Forms.DependencyService.Get<IHardwareSecurity>().IsInEmulator())
            {
                ApplicationClose();
            }
        }

        /// <summary>
        /// Shows the exit alert, logs the user out if a session is active, then closes the app. The
        /// work is posted to the main thread because the alert is UI and this method can be reached
        /// from the constructor or OnResume.
        /// </summary>
        private void ApplicationClose()
        {
            string DALTAVO_Jailbreak_Exit_Info = "Brightline Energy App is not supported on jailbroken devices. We dont allow jailbroken devices as the security of your data is important to us. If you would like to install and use the app on your handset, you will need to restore the factory settings.";

            // The lambda awaits the alert before closing, so the user sees the message before the
            // process ends.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _popUpService.Alert(DALTAVO_Jailbreak_Exit_Info, "Exit");
                // Logout is only attempted when a user is logged in; its argument is passed as
                // true, the same as in the other forced-logout paths.
                if (SessionInfo.UserInfo.IsLoggedOut == false)
                {
                    await BralaVik.Services.DataSyncService.GetInstance().Logout(true);
                }
                _applicationUtilities.CloseApplication();
            });
        }

        /// <summary>
        /// Returns false only when the device has no internet access and the locally stored host
        /// API list is empty or cannot be read. With internet access the check is skipped and the
        /// result is true. For example, offline with zero stored rows gives false, and Initialise
        /// then shows ClosingPage.
        /// </summary>
        public bool CheckForInitialData()
        {
            bool hasData = true;

            // Any access level other than full Internet, such as local-only or none, counts as
            // offline here.
            if(Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // The cached host API entries stand in for startup data that would otherwise
                    // come from the network.
                    var apiList = BralaVik.Services.DataRepositoryService.HostApiRepository.GetList().ToList();
                    if (apiList.Count == 0)
                    {
                        hasData = false;
                    }
                }
                catch (Exception e)
                {
                    // A read failure, for example before the tables exist, is treated the same as
                    // having no data.
                    hasData = false;
                }

            }
            return hasData;
        }

        /// <summary>
        /// Main startup sequence, awaited from OnStart. The order matters: the tables must exist
        /// before the user is read, routes must be set before InitData and SetMainPage, and
        /// MainPage changes only at the end.
        /// </summary>
        public async Task Initialise()
        {
            // Without internet access and without cached host API data the app cannot run, so the
            // else branch shows ClosingPage instead of continuing.
            if(CheckForInitialData() )
            {
                // The mapper is built from the shared configuration here, before the database and
                // sync services start.
                AutoMapperConfig.Mapper = AutoMapperConfig.Config.CreateMapper();

                Logging.GetInstance().Log(Logging.Level.Info,
                    "\n####" +
                    "\nApp info data:" +
                    "\nApp info string: " + BralaVik.Services.AppInfo.GetInstance().AppInfoString +
                    "\napp version: " + BralaVik.Services.AppInfo.GetInstance().AppVersionName +
                    "\ndevice ID: " + BralaVik.Services.AppInfo.GetInstance().DeviceId +
                    "\ndevice model: " + BralaVik.Services.AppInfo.GetInstance().DeviceModel +
                    "\ndevice user name: " + BralaVik.Services.AppInfo.GetInstance().DeviceUserName +
                    "\nOS version: " + BralaVik.Services.AppInfo.GetInstance().OSVersion +
                    "\n");

                // Subscribes the empty static handler, so unobserved task exceptions are routed to
                // it instead of being left unhandled.
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                // Runs before table creation and InitData, so a version-upgrade reset of the data
                // sync service happens before DataSyncServiceManager.Init.
                VersionTrackingDialog();

                // Create all tables
                try
                {
                    // If creating the tables throws, the database is rebuilt and creation is tried
                    // once more. A second failure propagates out of Initialise.
                    await BralaVik.Services.DataRepositoryService.CreateAllTables();
                }
                catch (Exception e)
                {
                    SQLiteDataRepository.RebuildDB();
                    await BralaVik.Services.DataRepositoryService.CreateAllTables();
                }

                // Reads the stored logged-in user into the session. InitData and ApplicationClose
                // later read IsLoggedOut from it.
                SessionInfo.UserInfo = BralaVik.Services.DataRepositoryService.UserRepository.GetLoggedInUser();

                // Route registration happens before MainPage is replaced, so the navigation page
                // finds the tabs and targets already registered.
                SetNavigationRoutes();

                await InitData();

               
                // Asks the platform file helper to exclude the app's files from device backup on
                // every startup.
                Xamarin.Forms.DependencyService.Get<IFileHelper>().SkipAllFileBackup();
                // Replacing MainPage here ends the StartupPage phase.
                await SetMainPage();
                Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - Application starting first page");
            }
            else
            {
                // Startup stops here: no tables, session or routes are set up.
                MainPage = new ClosingPage();
            }
        }



        /// <summary>
        /// Wraps the main page in a NavigationPage with white bar text. If building the page fails,
        /// the error is logged and the user is logged out instead of the app crashing.
        /// </summary>
        private async Task SetMainPage()
        {
            try
            {
                // NavigationStack and TopPage depend on this being a NavigationPage, since they
                // read its Navigation stack.
                MainPage = new NavigationPage(new MainNavigationPage());
                MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
                Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - Application finished starting first page");
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);

                Logging.GetInstance().Log(Logging.Level.Fatal, "Something went wrong starting up the app -> forced log out");
                // On a construction failure, MainPage still holds the previous page (the
                // StartupPage) when the logout runs.
                await BralaVik.Services.DataSyncService.GetInstance().Logout(true);
            }
        }

        /// <summary>
        /// Initialises the sync manager, hands a new AuthenticationService to the DataSyncService
        /// singleton, and then rebuilds the session from the database. A failure in the session
        /// step forces a logout instead of stopping startup.
        /// </summary>
        private async Task InitData()
        {
            // Awaited first so the sync services are ready before authentication is attached and
            // account data is loaded.
            await BralaVik.Services.DataSyncServiceManager.GetInstance().Init();

            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - tables created in PCL");


            AuthenticationService authMan = new AuthenticationService();
            // DataSyncService receives its authentication service here, so any Logout call before
            // this point runs against an uninitialised instance.
            DataSyncService.GetInstance().Initialise(authMan);

            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - starting background processes in PCL");

            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - load user data from database.");

            ConfigInfo.ReadFromDb();
            try
            {
                // Clears the session before configuration and account data are reloaded. Account
                // infos are only loaded when the stored user is not logged out.
                SessionInfo.Clear();
                ConfigInfo.ReadFromDb();
                if (SessionInfo.UserInfo.IsLoggedOut == false)
                {
                    SessionInfo.LoadAccountInfos();
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Something went wrong starting up the app -> forced log out", e.Message);
                // Any exception while reloading session data leads to a forced logout, the same as
                // a failure in SetMainPage.
                await BralaVik.Services.DataSyncService.GetInstance().Logout(true);
            }
        }


        /// <summary>
        /// Records the launch with Xamarin.Essentials version tracking. On the first launch of a
        /// new version it sends a tracking action with the old and new version; when an older
        /// version was installed before, it also runs the upgrade migration.
        /// </summary>
        private void VersionTrackingDialog()
        {
            // Stays empty on the very first launch ever, so Version From is sent as an empty
            // string in that case.
            var previousVersion = string.Empty;
            // Track must be called before the VersionTracking properties below are read, since it
            // records the current launch.
            Xamarin.Essentials.VersionTracking.Track();
            var currentVersion = Xamarin.Essentials.VersionTracking.CurrentVersion;

            if (!Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
            {
                previousVersion = Xamarin.Essentials.VersionTracking.PreviousVersion;
            }
           
            var properties = new Dictionary<string, string>
                            {
                                { "Version From", previousVersion },
                                { "Version To", currentVersion },
                            };


            // True once per installed version. A fresh install gets only the tracking action,
            // while an update from an older build also gets the migration.
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                DALTAVOTracker.Action(ActionNames.AppVersionining, properties);

                if (!Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
                {
                    MigrateAfterInstallNewAppVersion();
                }
            }
        }

        /// <summary>
        /// The only migration step is a reset of the data sync service. It runs before InitData
        /// calls DataSyncServiceManager.Init.
        /// </summary>
        private void MigrateAfterInstallNewAppVersion()
        {
            BralaVik.Services.DataSyncServiceManager.GetInstance().ResetDataSyncService();
        }

        protected override void OnSleep()
        {
            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - OnSleep");
        }

        /// <summary>
        /// Re-checks the device each time the app resumes, so a device that is detected later still
        /// triggers the close sequence.
        /// </summary>
        protected override void OnResume()
        {
            // Check for Jail Break
            CheckForJailbreak();

            Logging.GetInstance().Log(Logging.Level.Info, "- DALTAVO - OnResume");
        }

        /// <summary>
        /// Async void lifecycle override: the platform does not wait for Initialise, so StartupPage
        /// stays visible until Initialise swaps MainPage.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            await Initialise();
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Null when MainPage or its Navigation is null, because of the null-conditional operators.
        /// </summary>
        public IReadOnlyList<Page> NavigationStack => MainPage?.Navigation?.NavigationStack;

        /// <summary>
        /// Finds the page the user is looking at. A ContentPage MainPage is returned as is. A
        /// TabbedPage gives its current tab, else its first child, else null. Otherwise the last
        /// entry of the navigation stack is used, or MainPage when the stack is empty.
        /// </summary>
        public Page TopPage
        {
            get
            {
                if (MainPage is ContentPage)
                {
                    return MainPage;
                }

                // CurrentPage can be null before a tab is selected, so the first child is used as
                // a fallback.
                if (MainPage is TabbedPage tabbedPage)
                {
                    var page = tabbedPage.CurrentPage;
                    if (page == null)
                    {
                        if (!tabbedPage.Children.Any())
                        {
                            return null;
                        }

                        page = tabbedPage.Children[0];
                    }
                    return page;
                }

                // After SetMainPage, MainPage is a NavigationPage and ends up on this path. For a
                // stack of [MainNavigationPage, BillsPage], BillsPage is returned.
                var stack = NavigationStack;
                if (stack == null)
                {
                    return null;
                }

                if (stack.Count > 0)
                {
                    return stack[stack.Count - 1];
                }

                // An empty but non-null stack falls back to MainPage itself.
                return MainPage;
            }
        }

        /// <summary>
        /// Casts the platform's current application to App; this throws if another Application type
        /// is running.
        /// </summary>
        public static App Current { get => (App)Application.Current; }
        /// <summary>
        /// Null-safe shortcut: null when no App is current or TopPage finds nothing.
        /// </summary>
        public static Page CurrentPage => Current?.TopPage;

        /// <summary>
        /// Clears and re-registers every tab and page target. AddTab takes the tab's trid.
        /// AddTarget takes an array of trids, where the first is normally the owning tab and the
        /// second the page. visibleType limits a target to logged-in or logged-out users, and
        /// accountTypes further limits logged-in targets.
        /// </summary>
        private void SetNavigationRoutes()
        {
            // ResetRoutes returns the object that all later AddTab and AddTarget calls register
            // into.
            var navigationMan = _navigationService.ResetRoutes();

            // ***** home nav tab
            navigationMan.AddTab("Home",
                StyleSheetValues.FontIcons.Home,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                trids: NavPageNames.HomeTab);

            // The Home page is registered with the same caption and icon as its tab and is always
            // visible.
            navigationMan.AddTarget("Home",
                StyleSheetValues.FontIcons.Home,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(WelcomePage),
                trids: new NavPageNames[] { NavPageNames.HomeTab, NavPageNames.Home});

            // ***** usage nav tab
            navigationMan.AddTab("Usage",
                StyleSheetValues.FontIcons.Chart,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                trids: NavPageNames.UsageTab);

            // Shown only to logged-in users with a MilaTro account.
            navigationMan.AddTarget("MilaTro",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(BralaVikDashboardPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.MilaTroDashboard });

            // The logged-out Usage page and the logged-in UsagePage targets share the caption
            // "Usage" but differ in visibility and account types.
            navigationMan.AddTarget("Usage",
                StyleSheetValues.FontIcons.Chart,
                visibleType: NavigationItem.VisibleTypEnum.LogoutOnly,
                pageType: typeof(UsageLoggedOutPage),
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.UsageLoggedOut });

            // UsagePage for Credit and MilaTro accounts; Prepaid accounts get the same page type
            // under the PrePaidUsage trid below.
            navigationMan.AddTarget("Usage",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(UsagePage),
                accountTypes: new List<string> { AccountTypeCodes.Credit, AccountTypeCodes.MilaTro },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.Usage });

            navigationMan.AddTarget("Email usage",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(DownloadMyUsagePage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.DownloadMyUsage });

            // The same page type as the Credit and MilaTro usage target, registered again for
            // Prepaid under a separate trid.
            navigationMan.AddTarget("Usage",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(UsagePage),
                accountTypes: new List<string> { AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.PrePaidUsage });

            navigationMan.AddTarget("Appliances",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(SpendingAwarenessCalculatorPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit, AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.ApplianceCalculator });

            // Besides the three account types, this target carries a tariff code list, an extra
            // filter that no other target here uses.
            navigationMan.AddTarget("Tips",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(ApplianceTipsPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit, AccountTypeCodes.Prepaid },
                tariffCodes: new List<string> { "R" },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.ApplianceTips });

            // Milatro pages
            navigationMan.AddTarget("Plan",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(BralaVikMyPlanPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.MilaTroPlanDetails });

            navigationMan.AddTarget("Allowance",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(MilaTroAllowancePage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro },
                trids: new NavPageNames[] { NavPageNames.UsageTab, NavPageNames.MilaTroAllowance });


            // ***** finances nav tab
            navigationMan.AddTab("special treatment in MainNavigationPageModel",
                StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                trids: NavPageNames.FinancesTab);

            // Logged-out users see this billing page. Logged-in users see the Projected bill,
            // Bills and Balance targets, filtered by account type.
            navigationMan.AddTarget("Billing",
                StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.LogoutOnly,
                pageType: typeof(FinancesLoggedOutPage),
                trids: new NavPageNames[] { NavPageNames.FinancesTab, NavPageNames.FinancesLoggedOut });

            navigationMan.AddTarget("Projected bill",
                StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(ProjectedBillPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit },
                trids: new NavPageNames[] { NavPageNames.FinancesTab, NavPageNames.ProjectedBill });

            navigationMan.AddTarget("Bills",
                StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(BillsPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit },
                trids: new NavPageNames[] { NavPageNames.FinancesTab, NavPageNames.Bills });

            // Credit and MilaTro accounts get BalancePage; Prepaid accounts get PrepaidBalancePage
            // under a separate trid, with the same caption.
            navigationMan.AddTarget("Balance",
               StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(BalancePage),
                accountTypes: new List<string> { AccountTypeCodes.Credit, AccountTypeCodes.MilaTro },
                trids: new NavPageNames[] { NavPageNames.FinancesTab, NavPageNames.Balance });

            navigationMan.AddTarget("Balance",
                StyleSheetValues.FontIcons.Money,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(PrepaidBalancePage),
                accountTypes: new List<string> { AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.FinancesTab, NavPageNames.PrePaidBalance });


            // ***** payments nav tab
            navigationMan.AddTab("special treatment in MainNavigationPageModel",
               StyleSheetValues.FontIcons.Pay,
               visibleType: NavigationItem.VisibleTypEnum.Always,
               trids: NavPageNames.PayTab);

            // Prepaid accounts get Buy instead of the Pay and Plans targets that Credit and
            // MilaTro accounts get.
            navigationMan.AddTarget("Buy",
                StyleSheetValues.FontIcons.Pay,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(BuyLoggedInPage),
                accountTypes: new List<string> { AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.PayTab, NavPageNames.BuyLoggedIn });

            navigationMan.AddTarget("Pay",
                StyleSheetValues.FontIcons.Pay,
                visibleType: NavigationItem.VisibleTypEnum.LogoutOnly,
                pageType: typeof(PayLoggedOutPage),
                trids: new NavPageNames[] { NavPageNames.PayTab, NavPageNames.PayLoggedOut });

            // This target's trids begin with PayLoggedIn and end with PayPower.
            navigationMan.AddTarget("Pay",
                StyleSheetValues.FontIcons.Pay,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(PayLoggedInPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit },
                trids: new NavPageNames[] { NavPageNames.PayLoggedIn, NavPageNames.PayPower });


            navigationMan.AddTarget("Plans",
                StyleSheetValues.FontIcons.Pay,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(PaymentsPage),
                accountTypes: new List<string> { AccountTypeCodes.MilaTro, AccountTypeCodes.Credit },
                trids: new NavPageNames[] { NavPageNames.PayLoggedIn, NavPageNames.Payments });

            navigationMan.AddTarget("Receipts",
                StyleSheetValues.FontIcons.Pay,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(PrePaidReceiptsPage),
                accountTypes: new List<string> { AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.PayLoggedIn, NavPageNames.PrePaidReceipts });

            // ***** outages nav tab
            navigationMan.AddTab("Outages",
                StyleSheetValues.FunctionFontIcons.Outages,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                trids: NavPageNames.OutagesTab);

            // All outage targets are visible whether or not the user is logged in.
            navigationMan.AddTarget("Outages",
                StyleSheetValues.FunctionFontIcons.Outages,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(OutagesPage),
                trids: new NavPageNames[] { NavPageNames.OutagesTab, NavPageNames.Outages });

            navigationMan.AddTarget("Report fault",
                StyleSheetValues.FunctionFontIcons.Outages,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(OutagesReportPage),
                trids: new NavPageNames[] { NavPageNames.OutagesTab, NavPageNames.OutagesReport });

            navigationMan.AddTarget("Tips",
                StyleSheetValues.FunctionFontIcons.Outages,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(OutagesTipsPage),
                trids: new NavPageNames[] { NavPageNames.OutagesTab, NavPageNames.OutagesTips });

            navigationMan.AddTarget("Emergency WA",
                StyleSheetValues.FunctionFontIcons.Outages,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(OutagesEmergencyWAPage),
                trids: new NavPageNames[] { NavPageNames.OutagesTab, NavPageNames.OutagesEmergencyWA });

            // more tab
            navigationMan.AddTab("More",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                trids: NavPageNames.MoreTab);

            navigationMan.AddTarget("Feedback",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(UserFeedbackPage),
                trids: new NavPageNames[] { NavPageNames.MoreTab, NavPageNames.UserFeedbackForm });

            // Accounts and Notifications are limited to logged-in users but have no account-type
            // filter.
            navigationMan.AddTarget("Accounts",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(AccountsPage),
                trids: new NavPageNames[] { NavPageNames.MoreTab, NavPageNames.Accounts });

            navigationMan.AddTarget("Notifications",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(NotificationHistoryPage),
                trids: new NavPageNames[] { NavPageNames.MoreTab, NavPageNames.NotificationHistory });

            navigationMan.AddTarget("Contact us",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.LoginOnly,
                pageType: typeof(ContactPage),
                accountTypes: new List<string> { AccountTypeCodes.Prepaid },
                trids: new NavPageNames[] { NavPageNames.MoreTab, NavPageNames.Contacts });

            // Settings and Feedback are the only More-tab targets visible both logged in and out.
            navigationMan.AddTarget("Settings",
                StyleSheetValues.FontIcons.More,
                visibleType: NavigationItem.VisibleTypEnum.Always,
                pageType: typeof(SettingsPage),
                trids: new NavPageNames[] { NavPageNames.MoreTab, NavPageNames.Settings });
        }

        /// <summary>
        /// Shows a user-facing alert chosen by the exception type and returns false in each branch.
        /// Network, server-connection, base StandardException and unknown exceptions are also
        /// reported to GlobalExceptionReporter; unauthorized and unsuccessful ones are only shown.
        /// Relies on _popUpService, which the App constructor sets.
        /// </summary>
        public static async Task<Boolean> handleException(Exception e)
        {          
            // Connectivity errors get a fixed message instead of the exception text.
            if (e is NoNetworkException ||
                e is ServerConnectionException)
            {
                GlobalExceptionReporter.Instance.Report(e, false);
                await _popUpService.Alert("No internet connectivity.\n\nPlease try again", "Ok");
                return false;
            }
            else if (e is StandardExceptions.UnauthorizedException)
            {
                // The exception's own message is shown to the user and nothing is reported.
                await _popUpService.Alert(e.Message, "Ok");
                return false;

            }
            else if (e is StandardExceptions.UnsuccessfulException)
            {
                await _popUpService.Alert(e.Message, "Ok");
                return false;
            }
            else if (e is StandardExceptions.StandardException)
            {
                // Reached only by StandardException types that did not match an earlier branch,
                // because the checks run top-down.
                GlobalExceptionReporter.Instance.Report(e, false);
                await _popUpService.Alert(e.Message, "Ok");
                return false;
            }

            else
            {
                // other exception types mean a serious error
                GlobalExceptionReporter.Instance.Report(e, false);
                // For any other type only the type name is shown, for example "System Error
                // NullReferenceException".
                await _popUpService.Alert("System Error " + e.GetType().Name, "Ok");
                return false;

            }
        }
    }
}
