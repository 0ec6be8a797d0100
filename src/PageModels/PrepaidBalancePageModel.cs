/*
 * Backs the prepaid meter balance page. LoadData reads the stored balance and last sync time for
 * the primary account and copies them into bindable properties on the main thread. GotNewData
 * reloads whenever the meter or prepaid balance sync service reports new data. Balance drives the
 * derived BalanceText, InEmergency and BalanceColor, so its setter raises notifications for all of
 * them. The created commands open the buy-power page or show tooltip text from the configured
 * message list.
 */
using System;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Pages;
using BralaVik.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using BralaVik.Data.Models;
using System.Linq;

namespace BralaVik.PageModels
{
    public class PrepaidBalancePageModel : BasePageModel
    {
        #region private fields
        private ICommand _refreshCommand;
        private ICommand _buyMorePowerCommand;
        private ICommand _waysToSaveCommand;
        private ICommand _viewUsageCommand;
        private ICommand _cost24HoursShowInfoCommand;
        private ICommand _estimatedDaysInfoCommand;

        private double _balance;
        private double _maxBalance;
        /// <summary>
        /// Starts at 20; LoadData does not change it.
        /// </summary>
        private double _minBalance = 20f;
        private double _costPast24Hours;
        private int _estimatedDays;
        private DateTime _lastUpdated;
        #endregion
        #region properties
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (object.Equals(_refreshCommand, value))
                    return;
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        public ICommand BuyMorePowerCommand
        {
            get => _buyMorePowerCommand;
            set
            {
                if (object.Equals(_buyMorePowerCommand, value))
                    return;
                _buyMorePowerCommand = value;
                OnPropertyChanged(nameof(BuyMorePowerCommand));
            }
        }

        public ICommand WaysToSaveCommand
        {
            get => _waysToSaveCommand;
            set
            {
                if (object.Equals(_waysToSaveCommand, value))
                    return;
                _waysToSaveCommand = value;
                OnPropertyChanged(nameof(WaysToSaveCommand));
            }
        }

        public ICommand ViewUsageCommand
        {
            get => _viewUsageCommand;
            set
            {
                if (object.Equals(_viewUsageCommand, value))
                    return;
                _viewUsageCommand = value;
                OnPropertyChanged(nameof(ViewUsageCommand));
            }
        }

        public ICommand Cost24HoursShowInfoCommand
        {
            get => _cost24HoursShowInfoCommand;
            set
            {
                if (object.Equals(_cost24HoursShowInfoCommand, value))
                    return;
                _cost24HoursShowInfoCommand = value;
                OnPropertyChanged(nameof(Cost24HoursShowInfoCommand));
            }
        }

        public ICommand EstimatedDaysInfoCommand
        {
            get => _estimatedDaysInfoCommand;
            set
            {
                if (object.Equals(_estimatedDaysInfoCommand, value))
                    return;
                _estimatedDaysInfoCommand = value;
                OnPropertyChanged(nameof(EstimatedDaysInfoCommand));
            }
        }

        public double Balance
        {
            get => _balance;
            set
            {
                // Exact double comparison, so any different value, however small the change,
                // raises the notifications.
                if (_balance == value)
                    return;
                _balance = value;

                // The derived properties have no setters of their own, so they are notified here
                // and bindings re-read them from the new balance.
                OnPropertyChanged(nameof(BalanceText));
                OnPropertyChanged(nameof(InEmergency));
                OnPropertyChanged(nameof(BalanceColor));
                OnPropertyChanged(nameof(Balance));
            }
        }
        
        /// <summary>
        /// Exposes the same double as Balance and leaves formatting to the binding.
        /// </summary>
        public double BalanceText => Balance;

        public double MaxBalance
        {
            get => _maxBalance;
            set
            {
                if (_maxBalance == value)
                    return;
                _maxBalance = value;


                OnPropertyChanged(nameof(MaxBalance));
            }
        }

        public double MinBalance
        {
            get => _minBalance;
            set
            {
                if (_minBalance == value)
                    return;
                _minBalance = value;

                OnPropertyChanged(nameof(MinBalance));
            }
        }

        public double CostPast24Hours
        {
            get => _costPast24Hours;
            set
            {
                if (_costPast24Hours == value)
                    return;
                _costPast24Hours = value;

                OnPropertyChanged(nameof(CostPast24Hours));
            }
        }

