/*
 * Builds the ordered list of summary tiles shown for the session's primary account and publishes
 * it for binding. LoadData sets five contract flags from the primary property's contract and
 * renewable types on a background task. BuildHeadlines then filters a fixed tile catalogue, plus
 * Custom tiles read from config JSON, through CheckForFeatureSet, and UpdateHeadlineContent fills
 * each surviving tile from repositories and data centers and drops the hidden ones. The result is
 * staged in _tempQuickSummaryList and then assigned on the main thread as a new collection sorted
 * by Position. Overlapping loads are merged through two busy flags, and GotNewData starts a reload
 * when a sync message concerns the primary account or no account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using static BralaVik.Services.DataRepositoryService;
using Xamarin.Forms;
using NotificationSetting = BralaVik.Data.Models.NotificationSetting;
using Outage = BralaVik.Data.Models.Outage;

namespace BralaVik.PageModels
{
    public class QuickSummaryViewModel : BasePageModel
    {
        /// <summary>
        /// Starts as an empty collection, so bindings see a non-null list before the first load
        /// finishes.
        /// </summary>
        ObservableCollection<QuickSummaryModel> quickSummaryList = new ObservableCollection<QuickSummaryModel>();
        public ObservableCollection<QuickSummaryModel> QuickSummaryList
        {
            get
            {
                return quickSummaryList;
            }

            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // LoadData always assigns a new instance, so every completed load raises the
                // change notification.
                if (Equals(QuickSummaryList, value))
                {
                    return;
                }

                quickSummaryList = value;
                OnPropertyChanged(nameof(QuickSummaryList));
            }
        }

        public QuickSummaryViewModel() : base(NavPageNames.ComponentView)
        {
        }

        bool showHeadlines;
        public bool ShowHeadlines
        {
            get
            {
                return showHeadlines;
            }

            set
            {
                if (showHeadlines == value)
                {
                    return;
                }

                showHeadlines = value;
                OnPropertyChanged(nameof(ShowHeadlines));
            }
        }

        /// <summary>
        /// LoadData sets this to true only when more than one tile survives filtering, so a single
        /// tile is shown without animation.
        /// </summary>
        bool runAnimation = false;
        public bool RunAnimation
        {
            get
            {
                return runAnimation;
            }

            set
            {
                if (runAnimation == value)
                {
                    return;
                }

                runAnimation = value;
                OnPropertyChanged(nameof(RunAnimation));
            }
        }

        /// <summary>
        /// Contract flags written in LoadData and read by CheckForFeatureSet and
        /// UpdateHeadlineContent. They all reset to false when the user is logged out. For a
        /// logged-in user at most one of each MA pair and each MP pair is true, because each NB
        /// flag is defined as "not GEN".
        /// </summary>
        bool IsPPM = false;
        bool IsMA_NB = false;
        bool IsMA_GEN = false;
        bool IsMP_NB = false;
        bool IsMP_GEN = false;

        /// <summary>
        /// An async void override, so any exception not caught here would escape the awaiting
        /// caller. Every failure is therefore logged in place. A message with an empty account
        /// number reloads unconditionally, while a message for another account is ignored.
        /// </summary>
        protected async override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            try
            {
                if (string.IsNullOrEmpty(messageParameter.AccountNumber))
                {
                    await LoadData();
                }
                else
                {
                    if (messageParameter.AccountNumber == SessionInfo.PrimaryAccountNumber)
                    {
                        await LoadData();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Staging list for one load. BuildHeadlines replaces it, UpdateHeadlineContent prunes it,
        /// and the main-thread step reads it. It is null until the first BuildHeadlines call.
        /// </summary>
        List<QuickSummaryModel> _tempQuickSummaryList = null;

        /// <summary>
        /// Together with the pending flag below, this makes calls to LoadData that arrive while a
        /// load is running collapse into one extra reload instead of running in parallel.
        /// </summary>
        bool _isLoadingData = false;
        bool _hasPendingLoadingDataRequests = false;

        /// <summary>
        /// Runs the internal tiles, then the flag computation, filtering and content fill off the
        /// UI thread. It then publishes results on the main thread and finally replays a reload if
        /// any call arrived meanwhile.
        /// </summary>
        public override async Task LoadData()
        {
            // FIRST: Load internal tiles
            LoadInternalData();

            try
            {
                // A second caller only records that another pass is needed and returns at once.
                // The running pass performs that reload in the loop near the end.
                if (_isLoadingData == true)
                {
                    // Add a pending request for data loading
                    _hasPendingLoadingDataRequests = true;
                    return;
                }

                _isLoadingData = true;

                // SECOND: Load server tiles
                await Task.Run(() =>
                {

                    // When logged out every contract flag is false, so only tiles with an empty
                    // FeatureSet, or the login-state keywords, can pass CheckForFeatureSet.
                    if (SessionInfo.UserInfo.IsLoggedOut)
                    {
                        //MAIN METADATA
                        IsMA_GEN = false;
                        IsMA_NB = false;
                        IsMP_GEN = false;
                        IsMP_NB = false;
                        IsPPM = false;
                    }
                    else
                    {
                        // If PrimaryPropertyInfo is null, the ?. yields null, each ContractType
                        // comparison is false and the && short-circuits before RenewableType is
                        // read, so all flags become false. For example, ContractType "Credit" with
                        // RenewableType "REBS" gives IsMA_GEN true and IsMA_NB false, while
                        // "Credit" with any other renewable type gives IsMA_NB true.
                        IsPPM = (SessionInfo.PrimaryPropertyInfo?.ContractType == "Prepaid") ? true : false;
                        IsMA_GEN = (SessionInfo.PrimaryPropertyInfo?.ContractType == "Credit" && (SessionInfo.PrimaryPropertyInfo.RenewableType == "DEBS" || SessionInfo.PrimaryPropertyInfo.RenewableType == "REBS")) ? true : false;
                        IsMA_NB = (SessionInfo.PrimaryPropertyInfo?.ContractType == "Credit" && !IsMA_GEN) ? true : false;
                        IsMP_GEN = (SessionInfo.PrimaryPropertyInfo?.ContractType == "MilaTro" && (SessionInfo.PrimaryPropertyInfo.RenewableType == "DEBS" || SessionInfo.PrimaryPropertyInfo.RenewableType == "REBS")) ? true : false;
                        IsMP_NB = (SessionInfo.PrimaryPropertyInfo?.ContractType == "MilaTro" && !IsMP_GEN) ? true : false;
                    }

                    // Must come before UpdateHeadlineContent, which iterates the list that
                    // BuildHeadlines creates.
                    BuildHeadlines();

                    UpdateHeadlineContent();
                });

                // FINAL
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Bound properties and the collection are set on the main thread. Two or more
                    // tiles enable the animation, and zero tiles hide the section.
                    ShowHeadlines = (_tempQuickSummaryList.Count > 0);
                    RunAnimation = (_tempQuickSummaryList.Count > 1);

                    // Sorting by Position lets Custom tiles from config slot between built-in
                    // ones. For example, a Custom tile at Position 25 lands between PeriodSummary
                    // (20) and DailyUsage (30).
                    QuickSummaryList = new ObservableCollection<QuickSummaryModel>(_tempQuickSummaryList.OrderBy(h => h.Position));
                });

                // Both flags are cleared before the recursive call so that it runs instead of
                // being deferred again. Any request that arrives during that call is handled by
                // the call's own loop.
                while (_hasPendingLoadingDataRequests == true)
                {
                    _hasPendingLoadingDataRequests = false;

                    _isLoadingData = false;

                    await LoadData();
                }

                // Cleared only after any pending reloads finish, so a caller arriving during them
                // is still queued rather than started in parallel.
                _isLoadingData = false;
            }
            catch (Exception ex)
            {
                // Also cleared on failure; otherwise every later LoadData would only set the
                // pending flag and return, and the tiles would never refresh again.
                _isLoadingData = false;
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the staging list from the built-in catalogue plus config Custom tiles, keeping
        /// only tiles whose FeatureSet matches the current flags. It does not set any content.
        /// </summary>
        void BuildHeadlines()
        {
            _tempQuickSummaryList = new List<QuickSummaryModel>();

            // FeatureSet values are comma-separated keywords, but CheckForFeatureSet matches them
            // by substring, so spacing and order in these strings do not matter.
            List<QuickSummaryModel> headlines = new List<QuickSummaryModel>
                {
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.Outages, FeatureSet = "LOGIN_ONLY", Position = 10 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.PeriodSummary, FeatureSet = "MA_NB, MA_GEN, MP_NB, MP_GEN", Position = 20 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.DailyUsage, FeatureSet = "LOGIN_ONLY", Position = 30 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.HourlyUsage, FeatureSet = "MP_GEN, MP_NB", Position = 40 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.PeriodREBuyback, FeatureSet = "MP_GEN, MA_GEN", Position = 50 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.DailyREBuyback, FeatureSet = "MP_GEN, MA_GEN", Position = 60 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.AccountBalance, FeatureSet = "MP_GEN, MA_GEN, MP_NB, MA_NB", Position = 70 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.MeterBalance, FeatureSet = "PPM", Position = 80 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.ProjectedBill, FeatureSet = "MA_NB, MA_GEN, MP_NB, MP_GEN", Position = 90 },
                    new QuickSummaryModel() { TileKey = QuickSummaryTileKey.DailyCost, FeatureSet = "PPM", Position = 100 },                    
                };

            // The config value is expected to be a JSON array of QuickSummaryModel. Malformed JSON
            // throws out of DeserializeObject and is logged by LoadData's catch, leaving the
            // previous list on screen.
            string configHeadlinesSettings = ConfigInfo.LookupHelpMessage("HeadlineTiles");
            if (!string.IsNullOrEmpty(configHeadlinesSettings))
            {
                // GETS BUSINESS RULES FROM SERVER
                List<QuickSummaryModel> businessRuleHeadlines = JsonConvert.DeserializeObject<List<QuickSummaryModel>>(configHeadlinesSettings);

                if (businessRuleHeadlines != null)
                {
                    // NOW only introduce Custom tiles from business rules
                    foreach (var businessRuleHeadline in businessRuleHeadlines)
                    {
                        if (businessRuleHeadline.TileKey == QuickSummaryTileKey.Custom)
                        {
                            headlines.Add(businessRuleHeadline);
                        }
                    }
                }
            }

            // Based on user info we display the available tiles only
            foreach (var headlineTile in headlines)
            {
                if (CheckForFeatureSet(headlineTile))
                {
                    _tempQuickSummaryList.Add(headlineTile);
                }
            }
        }

        /// <summary>
        /// Fills the title, value and note fields of each staged tile from cached repositories and
        /// data centers. Tiles whose data has not synced yet, or that have nothing to show, are
        /// marked invisible and removed at the end.
        /// </summary>
        void UpdateHeadlineContent(object sender = null)
        {
            // Shared by the two buyback cases. The daily buyback case only assigns it when a GEN
            // flag is set.
            double units = 0;

            bool isTileAlert = false;

            try
            {
                // Every tile starts visible, and each case hides its tile when data is missing.
                // Tiles with no matching case, such as Custom ones, keep the content they came
                // with from config.
                foreach (QuickSummaryModel tile in _tempQuickSummaryList)
                {
                    // We start by showing it
                    tile.IsVisible = true;

                    // TileKey is matched against the enum member names as strings, so a config
                    // tile whose key spelling differs from these names falls into no case and
                    // stays as given.
                    switch (tile.TileKey)
                    {
                        case nameof(QuickSummaryTileKey.AccountBalance):
                            {
                                tile.TitleLeft = "Account balance";
                                tile.ContentLeft = "Overdue";

                                isTileAlert = false;

                                // The code treats DateTime.MinValue as "never synced" and hides
                                // the tile until the billing balance has synced at least once for
                                // this user.
                                DateTime lastTimeSyncedBillingBalance = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(BillingBalanceDataSyncService).Name, SessionInfo.UserInfo.Name, "");
                                if (lastTimeSyncedBillingBalance.CompareTo(DateTime.MinValue) != 0)
                                {
                                    string pastDue = "No";
                                    string strOverdue = string.Empty;
                                    // An overdue account shows the overdue amount, for example
                                    // "$12.50" with note "Yes", and raises the alert. Otherwise
                                    // the total owing is shown, and a negative total such as -45.3
                                    // becomes "$45.30 CR".
                                    if (SessionInfo.PrimaryAccount.ShowOverdue)
                                    {
                                        strOverdue = $"${SessionInfo.PrimaryAccount.Overdue:F2}";
                                        isTileAlert = true;
                                        pastDue = "Yes";
                                    }
                                    else
                                    {
                                        if (SessionInfo.PrimaryAccountTotalOwing.IsNegative())
                                        {
                                            strOverdue = $"${Math.Abs(SessionInfo.PrimaryAccountTotalOwing):F2} CR";
                                        }
                                        else
                                        {
                                            strOverdue = $"${SessionInfo.PrimaryAccountTotalOwing:F2}";
                                        }
                                    }

                                    tile.ValueStringRight = strOverdue;
                                    tile.ValueStringNoteRight = pastDue;
                                    tile.IsAlert = isTileAlert;
                                }
                                else
                                {
                                    // Hidden tile
                                    tile.IsVisible = false;
                                }

                                break;
                            }
                        case nameof(QuickSummaryTileKey.DailyCost):
                            {
                                // Shown only when a prepaid balance row exists for the primary
                                // account and a last cost date has been recorded.
                                PrepaidBalance balance = DataRepositoryService.PrepaidBalanceRepository.GetBalance(SessionInfo.PrimaryAccountNumber);

                                if (balance != null)
                                {
                                    tile.TitleLeft = "Cost";
                                    tile.ContentLeft = "Yesterday";

                                    double dailyCost = UsageDataCenter.LastDailyCost();
                                    tile.ValueStringRight = $"{dailyCost:F2}";

                                    DateTime lastDateCost = UsageDataCenter.LastDateCost();
                                    tile.ValueStringNoteRight = DateUtil.ToString(lastDateCost, string.Empty);

                                    tile.IsVisible = (lastDateCost.CompareTo(DateTime.MinValue) != 0);
                                }
                                else
                                {
                                    // Hidden tile
                                    tile.IsVisible = false;
                                }

                                break;
                            }

                        case nameof(QuickSummaryTileKey.DailyREBuyback):
                            {
                                tile.TitleLeft = "RE Buyback";
                                tile.ContentLeft = "Yesterday";

                                DateTime lastDate = DateTime.MinValue;

                                // Both branches read the usage for the last usage date of the
                                // contract's series. If neither GEN flag is set, lastDate stays
                                // MinValue and the tile is hidden.
                                if (IsMA_GEN)
                                {
                                    units = UsageDataCenter.DailyUsage(UsageDataCenter.LastDateUsageMA(), true, false);
                                    lastDate = UsageDataCenter.LastDateUsageMA();
                                }
                                else if (IsMP_GEN)
                                {
                                    units = UsageDataCenter.DailyUsage(UsageDataCenter.LastDateUsageMP(), true, false);
                                    lastDate = UsageDataCenter.LastDateUsageMP();
                                }

                                tile.ValueStringRight = UsageDataCenter.LastDailyBuyBackDisplay(units);
                                tile.ValueStringNoteRight = DateUtil.ToString(lastDate, string.Empty);

                                // Requires both a known date and positive units, so a day with
                                // zero buyback is hidden.
                                tile.IsVisible = (lastDate.CompareTo(DateTime.MinValue) != 0 && units > 0);
                                break;
                            }
                        case nameof(QuickSummaryTileKey.DailyUsage):
                            {
                                tile.TitleLeft = "Usage";

                                // Keyed by user name and the property's consumer number. Note that
                                // the sync schedule lookups here use a consumer number, whereas
                                // the balance and forecast lookups use the account number.
                                DateTime lastTimeSyncedGeneration = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(UsageDailyDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                                if (lastTimeSyncedGeneration.CompareTo(DateTime.MinValue) != 0)
                                {
                                    DateTime lastDate = DateTime.MinValue;

                                    // MilaTro contracts use the MP usage series; every other
                                    // contract reads the MA series.
                                    if (IsMP_GEN || IsMP_NB)
                                    {
                                        tile.ContentLeft = "Daily";
                                        lastDate = UsageDataCenter.LastDateUsageMP();
                                        tile.ValueStringRight = UsageDataCenter.LastDailyUsageMPDisplay();
                                    }
                                    else
                                    {
                                        tile.ContentLeft = "Yesterday";
                                        lastDate = UsageDataCenter.LastDateUsageMA();
                                        tile.ValueStringRight = UsageDataCenter.LastDailyUsageMADisplay();
                                    }

                                    tile.ValueStringNoteRight = DateUtil.ToString(lastDate, string.Empty);

                                    tile.IsVisible = (lastDate.CompareTo(DateTime.MinValue) != 0);
                                }
                                else
                                {
                                    // Hidden
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.HourlyUsage):
                            {
                                tile.TitleLeft = "Usage";
                                tile.ContentLeft = "Hourly";

                                // Hidden until hourly usage has synced for this consumer number.
                                DateTime lastTimeSyncedHourly = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(UsageHourlyDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                                if (lastTimeSyncedHourly.CompareTo(DateTime.MinValue) != 0)
                                {
                                    string dayHourlyTittle = "Today ";
                                    // Built from the device clock. At 2:15 PM this gives "Today 2
                                    // pm - 3 pm", with the AM/PM designator taken from the current
                                    // culture.
                                    dayHourlyTittle = dayHourlyTittle + DateTime.Now.ToString("h tt").ToLower() + " - " + DateTime.Now.AddHours(1).ToString("h tt").ToLower();

                                    tile.ValueStringRight = UsageDataCenter.CurrentHourUsageDisplay();

                                    tile.ValueStringNoteRight = dayHourlyTittle;
                                }
                                else
                                {
                                    // Hidden
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.MeterBalance):
                            {
                                // Reset for each tile because the variable is shared across cases.
                                isTileAlert = false;

                                PrepaidBalance balance = DataRepositoryService.PrepaidBalanceRepository.GetBalance(SessionInfo.PrimaryAccountNumber);

                                if (balance != null)
                                {
                                    DateTime lastTimeSyncedPrepaidBalance = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(PrepaidBalanceDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryAccountNumber);

                                    string title = "Meter balance";
                                    // A negative balance switches the title to "Emergency credit"
                                    // and raises the alert. For example, -3.5 is shown as
                                    // "$-3.50".
                                    if (balance.AccountBalance < 0)
                                    {
                                        title = "Emergency credit";
                                        isTileAlert = true;
                                    }

                                    tile.IsAlert = isTileAlert;
                                    tile.TitleLeft = title;
                                    tile.ValueStringRight = $"${balance.AccountBalance:F2}";
                                    // The note shows when the prepaid balance last synced, not
                                    // when the balance itself changed.
                                    tile.ValueStringNoteRight = DateUtil.ToString(lastTimeSyncedPrepaidBalance, string.Empty);
                                }
                                else
                                {
                                    // Hidden
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.Outages):
                            {
                                tile.TitleLeft = "Outage";
                                // Outage tiles are always styled as alerts while visible.
                                tile.IsAlert = true;

                                // Show the newer outage of the primary account
                                List<Outage> outages = DataRepositoryService.OutagesRepository.GetOutageList().OrderByDescending(outage => outage.LastUpdatedDate).ToList();

                                if (outages != null && outages.Count > 0)
                                {
                                    if (SessionInfo.PrimaryPropertyInfo != null)
                                    {
                                        // LINQ ordering is stable, so this second sort moves
                                        // outages in the primary property's area to the front
                                        // while keeping newest-first order within each group. For
                                        // example, with a newer outage in area B and an older one
                                        // in area A, a property in A shows the A outage.
                                        outages = outages.OrderByDescending(outage => outage.ServiceArea == SessionInfo.PrimaryPropertyInfo.Area).ToList();
                                    }

                                    tile.ContentLeft = outages[0].ServiceArea;
                                    tile.ValueStringRight = outages[0].Type;
                                    tile.ValueStringNoteRight = DateTimeUtil.ToString(outages[0].LastUpdatedDate);
                                }
                                else
                                {
                                    // Hidden tile
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.PeriodREBuyback):
                            {
                                tile.TitleLeft = "RE Buyback";
                                tile.ContentLeft = "Current bill period";

                                // Uses the true argument; any total of zero or less hides the
                                // tile.
                                units = UsageDataCenter.TotalUnitsInCurrentPeriod(true);

                                if (units > 0)
                                {
                                    tile.ValueStringRight = UsageDataCenter.PeriodBuyBackDisplay();
                                    tile.ValueStringNoteRight = BillDataCenter.CurrentPeriodDateDisplay();
                                }
                                else
                                {
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.PeriodSummary):
                            {
                                tile.TitleLeft = "Usage";
                                tile.ContentLeft = "Current bill period";

                                // The period usage tile depends on the usage forecast sync for the
                                // account, not on a usage sync.
                                DateTime lastTimeSyncedUsageForecast = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(UsageForecastDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryAccountNumber);
                                if (lastTimeSyncedUsageForecast.CompareTo(DateTime.MinValue) != 0)
                                {
                                    tile.ValueStringRight = UsageDataCenter.TotalUnitsInCurrentPeriodDisplay();
                                    tile.ValueStringNoteRight = BillDataCenter.CurrentPeriodDateDisplay();
                                }
                                else
                                {
                                    // Hidden
                                    tile.IsVisible = false;
                                }
                                break;
                            }

                        case nameof(QuickSummaryTileKey.ProjectedBill):
                            {
                                tile.TitleLeft = "Projected bill";

                                isTileAlert = false;

                                DateTime lastTimeSyncedUsageForecastProjected = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(UsageForecastDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryAccountNumber);

                                // A property with a FinalDate set has no projected bill, so the
                                // tile is hidden.
                                if (SessionInfo.PrimaryPropertyInfo != null && SessionInfo.PrimaryPropertyInfo.FinalDate == null)
                                {
                                    // Takes the first forecast for the account whose consumer
                                    // number matches the primary property. Without one the tile is
                                    // hidden.
                                    UsageForecast forecast = DataRepositoryService.UsageForecastSummaryRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList()?.FirstOrDefault(f => f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                                    if (forecast != null)
                                    {
                                        NotificationSetting itemBillPrediction = DataRepositoryService.NotificationRepository.GetSetting(SessionInfo.PrimaryPropertyInfo.ConsumerNumber, NotificationSetting.SettingType.BillPrediction.ToString());
                                        // The alert is raised only when the bill prediction
                                        // setting is active and its value is less than the
                                        // estimated spend for the cycle end.
                                        if (itemBillPrediction != null && itemBillPrediction.Active && Convert.ToDouble(itemBillPrediction.Value) < forecast.CycleEndSpendEstimate)
                                        {
                                            isTileAlert = true;
                                        }

                                        tile.ContentLeft = "";
                                        tile.ValueStringRight = $"${forecast.CycleEndSpendEstimate:F0}";
                                        tile.ValueStringNoteRight = DateUtil.ToString(lastTimeSyncedUsageForecastProjected, string.Empty);
                                        tile.IsAlert = isTileAlert;
                                    }
                                    else
                                    {
                                        // Hidden tile
                                        tile.IsVisible = false;
                                    }
                                }
                                else
                                {
                                    // Hidden tile
                                    tile.IsVisible = false;
                                }

                                break;
                            }
                    }
                }

                // Only keep the ones that are visible
                _tempQuickSummaryList.RemoveAll(tile => tile.IsVisible == false);
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides whether a tile applies to the current user. An empty FeatureSet always passes,
        /// and LOGIN_ONLY decides by login state alone before any contract keyword is checked.
        /// LOGOUT_ONLY passes only when logged out, and while logged in it falls through to the
        /// contract checks. Otherwise any listed contract keyword whose flag is set is enough. For
        /// example, "MP_GEN, MA_GEN" passes for an MA_GEN account, and "PPM" fails for a Credit
        /// account.
        /// </summary>
        bool CheckForFeatureSet(QuickSummaryModel tile)
        {
            if (string.IsNullOrEmpty(tile.FeatureSet))
            {
                return true;
            }

            if ((tile.FeatureSet.Contains("LOGIN_ONLY")) && (IsLoggedIn))
            {
                return true;
            }
            else if ((tile.FeatureSet.Contains("LOGIN_ONLY")) && (!IsLoggedIn))
            {
                return false;
            }
            else if ((tile.FeatureSet.Contains("LOGOUT_ONLY")) && (!IsLoggedIn))
            {
                return true;
            }
            else if (((tile.FeatureSet.Contains("MA_NB")) && IsMA_NB) ||
                ((tile.FeatureSet.Contains("MA_GEN")) && IsMA_GEN) ||
                ((tile.FeatureSet.Contains("MP_NB")) && IsMP_NB) ||
                ((tile.FeatureSet.Contains("MP_GEN")) && IsMP_GEN) ||
                ((tile.FeatureSet.Contains("PPM")) && IsPPM))
            {
                return true;
            }

            return false;
        }
    }
}
