/*
 * Drives a dashboard page that compares a property's usage in the current hour with its hourly
 * peak allowance. A refresh enters through LoadData, called directly or from GotNewData when a
 * matching sync service reports new data. LoadData reloads plan data from stored JSON when the
 * primary property's location changes, reads the stored dashboard record, and then, on the main
 * thread, fills the chart collections and branches on the record's Type into on-peak, off-peak,
 * peak-free or message handling. The parsed current and lower plans, the last dashboard record and
 * the tracked location persist between refreshes, while SessionInfo carries the current peak-hour
 * usage and the warning mode. Progress bar widths are derived from ProgressBarWidth and are
 * recomputed when it changes or when on-peak values are applied.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;
using static BralaVik.Services.ServerDataSyncService;

namespace BralaVik.PageModels
{
    public partial class BralaVikDashboardPageModel : BasePageModel
    {  
        private double _hourlyUnitsInterval = 1;
        private double _maximumHourUsage;
        private bool _hasLowerPlan;
        private string _hourlyDate;
        private bool _animationEnabled = true;
        private double _allowance;
        private double _belowAllowance;
        private ObservableCollection<PowerUsageChart> _peakHourlyExceed = new ObservableCollection<PowerUsageChart>();
        private ObservableCollection<PowerUsageChart> _peakHourlyBackground = new ObservableCollection<PowerUsageChart>();
        private ObservableCollection<PowerUsageChart> _hourly = new ObservableCollection<PowerUsageChart>();
        private string _hourlyChartTitle;
        private bool _isPeakSeason;
        private string _planTypeText;
        private Color _planTypeColor;
        private string _trafficStatus;
        private Color _trafficStatusColor;
        private Color _timeBoxColor;
        private double _lastPeakHourUnits;
        private string _happyIndicatorFontIcon;
        private string _trafficStatusDetailsText;
        private DateTime _trafficStatusLastUpdated;
        private string _trafficStatusDetailText;
        /// <summary>
        /// Units still available in the current peak hour, clamped at zero; set only by
        /// OnPeakHandling and read by CalculateProgressBar.
        /// </summary>
        private double _remaingUnits;
        /// <summary>
        /// Minutes left in the current hour, taken from the on-peak JSON; it is only overwritten
        /// when that JSON is present.
        /// </summary>
        private double _remaingMinutes;
        ImageSource _flashIcon;
        ImageSource _clockIcon;
        string _unitsRemainingText;
        string _minutesRemainingText;
        string _maxUnitsText;
        string _minUnitsText;
        double _progressUnitsWidth;
        double _progressMinutesWidth;
        bool _showProgressBar;
        bool _isUsageButtonVisible;
        private DateTime _lastUpdatedDate;
        double _progressBarWidth;
        bool _isWarningVisible;
        string _warningTitle;
        string _warningContent;
        private Color _lightningColor;
        private Color _clockColor;
        /// <summary>
        /// Null when the primary property's plan record has no usable JSON; LoadData skips all
        /// dashboard work and CalculateProgressBar zeroes both bars in that case.
        /// </summary>
        MilaTro _currentPlan;
        MilaTro _lowerPlan;
        /// <summary>
        /// Location of the property whose plans were last loaded; LoadData compares it with the
        /// primary property's Location to decide whether to reload plans.
        /// </summary>
        string _currentProperty;
        /// <summary>
        /// Last dashboard record read by LoadData; null when the repository has none.
        /// CalculateProgressBar leaves the bar widths as they are while its Type is "message".
        /// </summary>
        MilaTroDashboard _dashboardData;
        MilaTroDashboardOnPeak _dashboardOnPeak;
        string _propertyNMI;
        private bool _isUsageDataAvailable = true;

        /// <summary>
        /// The page name goes to the base class, and plans load synchronously here, so MaxUnitsText
        /// and HasLowerPlan updates are already queued for the main thread before the first
        /// LoadData.
        /// </summary>
        public BralaVikDashboardPageModel() : base(NavPageNames.MilaTroDashboard)
        {
            Title = "MilaTro";

            LoadPlanData();
        }

        public double HourlyUnitsInterval
        {
            // Like the other setters here, this one returns early on an equal value, so
            // OnPropertyChanged fires only on a real change; doubles are compared with exact
            // equality.
            get => _hourlyUnitsInterval; set
            {
                if (_hourlyUnitsInterval == value) return;
                _hourlyUnitsInterval = value;
                OnPropertyChanged(nameof(HourlyUnitsInterval));
            }
        }
        
        public double MaximumHourUsage
        {
            get => _maximumHourUsage; set
            {
                if (_maximumHourUsage == value) return;
                _maximumHourUsage = value;
                OnPropertyChanged(nameof(MaximumHourUsage));
            }
        }
        
        public bool HasLowerPlan
        {
            get => _hasLowerPlan; set
            {
                if (_hasLowerPlan == value) return;
                _hasLowerPlan = value;
                OnPropertyChanged(nameof(HasLowerPlan));
            }
        }
        
        public string HourlyDate
        {
            get => _hourlyDate; set
            {
                // Strings are compared ordinally, so a change of case alone still counts as a
                // change and raises a notification.
                if (string.Equals(_hourlyDate, value, StringComparison.Ordinal)) return;
                _hourlyDate = value;
                OnPropertyChanged(nameof(HourlyDate));
            }
        }
        
        public bool AnimationEnabled
        {
            get => _animationEnabled; set
            {
                if (_animationEnabled == value) return;
                _animationEnabled = value;
                OnPropertyChanged(nameof(AnimationEnabled));
            }
        }
        
        public double Allowance
        {
            get => _allowance; set
            {
                if (_allowance == value) return;
                _allowance = value;
                OnPropertyChanged(nameof(Allowance));
            }
        }
        
        public double BelowAllowance
        {
            get => _belowAllowance; set
            {
                if (_belowAllowance == value) return;
                _belowAllowance = value;
                OnPropertyChanged(nameof(BelowAllowance));
            }
        }
        
        public ObservableCollection<PowerUsageChart> PeakHourlyExceed
        {
            get => _peakHourlyExceed; set
            {
                // ObservableCollection does not override Equals, so this is a reference
                // comparison: assigning a new instance with the same contents still raises a
                // notification and rebinds the chart.
                if (Equals(PeakHourlyExceed, value)) return;
                _peakHourlyExceed = value;
                OnPropertyChanged(nameof(PeakHourlyExceed));
            }
        }
        
        public ObservableCollection<PowerUsageChart> PeakHourlyBackground
        {
            get => _peakHourlyBackground; set
            {
                if (Equals(PeakHourlyBackground, value)) return;
                _peakHourlyBackground = value;
                OnPropertyChanged(nameof(PeakHourlyBackground));
            }
        }
        
        public ObservableCollection<PowerUsageChart> Hourly
        {
            get => _hourly; set
            {
                if (Equals(Hourly, value)) return;
                _hourly = value;
                OnPropertyChanged(nameof(Hourly));
            }
        }
        public string HourlyChartTitle
        {
            get => _hourlyChartTitle; set
            {
                if (string.Equals(_hourlyChartTitle, value, StringComparison.Ordinal)) return;
                _hourlyChartTitle = value;
                OnPropertyChanged(nameof(HourlyChartTitle));
            }
        }
        
        public bool IsPeakSeason
        {
            get => _isPeakSeason; set
            {
                if (_isPeakSeason == value) return;
                _isPeakSeason = value;
                OnPropertyChanged(nameof(IsPeakSeason));
            }
        }
        
        public string PlanTypeText
        {
            get => _planTypeText; set
            {
                if (string.Equals(_planTypeText, value, StringComparison.Ordinal)) return;
                _planTypeText = value;
                OnPropertyChanged(nameof(PlanTypeText));
            }
        }
        
        public Color PlanTypeColor
        {
            get => _planTypeColor; set
            {
                if (_planTypeColor == value) return;
                _planTypeColor = value;
                OnPropertyChanged(nameof(PlanTypeColor));
            }
        }
        
        public string TrafficStatusText
        {
            get => _trafficStatus; set
            {
                if (string.Equals(_trafficStatus, value, StringComparison.Ordinal)) return;
                _trafficStatus = value;
                OnPropertyChanged(nameof(TrafficStatusText));
            }
        }
        
        public Color TrafficStatusColor
        {
            get => _trafficStatusColor; set
            {
                if (_trafficStatusColor == value) return;
                _trafficStatusColor = value;
                OnPropertyChanged(nameof(TrafficStatusColor));
            }
        }
        
        public Color TimeBoxColor
        {
            get => _timeBoxColor; set
            {
                if (_timeBoxColor == value) return;
                _timeBoxColor = value;
                OnPropertyChanged(nameof(TimeBoxColor));
            }
        }
        
        public double LastPeakHourUnits
        {
            get => _lastPeakHourUnits; set
            {
                if (_lastPeakHourUnits == value) return;
                _lastPeakHourUnits = value;
                OnPropertyChanged(nameof(LastPeakHourUnits));
            }
        }
        
        public string HappyIndicatorFontIcon
        {
            get => _happyIndicatorFontIcon; set
            {
                if (string.Equals(_happyIndicatorFontIcon, value, StringComparison.Ordinal)) return;
                _happyIndicatorFontIcon = value;
                OnPropertyChanged(nameof(HappyIndicatorFontIcon));
            }
        }
        
        public string TrafficStatusDetailsText
        {
            get => _trafficStatusDetailsText; set
            {
                if (string.Equals(_trafficStatusDetailsText, value, StringComparison.Ordinal)) return;
                _trafficStatusDetailsText = value;
                OnPropertyChanged(nameof(TrafficStatusDetailsText));
            }
        }
        
        /// <summary>
        /// Private, yet it still raises a change notification; LoadData sets it from the dashboard
        /// record's LastUpdated.
        /// </summary>
        DateTime TrafficStatusLastUpdated
        {
            get => _trafficStatusLastUpdated; set
            {
                if (DateTime.Equals(_trafficStatusLastUpdated, value)) return;
                _trafficStatusLastUpdated = value;
                OnPropertyChanged(nameof(TrafficStatusLastUpdated));
            }
        }
        
        public string TrafficStatusDetailText
        {
            get => _trafficStatusDetailText; set
            {
                if (string.Equals(_trafficStatusDetailText, value, StringComparison.Ordinal)) return;
                _trafficStatusDetailText = value;
                OnPropertyChanged(nameof(TrafficStatusDetailText));
            }
        }

        double RemaingUnits
        {
            get => _remaingUnits; set
            {
                if (_remaingUnits == value) return;
                _remaingUnits = value;
                OnPropertyChanged(nameof(RemaingUnits));
            }
        }

        /// <summary>
        /// Holds the on-peak minutes after rounding to one decimal in LoadData, for example 12.44
        /// becomes 12.4.
        /// </summary>
        double RemaingMinutes
        {
            get => _remaingMinutes; set
            {
                if (_remaingMinutes == value) return;
                _remaingMinutes = value;
                OnPropertyChanged(nameof(RemaingMinutes));
            }
        }

        public ImageSource FlashIcon
        {
            get => _flashIcon;
            set
            {
                if (Equals(_flashIcon, value)) return;
                _flashIcon = value;
                OnPropertyChanged(nameof(FlashIcon));
            }
        }

        public ImageSource ClockIcon
        {
            get => _clockIcon;
            set
            {
                if (Equals(_clockIcon, value)) return;
                _clockIcon = value;
                OnPropertyChanged(nameof(ClockIcon));
            }
        }

        public string UnitsRemainingText
        {
            get => _unitsRemainingText;
            set
            {
                if (string.Equals(_unitsRemainingText, value, StringComparison.Ordinal)) return;
                _unitsRemainingText = value;
                OnPropertyChanged(nameof(UnitsRemainingText));
            }
        }

        public string MinutesRemainingText
        {
            get => _minutesRemainingText;
            set
            {
                if (string.Equals(_minutesRemainingText, value, StringComparison.Ordinal)) return;
                _minutesRemainingText = value;
                OnPropertyChanged(nameof(MinutesRemainingText));
            }
        }

        public string MaxUnitsText
        {
            get => _maxUnitsText;
            set
            {
                if (string.Equals(_maxUnitsText, value, StringComparison.Ordinal)) return;
                _maxUnitsText = value;
                OnPropertyChanged(nameof(MaxUnitsText));
            }
        }

        public string MinUnitsText
        {
            get => _minUnitsText;
            set
            {
                if (string.Equals(_minUnitsText, value, StringComparison.Ordinal)) return;
                _minUnitsText = value;
                OnPropertyChanged(nameof(MinUnitsText));
            }
        }

        public double ProgressUnitsWidth
        {
            get => _progressUnitsWidth;
            set
            {
                if (_progressUnitsWidth == value) return;
                _progressUnitsWidth = value;
                OnPropertyChanged(nameof(ProgressUnitsWidth));
            }
        }

        public double ProgressMinutesWidth
        {
            get => _progressMinutesWidth;
            set
            {
                if (_progressMinutesWidth == value) return;
                _progressMinutesWidth = value;
                OnPropertyChanged(nameof(ProgressMinutesWidth));
            }
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            // True only after on-peak handling and false after off-peak or peak-free handling; the
            // message branch leaves it unchanged.
            protected set
            {
                if (_showProgressBar == value) return;
                _showProgressBar = value;
                OnPropertyChanged(nameof(ShowProgressBar));
            }
        }

        public bool IsUsageButtonVisible
        {
            get => _isUsageButtonVisible;
            set
            {
                if (_isUsageButtonVisible == value) return;
                _isUsageButtonVisible = value;
                OnPropertyChanged(nameof(IsUsageButtonVisible));
            }
        }

        public DateTime LastUpdatedDate
        {
            get => _lastUpdatedDate;
            set
            {
                if (DateTime.Equals(_lastUpdatedDate, value)) return;
                _lastUpdatedDate = value;
                OnPropertyChanged(nameof(LastUpdatedDate));
            }
        }

        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set
            {
                if (_progressBarWidth == value) return;
                // Non-positive widths are ignored, so a zero width reported before layout does not
                // overwrite the last positive width. A positive change recalculates both bars at
                // once.
                if (value > 0)
                {
                    _progressBarWidth = value;

                    OnPropertyChanged(nameof(ProgressBarWidth));
                    CalculateProgressBar();
                }
            }
        }
        
        public bool IsWarningVisible
        {
            get => _isWarningVisible; set
            {
                if (_isWarningVisible == value) return;
                _isWarningVisible = value;
                OnPropertyChanged(nameof(IsWarningVisible));
            }
        }

        public string WarningTitle
        {
            get => _warningTitle; set
            {
                if (string.Equals(_warningTitle, value, StringComparison.Ordinal)) return;
                _warningTitle = value;
                OnPropertyChanged(nameof(WarningTitle));
            }
        }

        public string WarningContent
        {
            get => _warningContent;
            set
            {
                if (string.Equals(_warningContent, value, StringComparison.Ordinal)) return;
                _warningContent = value;
                OnPropertyChanged(nameof(WarningContent));
            }
        }

        public Color LightningColor
        {
            get => _lightningColor; set
            {
                if (_lightningColor == value) return;
                _lightningColor = value;
                OnPropertyChanged(nameof(LightningColor));
            }
        }

        public Color ClockColor
        {
            get => _clockColor; set
            {
                if (_clockColor == value) return;
                _clockColor = value;
                OnPropertyChanged(nameof(ClockColor));
            }
        }

        public string PropertyNMI
        {
            get => _propertyNMI;
            private set
            {
                if (string.Equals(_propertyNMI, value, StringComparison.Ordinal)) return;
                _propertyNMI = value;
                OnPropertyChanged(nameof(PropertyNMI));
            }
        }
        public bool IsUsageDataAvailable
        {
            get => _isUsageDataAvailable; set
            {
                if (_isUsageDataAvailable == value) return;
                _isUsageDataAvailable = value;
                OnPropertyChanged(nameof(IsUsageDataAvailable));
            }
        }
        
        /// <summary>
        /// Turns remaining units and minutes into filled widths of ProgressBarWidth. With no plan
        /// both bars are zero, and with a "message" record the widths are left untouched.
        /// </summary>
        private void CalculateProgressBar()
        {
            if (_currentPlan == null)
            {
                ProgressUnitsWidth = 0;
                ProgressMinutesWidth = 0;
            }
            else if (_dashboardData == null || _dashboardData.Type.ToLower() != "message")
            {
                // Fills in proportion to units used. For example, width 300, allowance 2 and 0.5
                // units left give 300 * 1.5 / 2 = 225; with 0 left the bar is full at 300.
                ProgressUnitsWidth = ProgressBarWidth * (_currentPlan.PeakAllowance - RemaingUnits) / _currentPlan.PeakAllowance;
                // Fills in proportion to the elapsed part of the hour. For example, width 300 with
                // 15 minutes left gives 300 * 45 / 60 = 225.
                ProgressMinutesWidth = ProgressBarWidth * (60 - RemaingMinutes) / 60;
            }
        }

        /// <summary>
        /// On-peak: the units left of this hour's allowance and the minutes left in the hour are
        /// shown as bars, green while the hour's usage is within the allowance and red once it is
        /// over.
        /// </summary>
        private void OnPeakHandling()
        {
            // LoadData sets this before calling here: it is the on-peak JSON's UnitsUsed, or 0
            // when that JSON is absent.
            var used = SessionInfo.CurrentPeakHourUsage;
            // Strictly greater, so usage exactly equal to the allowance still counts as on track.
            var exceeded = used > _currentPlan.PeakAllowance;
            // Clamped so that overuse shows zero units left and a full bar. For example, allowance
            // 2 and 2.6 used give max(-0.6, 0) = 0.
            RemaingUnits = Math.Max(_currentPlan.PeakAllowance - used, 0);
            TrafficStatusText = exceeded ? "Allowance exceeded this hour" : "On track this hour";
            // The "0.##" format shows at most two decimals, for example 1.456 is shown as 1.46.
            TrafficStatusDetailText = $"{used:0.##} of {_currentPlan.PeakAllowance} units used this hour";
            HappyIndicatorFontIcon = exceeded ? StyleSheetValues.FontIcons.SadFace : StyleSheetValues.FontIcons.HappyFace;
            UnitsRemainingText = $"{RemaingUnits:0.##} units left";
            MinutesRemainingText = $"{RemaingMinutes:0} minutes left";
            // The chained assignment gives the status and the lightning icon the same color.
            TrafficStatusColor = LightningColor = exceeded ? StyleSheetValues.FunctionColors.TrafficExceededColor : StyleSheetValues.FunctionColors.TrafficOnTrackColor;
            PlanTypeColor = TimeBoxColor = ClockColor = exceeded ? StyleSheetValues.FunctionColors.TrafficExceededDarkColor : StyleSheetValues.FunctionColors.TrafficOnTrackDarkColor;
            ShowProgressBar = true;
            // Needed because the ProgressBarWidth setter recalculates only when the width itself
            // changes, not when RemaingUnits or RemaingMinutes do.
            CalculateProgressBar();
        }

        /// <summary>
        /// Off-peak and peak-free hours have no allowance, so no bars are shown; the caller sets
        /// the status text.
        /// </summary>
        private void OffPeakAndPeakFreeHandling()
        {
            // The caller has already set TrafficStatusText; only the detail line is cleared,
            // because no allowance applies in these hours.
            TrafficStatusDetailText = string.Empty;
            HappyIndicatorFontIcon = StyleSheetValues.FontIcons.HappyFace;
            TrafficStatusColor = StyleSheetValues.FunctionColors.TrafficNoLimitColor;
            PlanTypeColor = StyleSheetValues.FunctionColors.TrafficNoLimitDarkColor;
            ShowProgressBar = false;
        }

        /// <summary>
        /// Runs on whatever thread calls it (the constructor, or the background task in LoadData).
        /// Bound properties are therefore updated through Device.InvokeOnMainThreadAsync without
        /// awaiting, so those updates can land after the method returns.
        /// </summary>
        private void LoadPlanData()
        {
            // Cleared first so that switching to a property without plan JSON does not keep the
            // previous property's plan.
            _currentPlan = null;
            var CurrentPlanData =
                DataRepositoryService.PlanRepository.GetByPlanCode(SessionInfo.PrimaryPropertyInfo.PlanCode);           
            
            // The text "null" in any case is treated the same as an absent value, because
            // deserializing it would give a null plan.
            if (!string.IsNullOrEmpty(CurrentPlanData?.MilaTroJson) && CurrentPlanData.MilaTroJson.ToLower()!="null") // it's possible milatro plan code passed us is null. so far we've seen it.
            {

                _currentPlan = JsonConvert.DeserializeObject<MilaTro>(CurrentPlanData.MilaTroJson);

                // Rounds before choosing the word: 1.4 rounds to 1 and gives "unit", and 1.6
                // rounds to 2 and gives "units", while the number shown stays unrounded, for
                // example "1.4 unit".
                var unitText = Math.Round(_currentPlan.PeakAllowance, 0) == 1 ? "unit" : "units";
                var maxUnitsText = $"{_currentPlan.PeakAllowance} {unitText}";
                Device.InvokeOnMainThreadAsync(() =>
                {
                    MaxUnitsText = maxUnitsText;
                    MinUnitsText = "0 units";
                });
            }

            // A lower plan is shown only when a record with plan JSON exists for LowerPlanCode.
            var lowerPlanData = DataRepositoryService.PlanRepository.GetByPlanCode(SessionInfo.PrimaryPropertyInfo.LowerPlanCode);
            // On this branch _lowerPlan is not reset and keeps any earlier value. Only
            // HasLowerPlan being false keeps LoadData from using it.
            if (string.IsNullOrEmpty(lowerPlanData?.MilaTroJson) || lowerPlanData.MilaTroJson.ToLower() == "null")
                Device.InvokeOnMainThreadAsync(() => { HasLowerPlan = false; });
            else
            {
                // The flag update is queued for the main thread, while _lowerPlan is assigned at
                // once on the current thread.
                Device.InvokeOnMainThreadAsync(() => { HasLowerPlan = true; });
                _lowerPlan = JsonConvert.DeserializeObject<MilaTro>(lowerPlanData.MilaTroJson);
            }
        }

        /// <summary>
        /// Reloads on any dashboard sync, but on a usage sync only when it is for the primary
        /// account; other senders are ignored.
        /// </summary>
        protected override void GotNewData(ServerDataSyncService sender, ServerMessageParameter messageParameter)
        {
            if (sender is MilaTroDashboardDataSyncService || (sender is UsageDataSyncService && messageParameter.AccountNumber == SessionInfo.PrimaryAccountNumber))
                LoadData();
        }

        /// <summary>
        /// All work runs on a thread-pool task, and UI-bound updates are marshalled to the main
        /// thread. Any exception is logged and swallowed, so a failed refresh leaves the previously
        /// shown values in place.
        /// </summary>
        public override async Task LoadData()
        {           
            await Task.Run(async () =>
            {
                try
                {
                    // The time is read from the sync schedule entry for the dashboard sync service
                    // and the current user's name.
                    var lastUpdated = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(
                        typeof(MilaTroDashboardDataSyncService).Name, SessionInfo.UserInfo.Name);  // need last updated for usage data , but dashboard is checked mostly when someone is in milatro page,! so we did it here.
                    await Device.InvokeOnMainThreadAsync(() => { LastUpdatedDate = lastUpdated; });

                    // Plans are reparsed only when the primary property's Location differs from
                    // the last one loaded; the new location is recorded afterwards.
                    if (_currentProperty != SessionInfo.PrimaryPropertyInfo.Location) 
                    {
                        LoadPlanData();
                        _currentProperty = SessionInfo.PrimaryPropertyInfo.Location;
                    }
                    // Without a current plan nothing below runs, so the charts, texts and flags
                    // keep whatever they last showed.
                    if (_currentPlan != null)
                        {
                            // Looked up by account number and consumer number, and may be null;
                            // the per-type handling below is skipped in that case.
                            _dashboardData = DataRepositoryService.MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryPropertyInfo.AccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                            await Device.InvokeOnMainThreadAsync(() =>
                            {
                                Allowance = _currentPlan?.PeakAllowance ?? 0;
                                if (HasLowerPlan)
                                    BelowAllowance = _lowerPlan?.PeakAllowance ?? 0;
                                double hourUnits, unitRate, totalUsageCost, totalUsageTax;

                                // Builds today's hourly series. Its out values give the hour's
                                // units and the unit rate used below; the cost and tax outputs are
                                // not read here.
                                Hourly = UsageChartData.GetUsage(DateTime.Today, SessionInfo.PrimaryPropertyInfo.ConsumerNumber,
                                    UsageChartData.ChartPeriod.Day, out hourUnits, out unitRate, out totalUsageCost,
                                    out totalUsageTax);

                                // Adds 10% headroom above the larger of the hour's usage and the
                                // allowance. For example, 3 units against an allowance of 2 gives
                                // 3.3.
                                MaximumHourUsage = Math.Max(hourUnits, _currentPlan?.PeakAllowance ?? 0) * 1.1;

                                // The same rounding rule as for the allowance applies: a rate of
                                // 1.3 gives "1 unit", and 2 gives "2 units".
                                string chartUnitText = Math.Round(unitRate, 0) == 1 ? "unit" : "units";
                                HourlyChartTitle = $"{unitRate:0} {chartUnitText}";

                                PeakHourlyExceed = UsageChartData.GetPeakHourlyExceed(_currentPlan?.PeakAllowance ?? 0);
                                // Depends on MaximumHourUsage, so it must run after the line that
                                // computes it.
                                PeakHourlyBackground = UsageChartData.GetMilaTroPeakHourlyBackground(MaximumHourUsage);
                                // These are reset on every refresh. IsPeakSeason becomes true
                                // again below only if the current month is listed.
                                IsPeakSeason = false;
                                IsUsageButtonVisible = false;
                                Title = "MilaTro";

                                // Warning mode is turned on again only by a message record with
                                // JSON, and IsWarningVisible mirrors it after the switch.
                                SessionInfo.IsInWarningMode = false;

                                if (_dashboardData != null)
                                {
                                    // Reset first, so a record without on-peak JSON reports zero
                                    // usage rather than the previous hour's usage.
                                    SessionInfo.CurrentPeakHourUsage = 0;
                                    if (!string.IsNullOrEmpty(_dashboardData.OnPeakJson) && _dashboardData.OnPeakJson.ToLower() != "null")
                                    {
                                        _dashboardOnPeak = JsonConvert.DeserializeObject<MilaTroDashboardOnPeak>(_dashboardData.OnPeakJson);
                                        // UnitsUsed and MinutesLeft are nullable, and a missing
                                        // value counts as 0.
                                        SessionInfo.CurrentPeakHourUsage = _dashboardOnPeak.UnitsUsed ?? 0;
                                        RemaingMinutes = Math.Round(_dashboardOnPeak.MinutesLeft ?? 0, 1);
                                    }
                                    IsUsageDataAvailable = _dashboardOnPeak?.UsageStatus != null;
                                    // Type is compared in lower case, so "OnPeak" and "onpeak"
                                    // match alike. Any other type matches no case and leaves the
                                    // status fields unchanged.
                                    switch (_dashboardData.Type.ToLower())
                                    {
                                        case "onpeak":
                                            OnPeakHandling();
                                            break;
                                        case "offpeak":
                                            TrafficStatusText = "No allowance monitoring during off-peak";
                                            OffPeakAndPeakFreeHandling();
                                            break;
                                        case "peakfree":
                                            TrafficStatusText = "No allowance monitoring during peak-free";
                                            OffPeakAndPeakFreeHandling();
                                            break;
                                        case "message":
                                            // The same "null" text guard as for the plan JSON
                                            // applies. Without message JSON, warning mode stays
                                            // off and the title stays "MilaTro".
                                            if (!string.IsNullOrEmpty(_dashboardData.MessageJson) && _dashboardData.MessageJson.ToLower() != "null")
                                            {
                                                // The message's Type replaces the page title, and
                                                // its Title and Details fill the warning panel.
                                                var message = JsonConvert.DeserializeObject<MilaTroDashboardMessage>(_dashboardData.MessageJson);
                                                Title = message.Type;
                                                SessionInfo.IsInWarningMode = true;
                                                WarningTitle = message.Title;
                                                WarningContent = message.Details;
                                            }

                                            break;
                                    }
                                    IsWarningVisible = SessionInfo.IsInWarningMode;
                                    // For example, an allowance of 2.5 rounds to 2 and gives
                                    // "Allowance: 2.5 units per hour".
                                    var unitText = Math.Round(_currentPlan.PeakAllowance, 0) == 1 ? "unit" : "units";
                                    PlanTypeText = $"Allowance: {_currentPlan.PeakAllowance} {unitText} per hour";
                                    TrafficStatusLastUpdated = _dashboardData.LastUpdated;
                                }

                                // Local month number, 1 to 12, compared with the property's list
                                // of peak-season months.
                                var dayMonth = DateTime.Now.Month;
                                int[] peakSeasonMonth = SessionInfo.PrimaryPropertyInfo.PeakSeasonMonth;

                                if (SessionInfo.PrimaryPropertyInfo != null)
                                    foreach (var monthNumber in peakSeasonMonth)
                                        if (monthNumber == dayMonth)
                                        {
                                            IsPeakSeason = true;
                                            break;
                                        }
                            });
                        }
                }
                catch (Exception e)
                {

                    // Only the message and the stack trace are logged, at Fatal level; the
                    // exception is not rethrown, so the caller's task completes normally.
                    Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                }
            });
        }
    }
}
