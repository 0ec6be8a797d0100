/*
 * Backs the projected-bill page by reading the current usage forecast from the local repository
 * and turning it into cycle dates, day counts and a formatted projected bill. It also manages one
 * SMS notification setting of type "BillPrediction": the user toggles it and types a threshold
 * amount, and those edits are checked against the stored setting. LoadData runs once from Init and
 * again whenever the usage forecast sync service reports new data. LoadNotificationSettings fills
 * the notification fields when the view appears and again after every save attempt. Leaving the
 * page with unsaved notification edits offers to save them first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BralaVik.PageModels
{
    public class ProjectedBillPageModel : BasePageModel
    {
        #region Fields & Properties

        /// <summary>
        /// The forecast starts out as available and the animation as on, until LoadData decides
        /// otherwise.
        /// </summary>
        private bool _isForecastAvaiable = true,
                      _isUsageToolTipVisible = false,
                       _hasAnimation = true;

        double _currentSpend;
        double _projectedBill;
        double _spendPerDay;


        string _currentSpendText = "waiting for data";
        string _projectedBillText = "waiting for data";
        string _cycleStartDateTime;
        string _cycleEndDateTime = String.Empty;

        int _daysRemaining;

        /// <summary>
        /// Until a forecast is loaded, the cycle end date is the page creation time; LoadData uses
        /// the same fallback when no forecast is found.
        /// </summary>
        DateTime? _cycleEndDate = DateTime.Now;

        DateTime _lastUpdatedDate;

        #region InTheApp 


        /// <summary>
        /// LoadData replaces this list with ConfigInfo.MessageList, and both info-tap handlers look
        /// up their help text in it by message name.
        /// </summary>
        List<HelpMessage> _tooltips = new List<HelpMessage>();
        DateTime? _cycleStartDate = DateTime.Now;

        private int _daysInPeriod;
        private int _daysIntoPeriod;

        /// <summary>
        /// Used only as the out target of double.TryParse inside CustomerThresholdBillValue.
        /// </summary>
        double _tempNotificationTrigger;

        bool _modelHasPrediction = true;
        bool _isNotificationToggleEnabled = true;
        bool _notificationSwitchEnabled;

        /// <summary>
        /// Holds the threshold exactly as typed; it is parsed again on every read of
        /// CustomerThresholdBillValue.
        /// </summary>
        string _notificationTriggerText;

        /// <summary>
        /// The setting as stored locally. CanSave compares the on-screen state against it, so it
        /// must only change after a successful server save or a reload.
        /// </summary>
        NotificationSetting LoadedNotificationSetting = new NotificationSetting();

        #endregion

        #endregion

        public ProjectedBillPageModel() : base(NavPageNames.ProjectedBill)
        {
            Title = "Projected bill";

            // The commands are created in the constructor so that bindings find them before the
            // view appears.
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            NotificationToggleCommand = new Command(async () =>
            {
                await NotificationToggle();
            });

            CurrentSpendInfoTapped = new Command(() =>
            {
                CurrentSpendInfo();
            });

            NotifyInfoTapped = new Command(() =>
            {
                NotifyInfo();
            });

            // SaveNotificationSetting does nothing unless CanSave is true, so this command has no
            // effect when there are no pending changes.
            SetNotificationCommand = new Command(async () =>
            {
                await SaveNotificationSetting();
            });
        }

        /// <summary>
        /// Reads the bill-prediction setting for the current property's consumer number and falls
        /// back to an inactive default with an empty value when none is stored. ActiveNotification
        /// is assigned before the text. If the assigned text differs from the current text and is
        /// not empty, the text setter turns ActiveNotification back on.
        /// </summary>
        private void LoadNotificationSettings()
        {
            LoadedNotificationSetting = DataRepositoryService.NotificationRepository.GetSetting(SessionInfo.PrimaryPropertyInfo.ConsumerNumber, "BillPrediction");

            if (LoadedNotificationSetting == null)
            {
                LoadedNotificationSetting = new NotificationSetting()
                {
                    Active = false,
                    Value = string.Empty,
                    ConsumerNumber = SessionInfo.PrimaryPropertyInfo.ConsumerNumber,
                    TypeId = "BillPrediction",


                };
            }

            ActiveNotification = LoadedNotificationSetting.Active;
            // A stored value of "0" is shown as an empty box. This matches saves, which store
            // CustomerThresholdBillValue.ToString(), and that gives "0" for empty or unparseable
            // text.
            NotificationTriggerText = LoadedNotificationSetting.Value == "0" ? null : LoadedNotificationSetting.Value;

        }

        /// <summary>
        /// The toggle is disabled while this runs, so it cannot be re-entered. Turning the switch
        /// on only flips ActiveNotification; the amount still has to be entered and saved. Turning
        /// it off clears the text, which gives a threshold of 0. CanSave is then true only if the
        /// stored setting was active, and in that case the inactive state is saved straight away.
        /// </summary>
        private async Task NotificationToggle()
        {
            IsNotificationToggleEnabled = false;

            if (!ActiveNotification)
            {
                NotificationTriggerText = string.Empty;
                await this.SaveNotificationSetting();
            }

            IsNotificationToggleEnabled = true;
        }

        #region New Data Arrived

        /// <summary>
        /// Only forecast sync results trigger a reload. The work is sent to the main thread because
        /// LoadData sets bound properties.
        /// </summary>
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is UsageForecastDataSyncService)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadData();
                });
            }
        }
        #endregion

        #region Properties

        public bool IsForecastAvaiable
        {
            get => _isForecastAvaiable;
            set
            {
                if (_isForecastAvaiable == value)
                    return;
                _isForecastAvaiable = value;

                OnPropertyChanged(nameof(IsForecastAvaiable));
            }
        }

        public bool IsUsageToolTipVisible
        {
            get => _isUsageToolTipVisible;
            set
            {
                if (_isUsageToolTipVisible == value)
                    return;
                _isUsageToolTipVisible = value;

                OnPropertyChanged(nameof(IsUsageToolTipVisible));
            }
        }


        public DateTime LastUpdatedDate
        {
            get => _lastUpdatedDate;
            set
            {
                if ((_lastUpdatedDate).Equals(value))
                    return;
                _lastUpdatedDate = value;
                OnPropertyChanged(nameof(LastUpdatedDate));
            }
        }
        public bool HasAnimation
        {
            get => _hasAnimation;
            set
            {
                if (_hasAnimation == value)
                    return;
                _hasAnimation = value;

                OnPropertyChanged(nameof(HasAnimation));

            }

        }

        public double CurrentSpend
        {
            get => _currentSpend;
            set
            {
                if (_currentSpend == value)
                    return;
                _currentSpend = value;

                OnPropertyChanged(nameof(CurrentSpend));

            }
        }

        public string CurrentSpendText
        {
            get => _currentSpendText;
            set
            {
                if (String.Equals(_currentSpendText, value, StringComparison.Ordinal))
                    return;
                _currentSpendText = value;
                OnPropertyChanged(nameof(CurrentSpendText));
            }
        }

        /// <summary>
        /// ShowErrorMessage depends on ProjectedBill, so it is raised here as well.
        /// </summary>
        public double ProjectedBill
        {
            get => _projectedBill;
            set
            {
                if (_projectedBill == value)
                    return;
                _projectedBill = value;

                OnPropertyChanged(nameof(ShowErrorMessage));
                OnPropertyChanged(nameof(ProjectedBill));
            }
        }

        public string ProjectedBillText
        {
            get => _projectedBillText;
            set
            {
                if (String.Equals(_projectedBillText, value, StringComparison.Ordinal))
                    return;
                _projectedBillText = value;
                OnPropertyChanged(nameof(ProjectedBillText));
            }
        }

        public double SpendPerDay
        {
            get => _spendPerDay;
            set
            {
                if (_spendPerDay == value)
                    return;
                _spendPerDay = value;

                OnPropertyChanged(nameof(SpendPerDay));
            }
        }

        public DateTime? CycleStartDate
        {
            get => _cycleStartDate;
            set
            {
                // Nullable Equals treats two nulls as equal and null against a value as unequal,
                // so the setter handles null safely.
                if (CycleStartDate.Equals(value))
                    return;
                _cycleStartDate = value;

                OnPropertyChanged(nameof(CycleStartDate));
            }
        }

        public DateTime? CycleEndDate
        {
            get => _cycleEndDate;
            set
            {
                if (CycleEndDate.Equals(value))
                    return;
                _cycleEndDate = value;

                OnPropertyChanged(nameof(CycleEndDate));
            }
        }

        public string CycleStartDateTime
        {
            get => _cycleStartDateTime;
            set
            {
                if (String.Equals(_cycleStartDateTime, value, StringComparison.Ordinal))
                    return;
                _cycleStartDateTime = value;
                OnPropertyChanged(nameof(CycleStartDateTime));
            }
        }

        public string CycleEndDateTime
        {
            get => _cycleEndDateTime;
            set
            {
                if (String.Equals(_cycleEndDateTime, value, StringComparison.Ordinal))
                    return;
                _cycleEndDateTime = value;
                OnPropertyChanged(nameof(CycleEndDateTime));
            }
        }

        /// <summary>
        /// Uses the singular form only for exactly 1, so 0 gives "0 days to go". The DaysRemaining
        /// setter raises the change for this text.
        /// </summary>
        public string DaysRemainingText => DaysRemaining == 1 ? $"{DaysRemaining} day to go" : $"{DaysRemaining} days to go";

        public int DaysInPeriod
        {
            get => _daysInPeriod;
            set
            {
                if (_daysInPeriod == value)
                    return;
                _daysInPeriod = value;
                OnPropertyChanged(nameof(DaysInPeriod));
            }
        }

        public int DaysIntoPeriod
        {
            get => _daysIntoPeriod;
            set
            {
                if (_daysIntoPeriod == value)
                    return;
                _daysIntoPeriod = value;
                OnPropertyChanged(nameof(DaysIntoPeriod));
            }
        }

        public int DaysRemaining
        {
            get => _daysRemaining;
            set
            {
                if (_daysRemaining == value)
                    return;
                _daysRemaining = value;
                OnPropertyChanged(nameof(DaysRemainingText));
                OnPropertyChanged(nameof(DaysRemaining));
            }
        }

        public bool HasPrediction
        {
            get => _modelHasPrediction;
            set
            {
                if (_modelHasPrediction == value)
                    return;
                _modelHasPrediction = value;

                OnPropertyChanged(nameof(HasPrediction));
            }
        }

        /// <summary>
        /// Returns true in two cases. The first is turning the notification off: the switch is off,
        /// the stored setting is active, and the threshold is below the minimum (empty text counts
        /// as 0). The second is a valid threshold whose string form differs from the stored value,
        /// but only while the switch is on. Example: stored "75" and typed "80" gives true with the
        /// switch on and false with it off. Typed "75.0" parses to 75, which formats as "75", so it
        /// gives false.
        /// </summary>
        public bool CanSave
        {
            get
            {
                if ((CustomerThresholdBillValue < MinimumNotificationAmount) && (LoadedNotificationSetting.Active != ActiveNotification) && !ActiveNotification)
                {
                    return true;
                }

                if (IsAmountValid && LoadedNotificationSetting.Value != CustomerThresholdBillValue.ToString())
                    return ActiveNotification;

                return false;
            }
        }

        /// <summary>
        /// Empty or unparseable text counts as 0 and is therefore invalid.
        /// </summary>
        public bool IsAmountValid => CustomerThresholdBillValue >= MinimumNotificationAmount;

        /// <summary>
        /// The threshold is truncated and the projection is rounded to even. Example: a threshold
        /// of 120.9 becomes 120 and a projection of 120.6 becomes 121, so this is true. A
        /// projection of 120.5 rounds to 120, so this is false.
        /// </summary>
        public bool ShowErrorMessage => (int)CustomerThresholdBillValue < Math.Round(ProjectedBill, 0) && IsAmountValid;

        public bool ShowMinAmountMessage => !IsAmountValid;

        public bool IsResidential => SessionInfo.PrimaryPropertyInfo.PropertyType == "R";

        public string CurrentPhoneNumber => SessionInfo.UserInfo.MobilePhone;

        public string NotificationPhoneNumberText => !string.IsNullOrWhiteSpace(SessionInfo.UserInfo.MobilePhone) ? $"SMS sent to {CurrentPhoneNumber}" : "No mobile phone number registered";

        /// <summary>
        /// Has no change event of its own; NotificationTriggerText raises it whenever the text
        /// changes.
        /// </summary>
        public double CustomerThresholdBillValue
        {
            get
            {
                return double.TryParse(NotificationTriggerText, out _tempNotificationTrigger) ? _tempNotificationTrigger : 0;
            }
        }

        /// <summary>
        /// CanSave depends on the switch, so it is raised along with the switch itself.
        /// </summary>
        public bool ActiveNotification
        {
            get => _notificationSwitchEnabled;
            set
            {
                if (_notificationSwitchEnabled == value)
                    return;
                _notificationSwitchEnabled = value;

                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(ActiveNotification));
            }
        }

        /// <summary>
        /// Raises every property derived from the threshold. Typing any non-empty text switches
        /// notifications on, but clearing the text does not switch them off.
        /// </summary>
        public string NotificationTriggerText
        {
            get => _notificationTriggerText;
            set
            {
                if (String.Equals(_notificationTriggerText, value, StringComparison.Ordinal))
                    return;
                _notificationTriggerText = value;

                OnPropertyChanged(nameof(CustomerThresholdBillValue));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(IsAmountValid));
                OnPropertyChanged(nameof(ShowErrorMessage));
                OnPropertyChanged(nameof(ShowMinAmountMessage));
                OnPropertyChanged(nameof(NotificationTriggerText));

                if (_notificationTriggerText != null && _notificationTriggerText.Length > 0 )
                {
                    ActiveNotification = true;
                }
            }
        }

        public int MinimumNotificationAmount => 50;

        public bool IsNotificationToggleEnabled
        {
            get => _isNotificationToggleEnabled;
            set
            {
                if (_isNotificationToggleEnabled == value)
                    return;
                _isNotificationToggleEnabled = value;
                OnPropertyChanged(nameof(IsNotificationToggleEnabled));
            }
        }


        #endregion

        #region Commands

        ICommand _currentSpendInfoTapped;
        public ICommand CurrentSpendInfoTapped
        {
            get => _currentSpendInfoTapped;
            set
            {
                if (Equals(_currentSpendInfoTapped, value))
                    return;
                _currentSpendInfoTapped = value;
                OnPropertyChanged(nameof(CurrentSpendInfoTapped));
            }
        }

        ICommand _notifyInfoTapped;
        public ICommand NotifyInfoTapped
        {
            get => _notifyInfoTapped;
            set
            {
                if (Equals(_notifyInfoTapped, value))
                    return;
                _notifyInfoTapped = value;
                OnPropertyChanged(nameof(NotifyInfoTapped));
            }
        }

        ICommand _notificationToggleCommand;
        public ICommand NotificationToggleCommand
        {
            get => _notificationToggleCommand;
            set
            {
                if (Equals(_notificationToggleCommand, value))
                    return;
                _notificationToggleCommand = value;
                OnPropertyChanged(nameof(NotificationToggleCommand));
            }
        }

        ICommand _usageCommand;
        public ICommand UsageCommand
        {
            get => _usageCommand;
            set
            {
                if (Equals(_usageCommand, value))
                    return;
                _usageCommand = value;
                OnPropertyChanged(nameof(UsageCommand));
            }
        }

        ICommand _setNotificationCommand;
        public ICommand SetNotificationCommand
        {
            get => _setNotificationCommand;
            set
            {
                if (Equals(_setNotificationCommand, value))
                    return;
                _setNotificationCommand = value;
                OnPropertyChanged(nameof(SetNotificationCommand));
            }
        }

        #endregion

        #region Methods

        public override async void ViewIsAppearing(object sender, EventArgs e)
        {
            LoadNotificationSettings();


            if (!SessionInfo.PrimaryPropertyInfo.IsActive)
            {
                await PopUpService.Alert("Your account is no longer active at this address.\n\nPlease view your account list in the main menu and select another address", "Ok");

            }
            else
            {
                base.ViewIsAppearing(sender, e);
            }
        }
        /// <summary>
        /// The base handler runs first. If there are unsaved notification edits, the user can save
        /// them here; choosing Discard leaves the stored setting unchanged, and the next appearance
        /// reloads it.
        /// </summary>
        public override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            if (CanSave)
            {
                if (await PopUpService.Choice("You forgot to save your last action.\n\nWhat would you like to do?", "Save", "Discard"))
                {
                    await SaveNotificationSetting();
                }
            }
        }


        /// <summary>
        /// The base Init runs before LoadData.
        /// </summary>
        public override async void Init(object parameter)
        {
            base.Init(parameter);

            await LoadData();
        }

        /// <summary>
        /// The tooltip list and forecast are read on a background task, and all bound properties
        /// are set after the await. A forecast is looked up only when there is a primary account
        /// and the property has no final date; the first one matching the property's consumer
        /// number is used.
        /// </summary>
        public override async Task LoadData()
        {
            UsageForecast forecast = null;

            await Task.Run(() =>
            {
                _tooltips = ConfigInfo.MessageList;

                if (SessionInfo.PrimaryAccount == null)
                {
                    return;
                }

                if (SessionInfo.PrimaryPropertyInfo.FinalDate == null)
                {
                    var forecasts = DataRepositoryService.UsageForecastSummaryRepository.GetList(
                    SessionInfo.PrimaryAccountNumber).ToList();
                    forecast = forecasts?.FirstOrDefault(f => f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                }

                return;
            });

            // The last sync time is keyed by the forecast sync service name, the user name and the
            // account number.
            LastUpdatedDate =
                DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(
                    nameof(UsageForecastDataSyncService), SessionInfo.UserInfo.Name, SessionInfo.PrimaryAccountNumber);

            CycleStartDate = forecast?.CycleStartDate ?? DateTime.Now;
            CycleEndDate = forecast?.CycleEndDate ?? DateTime.Now;


            if (forecast != null)
            {
                IsForecastAvaiable = true;

                CycleStartDateTime = forecast.CycleStartDate.ToShortString("No date available");
                CycleEndDateTime = forecast.CycleEndDate.ToShortString("No date available");

                // TimeSpan.Days counts whole days only, so a cycle end 30 days and 6 hours after
                // its start gives 30.
                DaysInPeriod = (CycleEndDate - CycleStartDate)?.Days ?? 0;


                // CycleEndDate keeps its time of day while DateTime.Today is midnight. An end 10
                // days and 6 hours from today gives 10. Once the cycle has ended the result is
                // negative and is clamped to 0.
                DaysRemaining = (CycleEndDate - DateTime.Today)?.Days ?? 0;
                if (DaysRemaining < 0)
                    DaysRemaining = 0;

                // Example: 30 days in the period with 10 remaining gives 20 days into the period.
                DaysIntoPeriod = DaysInPeriod - DaysRemaining;

                // A forecast with no positive end-of-cycle estimate is treated the same as having
                // no forecast at all.
                if (forecast.CycleEndSpendEstimate > 0)
                {
                    CurrentSpend = forecast.CurrentSpend;

                    SpendPerDay = forecast.SpendPerDay;
                    ProjectedBill = forecast.CycleEndSpendEstimate;

                    // The prediction stays visible until the cycle end falls more than two days
                    // before today's midnight.
                    if (CycleEndDate > DateTime.Today.AddDays(-2))
                    {
                        HasPrediction = true;
                        // Amounts above 1 are shown in whole dollars, so 123.6 becomes "$124";
                        // smaller amounts show as empty text.
                        if (ProjectedBill > 1)
                        {
                            ProjectedBillText = $"${ProjectedBill:0}";
                        }
                        else
                        {
                            ProjectedBillText = String.Empty;
                        }
                    }
                    else
                    {
                        HasPrediction = false;
                    }
                }
                else
                {
                    HasPrediction = false;
                    IsForecastAvaiable = false;
                }
            }
            else
            {
                // The flag is set while HasPrediction and IsForecastAvaiable change. Any nested
                // call that reaches this branch during those change notifications skips it.
                if (!_isInNoDataState)
                {
                    _isInNoDataState = true;
                    HasPrediction = false;
                    IsForecastAvaiable = false;
                    _isInNoDataState = false;
                }
            }


        }

        bool _isInNoDataState;


        /// <summary>
        /// Shows the help text named "EstimatedProjectBillTooltip", or a fallback when it is
        /// missing or empty. The alert is not awaited.
        /// </summary>
        private void CurrentSpendInfo()
        {

            var tooltipText = _tooltips.FirstOrDefault(mess => mess.Name.Equals("EstimatedProjectBillTooltip"))?.Content;

            if (string.IsNullOrEmpty(tooltipText))
            {
                tooltipText = "No help available";
            }

            PopUpService.Alert(tooltipText, "Ok");
        }

        /// <summary>
        /// Shows the help text named "NotifyProjectBillTooltip", with the same fallback as
        /// CurrentSpendInfo.
        /// </summary>
        private void NotifyInfo()
        {

            var tooltipText = _tooltips.FirstOrDefault(mess => mess.Name.Equals("NotifyProjectBillTooltip"))?.Content;

            if (string.IsNullOrEmpty(tooltipText))
            {
                tooltipText = "No help available";
            }

            PopUpService.Alert(tooltipText, "Ok");
        }


        /// <summary>
        /// Runs only when CanSave is true. A threshold at or below the rounded projection triggers
        /// a warning, but the save still goes ahead. Exceptions are logged, and the finally block
        /// always reloads the stored setting and clears IsBusy, so edits that failed to save revert
        /// on screen.
        /// </summary>
        private async Task SaveNotificationSetting()
        {
            try
            {
                if (CanSave)
                {
                    IsBusy = true;
                    if (((int)CustomerThresholdBillValue < Math.Round(ProjectedBill, 0)) && ActiveNotification)
                    {
                        await PopUpService.Alert("The amount entered is less than your projected bill, so you won't receive an SMS for this billing period", "Ok");

                    }

                    // Example: a threshold of 100 and a projection of 99.6 rounds to 100, so this
                    // equality warning is shown instead of the lower-than warning.
                    if (((int)CustomerThresholdBillValue == Math.Round(ProjectedBill, 0)) && ActiveNotification)
                    {
                        await PopUpService.Alert("The amount entered is equal to your projected bill, so you won't receive an SMS for this billing period", "Ok");

                    }

                    // Without internet access nothing is sent. The later reload then restores the
                    // stored values.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        PopUpService.Alert("You need an internet connection, in order for this feature to work", "Ok");

                    }
                    else
                    {

                        // The account number comes from the session, while the consumer number and
                        // type come from the loaded setting. This keeps the server record keyed
                        // the same way as the local one.
                        var updatedNotificationSetting = new NotificationSetting
                        {
                            Active = ActiveNotification,
                            AccountNumber = SessionInfo.PrimaryAccountNumber,
                            ConsumerNumber = LoadedNotificationSetting.ConsumerNumber,
                            TypeId = LoadedNotificationSetting.TypeId,
                            Value = CustomerThresholdBillValue.ToString()
                        };

                        if (await NotificationService.GetInstance().SetNotificationSettingsAsync(updatedNotificationSetting))
                        {
                            // The local copy is updated only after the server accepts the change.
                            // This makes CanSave false again.
                            LoadedNotificationSetting.Active = ActiveNotification;
                            LoadedNotificationSetting.Value = CustomerThresholdBillValue.ToString();
                            DataRepositoryService.NotificationRepository.SaveSettings(LoadedNotificationSetting);


                            if (ActiveNotification)
                            {
                                await PopUpService.Alert($"Thank you. We'll send you an SMS when your projected bill reaches that amount", "Ok");
                            }
                            else
                            {
                                await PopUpService.Alert("Your notifications are turned off", "Ok");
                            }
                        }
                        else
                        {

                            await PopUpService.Alert("Your notification details could not be saved.\n\nPlease try again later", "Ok");
                        }
                    }

                    // Raised explicitly because the fields CanSave depends on changed without
                    // going through the ActiveNotification or NotificationTriggerText setters.
                    OnPropertyChanged(new PropertyChangedEventArgs("CanSave"));
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
            }
            finally
            {
                // Rebuilds the switch and text from the repository, whether the save succeeded,
                // failed or threw.
                LoadNotificationSettings();
                IsBusy = false;

            }
        }
        #endregion

    }
}
