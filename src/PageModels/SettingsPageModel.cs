/*
 * View model for the settings page. The constructor reads the device id and app version from an
 * IAppInfo implementation obtained through DependencyService, then creates the page's commands.
 * LoadData reads notification settings from the repository, seeding defaults when too few exist,
 * and keeps two collections over the same objects: NotificationSettingsTotal holds every setting
 * and NotificationSettings holds the subset shown. Because both collections share instances, a
 * change to Active on a shown item is also in the full list that PersistNotificationSettings
 * writes back. LoadData must run before PersistNotificationSettings, otherwise nothing is saved.
 */
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class SettingsPageModel : BasePageModel
    {
        private string _deviceId;
        private string _packageVersion;
        private ObservableRangeCollection<NotificationSetting> _notificationSettings;
        /// <summary>
        /// Holds every loaded setting, including those hidden from the page, so that saving writes
        /// hidden entries back unchanged.
        /// </summary>
        private List<NotificationSetting> _notificationSettingsTotal;
        private ICommand _styleSheetCommand;
        private ICommand _fAQsCommand;
        private ICommand _sendNotificationCommand;
        private ICommand _privacyPolicyCommand;
        private ICommand _resetAppCommand;

        /// <summary>
        /// Fixed at true; nothing in this class changes it.
        /// </summary>
        public bool IsProduction => true;

        public string VersionDisplayText => $"Version";

        public string DeviceId
        {
            get => _deviceId;
            set
            {
                // Ordinal comparison, so a value that differs only in case still counts as a
                // change and raises PropertyChanged.
                if (string.Equals(_deviceId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deviceId = value;
                OnPropertyChanged();
            }
        }

        public string PackageVersion
        {
            get => _packageVersion;
            set
            {
                if (string.Equals(_packageVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _packageVersion = value;
                OnPropertyChanged();
            }
        }

        public ObservableRangeCollection<NotificationSetting> NotificationSettings
        {
            get => _notificationSettings;
            set
            {
                // Uses object.Equals, so assigning the same instance again raises no notification;
                // a new instance from LoadData always does.
                if (Equals(NotificationSettings, value))
                {
                    return;
                }
                _notificationSettings = value;
                OnPropertyChanged();
            }
        }

        public List<NotificationSetting> NotificationSettingsTotal
        {
            get => _notificationSettingsTotal;
            set
            {
                if (Equals(NotificationSettingsTotal, value))
                {
                    return;
                }
                _notificationSettingsTotal = value;
                OnPropertyChanged();
            }
        }

        public ICommand StyleSheetCommand
        {
            get => _styleSheetCommand;
            // Protected setter: outside InitializeCommands, only this class or a subclass can
            // replace the command.
            protected set
            {
                if (Equals(_styleSheetCommand, value))
                {
                    return;
                }
                _styleSheetCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand FAQsCommand
        {
            get => _fAQsCommand;
            protected set
            {
                if (Equals(_fAQsCommand, value))
                {
                    return;
                }
                _fAQsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SendNotificationCommand
        {
            get => _sendNotificationCommand;
            protected set
            {
                if (Equals(_sendNotificationCommand, value))
                {
                    return;
                }
                _sendNotificationCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PrivacyPolicyCommand
        {
            get => _privacyPolicyCommand;
            protected set
            {
                if (Equals(_privacyPolicyCommand, value))
                {
                    return;
                }
                _privacyPolicyCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetAppCommand
        {
            get => _resetAppCommand;
            protected set
            {
                if (Equals(_resetAppCommand, value))
                {
                    return;
                }
                _resetAppCommand = value;
                OnPropertyChanged();
            }
        }

        private readonly IAppInfo _appInfo;

        //SettingsPage model constructor
        public SettingsPageModel() : base(NavPageNames.Settings)
        {
            Title = "Settings";

            // DependencyService.Get returns null when no implementation is registered for the
            // platform, and the next two lines would then throw.
            _appInfo = DependencyService.Get<IAppInfo>();

            DeviceId = _appInfo.DeviceId;
            PackageVersion = _appInfo.AppVersionName;

            // Commands are created in the constructor so they already exist when the page binds to
            // them.
            InitializeCommands();
        }

        //Method to load data needed in the Settings Page
        public override async Task LoadData()
        {
            // When logged out or without a primary property, both collections keep their earlier
            // values, which are null on a first load.
            if (!SessionInfo.UserInfo.IsLoggedOut && SessionInfo.PrimaryPropertyInfo != null)
            {
                var dataSetQueryResult = DataRepositoryService.NotificationRepository.GetSettingsList().ToList();
                // Fresh collections on each load replace earlier results, so repeated loads do not
                // duplicate entries.
                NotificationSettingsTotal = new List<NotificationSetting>();
                NotificationSettings = new ObservableRangeCollection<NotificationSetting>();

                // Fewer than two stored rows counts as missing. For example, one stored row gives
                // Count 1 < 2, so defaults are written and the list is read again.
                if (dataSetQueryResult == null || dataSetQueryResult.Count < 2)
                {
                    GenerateDefaultSettings();

                    dataSetQueryResult = DataRepositoryService.NotificationRepository.GetSettingsList().ToList();

                }

                NotificationSetting settingModel;

                // Copies each stored record into the page's model type, which is what the page
                // binds to.
                foreach (var setting in dataSetQueryResult)
                {
                    settingModel = new NotificationSetting
                    {
                        Active = setting.Active,
                        DisplayName = setting.DisplayName,
                        Details = setting.Details,
                        ConsumerNumber = setting.ConsumerNumber,
                        TypeId = setting.TypeId
                    };

                    NotificationSettingsTotal.Add(settingModel);
                }

                // Filters for display only. With ContractType "Prepaid" and the three default
                // rows, Billing and Payments are skipped and only Outages is shown. BillPrediction
                // is skipped for every contract type.
                foreach (var notificationSetting in NotificationSettingsTotal)
                {
                    if (notificationSetting.TypeId == "Billing" && SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
                    {
                        continue;
                    }

                    if (notificationSetting.TypeId == "Payments" && SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
                    {
                        continue;
                    }

                    if (notificationSetting.TypeId == "BillPrediction")
                    {
                        continue;
                    }

                    NotificationSettings.Add(notificationSetting);
                }
            }
        }

        //Save the user-specified toggle options
        public void PersistNotificationSettings()
        {
            // Null until LoadData has passed its login and property check; in that case nothing is
            // saved.
            if (NotificationSettingsTotal != null)
            {
                // Maps every entry of the full list back to the data model, including entries the
                // page does not show.
                var notificationSettings = new List<Data.Models.NotificationSetting>();
                foreach (var notificationSetting in NotificationSettingsTotal)
                {
                    notificationSettings.Add(new Data.Models.NotificationSetting
                    {
                        DisplayName = notificationSetting.DisplayName,
                        Details = notificationSetting.Details,
                        Active = notificationSetting.Active,
                        TypeId = notificationSetting.TypeId,
                        ConsumerNumber = notificationSetting.ConsumerNumber
                    });
                }
                DataRepositoryService.NotificationRepository.SaveSettingsList(notificationSettings);
            }
        }

        //Create the default settings
        private void GenerateDefaultSettings()
        {
            // Three defaults, all inactive. None has TypeId BillPrediction, so every default can
            // be shown unless the contract is prepaid.
            var defaultSettings = new List<Data.Models.NotificationSetting>
            {
                new Data.Models.NotificationSetting{ TypeId = "Outages", DisplayName = "Outages", Details = "Get updates on new and existing Outages", ConsumerNumber = "12345", Active = false},
                new Data.Models.NotificationSetting{ TypeId = "Billing", DisplayName = "Billing", Details = "Get notified when a new bill is arriving", ConsumerNumber = "123457", Active = false},
                new Data.Models.NotificationSetting{ TypeId = "Payments", DisplayName = "Payments", Details = "Get reminders on when your bill or payment plan is due", ConsumerNumber = "12348", Active = false},

            };

            DataRepositoryService.NotificationRepository.SaveSettingsList(defaultSettings);
        }

        //Method to reset the app
        private async Task ResetApp()
        {
            // Continues only when the user picks Ok; Cancel leaves the app unchanged.
            if (await PopUpService.Choice("Are you sure you want to reset the app and unregister your details?", "Ok", "Cancel"))
            {
                // The logout action is tracked before the busy state is set and before any reset
                // step runs.
                DALTAVOTracker.Action(ActionNames.Logout, new Dictionary<string, string>());

                IsBusy = true;
                BusyMessage = "Unregistering";
                // If any step throws, it is logged, the remaining steps are skipped and IsBusy is cleared.
                try
                {
                    // The steps run in a fixed order: log out, go to Home, pause 500 ms, rebuild
                    // tables, restart sync.
                    await DataSyncService.GetInstance().Logout(true);
                    await NavigationService.GoToAsync(NavPageNames.Home);
                    await Task.Delay(500);
                    // The sync manager is initialised only after the tables are rebuilt, so it
                    // starts against the new tables.
                    await DataRepositoryService.BuildNewTables();
                    await DataSyncServiceManager.GetInstance().Init();
                }
                catch (Exception ex)
                {
                    // Only the message and stack trace are logged; the user gets no error prompt.
                    Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                }
                finally
                {
                    // BusyMessage is left as "Unregistering"; only IsBusy is cleared.
                    IsBusy = false;
                }
            }
        }

        //Method to generate and initialize commands used on the Settings Page
        protected void InitializeCommands()
        {
            StyleSheetCommand = new Command(async () => { await NavigationService.PushAsync<StyleSheetPage>(); });
            // The FAQs and privacy policy commands open the same page type and differ only in the
            // string passed to it.
            FAQsCommand = new Command(async () => { await NavigationService.PushAsync<InternalWebsitePage>("FAQs"); });
            PrivacyPolicyCommand = new Command(async () => { await NavigationService.PushAsync<InternalWebsitePage>("PrivacyPolicy"); });
            // Goes through App.CurrentPage's navigation instead of NavigationService and passes
            // false, so the push is not animated.
            SendNotificationCommand = new Command(async () => { await App.CurrentPage.Navigation.PushAsync(new SendPushNotificationPage(), false); });
            // The reset asks for confirmation inside ResetApp, so this command needs no check of
            // its own.
            ResetAppCommand = new Command(async () => { await ResetApp(); });
        }
    }
}