        public int EstimatedDays
        {
            get => _estimatedDays;
            set
            {
                if (_estimatedDays == value)
                    return;
                _estimatedDays = value;

                OnPropertyChanged(nameof(EstimatedDays));
            }
        }
        /// <summary>
        /// Only a negative balance counts: -0.50 gives true and the error colour, while 0 stays on
        /// the brand colour.
        /// </summary>
        public bool InEmergency => Balance < 0;

        public Color BalanceColor => (InEmergency) ? StyleSheetValues.FunctionColors.Error : StyleSheetValues.BaseColors.BrandColorBlue;

        public DateTime LastUpdated
        {
            get => _lastUpdated;
            set
            {
                if (DateTime.Equals(_lastUpdated, value))
                    return;
                _lastUpdated = value;
                
                OnPropertyChanged(nameof(LastUpdated));
            }
        }
        #endregion

        /// <summary>
        /// Registers the page under its navigation name with the base class and sets the title
        /// before creating the commands.
        /// </summary>
        public PrepaidBalancePageModel() : base(NavPageNames.PrePaidBalance)
        {
            Title = "Meter balance";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            BuyMorePowerCommand = new Command(BuyMorePower);
            Cost24HoursShowInfoCommand = new Command(Cost24HoursShowInfo);
            EstimatedDaysInfoCommand = new Command(EstimatedDaysInfo);
        }

        private void EstimatedDaysInfo()
        {
            // Looks the tooltip up by exact, case-sensitive name; a missing entry or empty content
            // falls back to a fixed message.
            string contentStr = ConfigInfo.MessageList.FirstOrDefault(mess => mess.Name.Equals("PrePaid_EstimatedDaysTooltip"))?.Content;

            if (string.IsNullOrEmpty(contentStr))
            {
                contentStr = "No help available";
            }

            // The alert task is not awaited, so the command returns as soon as the popup is
            // requested.
            PopUpService.Alert(contentStr, "Ok");
        }

        private void Cost24HoursShowInfo()
        {
            // Same lookup and fallback as EstimatedDaysInfo, under a different message name.
            string contentStr = ConfigInfo.MessageList.FirstOrDefault(mess => mess.Name.Equals("PrePaid_Cost24HoursTooltip"))?.Content;

            if (string.IsNullOrEmpty(contentStr))
            {
                contentStr = "No help available";
            }

            PopUpService.Alert(contentStr, "Ok");
        }

        private async void BuyMorePower()
        {
            // async void because Command takes an Action; the primary account number is passed to
            // PushAsync along with the page type.
            await NavigationService.PushAsync<BuyPowerPage>(SessionInfo.PrimaryAccountNumber);
        }

        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Either of these sync services can change the balance shown here, so both trigger a
            // reload.
            if (sender is MeterDataSyncService || sender is PrepaidBalanceDataSyncService)
            {
                LoadData();
            }
        }

        public override async Task LoadData()
        {
            // Repository reads run on the main thread together with the property updates, unlike
            // the plan page, which loads on a background thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // The sync time is looked up by the balance sync service's type name, the user
                // name and the account number.
                LastUpdated = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(PrepaidBalanceDataSyncService).Name, SessionInfo.UserInfo.Name, SessionInfo.PrimaryAccountNumber);
                PrepaidBalance prepaidBalance = DataRepositoryService.PrepaidBalanceRepository.GetBalance(SessionInfo.PrimaryAccountNumber);
                if (prepaidBalance != null)
                {
                    // Each setter raises its notifications only when the value actually changes.
                    Balance = prepaidBalance.AccountBalance;
                    MaxBalance = prepaidBalance.FullCreditBalance;
                    // For a floating-point value, Convert.ToInt32 rounds to the nearest integer
                    // with ties to even, so 2.5 days shows as 2 and 3.5 as 4.
                    EstimatedDays = Convert.ToInt32(prepaidBalance.DaysRemaining);
                    CostPast24Hours = prepaidBalance.PreviousDayCost;
                }
                else
                {
                    // A missing balance is only logged: the properties keep their previous values
                    // and no alert is shown.
                    Logging.GetInstance().Log(Logging.Level.Fatal, $"balance for account number {SessionInfo.PrimaryAccountNumber} not available");
                }
            });
        }

    }
}
