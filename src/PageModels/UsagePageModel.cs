/*
 * Drives a usage chart page with Year, Bill, Month, Week and Daily tabs, keeping one cache entry
 * per period whose series, maxima and totals are filled on worker threads by UsageChartData
 * queries. LoadData fills the entries one period at a time, from Daily through Year, and fills the
 * Bill entry only for non-prepaid properties. After each fill it calls UpdateChartData, which
 * copies an entry into the bound properties only when that entry belongs to the selected tab. A
 * tab or unit change runs SelectPeriod, which maps the tab index to a period, republishes that
 * period's cached entry, relabels the period and resets the arrow and buyback flags. Prepaid
 * properties have no Bill tab and can switch between cost and units, while other properties always
 * show units. The Daily tab steps through the last 30 days and refetches only the day entry at
 * each step.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
	public partial class UsagePageModel : BasePageModel
	{
		/// <summary>
		/// One cache entry per chart period, holding the series plus the maxima and totals that
		/// UsageChartData returns through out parameters; the maxima size the axes and the totals
		/// feed the axis captions.
		/// </summary>
		private class PeriodChartCacheData
		{
			/// <summary>
			/// Tab label; an empty title keeps the slot in the list but leaves it out of
			/// PeriodSelectorList.
			/// </summary>
			public string Title;
			public ObservableCollection<PowerUsageChart> Usage;
			/// <summary>
			/// Filled only for Week and Month; Day, Bill and Year leave it null, and their LastYear
			/// maxima and totals stay at zero.
			/// </summary>
			public ObservableCollection<PowerUsageChart> LastYearUsage;
			public ObservableCollection<PowerUsageChart> Renewables;
			public double MaxUsagesLastYear, MaxCostLastYear;
			public double MaxUsages, MaxCost, MaxRenewables;
			public double TotalUsages, TotalCost, TotalUsagesLastYear, TotalCostLastYear, TotalRenewables;
		}

		#region UsageTab

		/// <summary>
		/// These start as empty collections so the chart has something to bind to before the first
		/// load; assigning the same cached collection again raises no change, because Equals
		/// compares references here.
		/// </summary>
		private ObservableCollection<PowerUsageChart> _usage = new ObservableCollection<PowerUsageChart>();
		public ObservableCollection<PowerUsageChart> Usage { get { return _usage; } set { if (Equals(Usage, value)) return; _usage = value; OnPropertyChanged(nameof(Usage)); } }

		private ObservableCollection<PowerUsageChart> _lastYearUsage = new ObservableCollection<PowerUsageChart>();
		public ObservableCollection<PowerUsageChart> LastYearUsage { get { return _lastYearUsage; } set { if (Equals(LastYearUsage, value)) return; _lastYearUsage = value; OnPropertyChanged(nameof(LastYearUsage)); } }

		private ObservableCollection<PowerUsageChart> _renewables = new ObservableCollection<PowerUsageChart>();
		public ObservableCollection<PowerUsageChart> Renewables { get { return _renewables; } set { if (Equals(Renewables, value)) return; _renewables = value; OnPropertyChanged(nameof(Renewables)); } }


		/// <summary>
		/// Stays null until LoadData finds a bill forecast, and the Bill label is built from it.
		/// </summary>
		private string _cycleStartDateTime;
		public string CycleStartDateTime { get { return _cycleStartDateTime; } set { if (string.Equals(_cycleStartDateTime, value, StringComparison.Ordinal)) return; _cycleStartDateTime = value; OnPropertyChanged(nameof(CycleStartDateTime)); } }

		private string _cycleEndDateTime = string.Empty;
		public string CycleEndDateTime { get { return _cycleEndDateTime; } set { if (string.Equals(_cycleEndDateTime, value, StringComparison.Ordinal)) return; _cycleEndDateTime = value; OnPropertyChanged(nameof(CycleEndDateTime)); } }

		private string _currentPeriodText;

		public string CurrentPeriodText
		{
			get 
			{
				return _currentPeriodText;
			}
			set 
			{
				if (string.Equals(_currentPeriodText, value, StringComparison.Ordinal))
					return;
				
				_currentPeriodText = value; 
				OnPropertyChanged(nameof(CurrentPeriodText));
			}
		}

		private string _importAxisText;
		public string ImportAxisText { get { return _importAxisText; } set { if (string.Equals(_importAxisText, value, StringComparison.Ordinal)) return; _importAxisText = value; OnPropertyChanged(nameof(ImportAxisText)); } }
		private string _exportAxisText;
		public string ExportAxisText { get { return _exportAxisText; } set { if (string.Equals(_exportAxisText, value, StringComparison.Ordinal)) return; _exportAxisText = value; OnPropertyChanged(nameof(ExportAxisText)); } }
		private string _importLegendText;
		public string ImportLegendText { get { return _importLegendText; } set { if (string.Equals(_importLegendText, value, StringComparison.Ordinal)) return; _importLegendText = value; OnPropertyChanged(nameof(ImportLegendText)); } }
		private string _yAxisValue;
		public string YAxisValue { get { return _yAxisValue; } set { if (string.Equals(_yAxisValue, value, StringComparison.Ordinal)) return; _yAxisValue = value; OnPropertyChanged(nameof(YAxisValue)); } }

		/// <summary>
		/// Headroom above the tallest bar on both axes: a largest value of 20 gives an axis maximum
		/// of 22.
		/// </summary>
		private const double ChartPaddingFactor = 1.1;
		private double _maximumExport;
		public double MaximumExport
		{
			get 
			{
				return _maximumExport;
			}
			set 
			{
				if( _maximumExport == value )
					return;
				
				_maximumExport = value; 
				OnPropertyChanged(nameof(MaximumExport));
			}
		}

		private double _maximumImport;
		public double MaximumImport
		{
			get 
			{
				return _maximumImport;
			}
			set 
			{
				if( _maximumImport == value )
					return;

				_maximumImport = value; 
				OnPropertyChanged(nameof(MaximumImport));
			}
		}

		/// <summary>
		/// Colour for the daytime buyback series, read from the stylesheet each time visibility is
		/// refreshed.
		/// </summary>
		private Color _debsChartColor;
		public Color DebsChartColor
		{
			get 
			{
				return _debsChartColor;
			}
			set 
			{
				if(_debsChartColor == value)
					return;

				_debsChartColor = value; 
				OnPropertyChanged(nameof(DebsChartColor));
			}
		}

		private bool _hasRenewableValuesOverOneYear;
		public bool HasRenewableValuesOverOneYear
		{
			get { return _hasRenewableValuesOverOneYear; }
			set 
			{ 
				if(_hasRenewableValuesOverOneYear == value)
					return;
				
				_hasRenewableValuesOverOneYear = value; 
				OnPropertyChanged(nameof(HasRenewableValuesOverOneYear));
			}
		}

		/// <summary>
		/// ShowRebs and ShowDebs both raise a change for this derived value, since nothing else
		/// tells bindings that it changed.
		/// </summary>
		public bool ShowExports => ShowDebs || ShowRebs;

		private bool _showRebs;
		public bool ShowRebs
		{
			get
			{
				return _showRebs;
			}
			set
			{
				if (_showRebs == value)
				{
					return;
				}

				_showRebs = value;
				OnPropertyChanged(nameof(ShowExports));
				OnPropertyChanged(nameof(ShowRebs));
			}
		}

		private bool _showDebs;
		public bool ShowDebs
		{
			get
			{
				return _showDebs;
			}
			set
			{
				if (_showDebs == value)
				{
					return;
				}

				_showDebs = value;
				OnPropertyChanged(nameof(ShowExports));
				OnPropertyChanged(nameof(ShowDebs));
			}
		}

		private bool _showLastYearData;

		public bool ShowLastYearData
		{
			get { return _showLastYearData; }
			set
			{
				if (_showLastYearData == value)
					return;
				_showLastYearData = value;
				OnPropertyChanged(nameof(ShowLastYearData));
			}
		}

		private bool _showCostUsageSelector;

		public bool ShowCostUsageSelector
		{
			get { return _showCostUsageSelector; }
			set
			{
				if (_showCostUsageSelector == value)
					return;

				_showCostUsageSelector = value;
				OnPropertyChanged(nameof(ShowCostUsageSelector));
			}
		}

		private int _amountOfPeriodTabs;

		public int AmountOfPeriodTabs
		{
			get { return _amountOfPeriodTabs; }
			set
			{
				if (_amountOfPeriodTabs == value)
					return;

				_amountOfPeriodTabs = value;
				OnPropertyChanged(nameof(AmountOfPeriodTabs));
			}
		}

		/// <summary>
		/// Bounds of the Daily window: the selected day stays between 30 days back and yesterday.
		/// </summary>
		private const int MaxDailyScrollingPeriodDays = 30;

		private bool _isRightDailyNavigationVisible;

		public bool IsRightDailyNavigationVisible
		{
			get { return _isRightDailyNavigationVisible; }
			set
			{
				if (_isRightDailyNavigationVisible == value)
					return;

				_isRightDailyNavigationVisible = value;
				OnPropertyChanged(nameof(IsResetDailyButtonVisible));
				OnPropertyChanged(nameof(IsRightDailyNavigationVisible));
			}
		}

		private bool _isLeftDailyNavigationVisible;

		public bool IsLeftDailyNavigationVisible
		{
			get { return _isLeftDailyNavigationVisible; }
			set
			{
				if (_isLeftDailyNavigationVisible == value)
					return;

				_isLeftDailyNavigationVisible = value;
				OnPropertyChanged(nameof(IsLeftDailyNavigationVisible));
			}
		}

		/// <summary>
		/// Mirrors the right arrow, so reset appears only once the user has stepped back past
		/// yesterday; the right arrow's setter raises this change too.
		/// </summary>
		public bool IsResetDailyButtonVisible => IsRightDailyNavigationVisible;

		private List<string> _periodSelectorList;

		public List<string> PeriodSelectorList
		{
			get { return _periodSelectorList; }
			set
			{
				if (Equals(_periodSelectorList, value))
					return;

				_periodSelectorList = value;
				OnPropertyChanged(nameof(PeriodSelectorList));
			}
		}

		/// <summary>
		/// Order matters: index 0 is cost and index 1 is units, which UpdateChartData tests. A new
		/// list is built on every read.
		/// </summary>
		public List<string> UnitSelectorList =>
			new List<string>
			{
				"Cost",
				"Units"
			};

		private int _selectedPeriodIndex;

		public int SelectedPeriodIndex
		{
			get { return _selectedPeriodIndex; }
			set
			{
				if (_selectedPeriodIndex == value)
					return;

				_selectedPeriodIndex = value;
				OnPropertyChanged(nameof(SelectedPeriodIndex));
				// Republishes the chart for the new tab; runs only when the index actually
				// changes.
				SelectPeriod();
			}
		}

		private int _selectedUnitIndex;

		public int SelectedUnitCostSelectorIndex
		{
			get { return _selectedUnitIndex; }
			set
			{
				if (_selectedUnitIndex == value)
					return;

				_selectedUnitIndex = value;
				OnPropertyChanged(nameof(SelectedUnitCostSelectorIndex));
				// Rebuilds the chart so the axis switches between cost and usage values.
				SelectUnit();
			}
		}

		private DateTime _lastUpdatedDate;

		public DateTime LastUpdatedDate
		{
			get { return _lastUpdatedDate; }
			set
			{
				if (Equals(_lastUpdatedDate, value))
					return;

				_lastUpdatedDate = value;
				OnPropertyChanged(nameof(LastUpdatedDate));
			}
		}

		private ICommand _selectPeriodCommand;

		public ICommand SelectPeriodCommand
		{
			get { return _selectPeriodCommand; }
			set
			{
				if (Equals(_selectPeriodCommand, value))
					return;

				_selectPeriodCommand = value;
				OnPropertyChanged(nameof(SelectPeriodCommand));
			}
		}

		private ICommand _leftDailyNavigationCommand;

		public ICommand LeftDailyNavigationCommand
		{
			get { return _leftDailyNavigationCommand; }
			set
			{
				if (Equals(_leftDailyNavigationCommand, value))
					return;

				_leftDailyNavigationCommand = value;
				OnPropertyChanged(nameof(LeftDailyNavigationCommand));
			}
		}

		private ICommand _rightDailyNavigationCommand;

		public ICommand RightDailyNavigationCommand
		{
			get { return _rightDailyNavigationCommand; }
			set
			{
				if (Equals(_rightDailyNavigationCommand, value))
					return;

				_rightDailyNavigationCommand = value;
				OnPropertyChanged(nameof(RightDailyNavigationCommand));
			}
		}

		private ICommand _resetDailyCommand;

		public ICommand ResetDailyCommand
		{
			get { return _resetDailyCommand; }
			set
			{
				if (Equals(_resetDailyCommand, value))
					return;

				_resetDailyCommand = value;
				OnPropertyChanged(nameof(ResetDailyCommand));
			}
		}

		/// <summary>
		/// Read afresh on each use, so the week and month labels and the daily window move on after
		/// midnight.
		/// </summary>
		DateTime CurrentDay => DateTime.Today;

		/// <summary>
		/// Slots are read by position: UpdateChartData indexes with the integer value of a
		/// ChartPeriod, and LoadData uses 0 Year, 1 Bill, 2 Month, 3 Week, 4 Day, so the order must
		/// not change.
		/// </summary>
		List<PeriodChartCacheData> _periodChartCacheDataList;

		/// <summary>
		/// Day shown on the Daily tab; UpdateDailyArrowsVisibility clamps it into the scrolling
		/// window.
		/// </summary>
		private DateTime _dailySelectedDate;

		#endregion

		public UsagePageModel() : base(RestClient.HostApiData.NavPageNames.Usage)
		{
			Title = "Usage";
			InitialiseCommands();

			// Prepaid keeps a blank slot at position 1 so every later period keeps its slot
			// number, but gets four tabs instead of five.
			if (SessionInfo.PrimaryPropertyInfo.IsPrePaid)
			{
				_periodChartCacheDataList = new List<PeriodChartCacheData>
				{
					new PeriodChartCacheData { Title = "Yearly" },
					new PeriodChartCacheData { Title = string.Empty },
					new PeriodChartCacheData { Title = "Monthly" },
					new PeriodChartCacheData { Title = "Weekly" },
					new PeriodChartCacheData { Title = "Daily" }
				};
				AmountOfPeriodTabs = 4;
			}

			else
			{
				_periodChartCacheDataList = new List<PeriodChartCacheData>
				{
					new PeriodChartCacheData { Title = "Yearly" },
					new PeriodChartCacheData { Title = "Bill" },
					new PeriodChartCacheData { Title = "Monthly" },
					new PeriodChartCacheData { Title = "Weekly" },
					new PeriodChartCacheData { Title = "Daily" }
				};
				AmountOfPeriodTabs = 5;
			}
				

			// Must be set before the tab index below, whose setter runs SelectPeriod and the arrow
			// check; left at its default minimum date, the check would snap it to 30 days back
			// instead of yesterday.
			_dailySelectedDate = CurrentDay.AddDays(-1);
			// Opens on the last tab, which is Daily in both layouts (index 3 of four, 4 of five).
			// The setter fires because the index starts at 0; no entry has Usage yet, so only the
			// label and visibility change.
			SelectedPeriodIndex = AmountOfPeriodTabs - 1;

			// Built after the tab index is set; blank titles are skipped, which removes the
			// prepaid placeholder.
			PeriodSelectorList = new List<string>();
			foreach (PeriodChartCacheData periodChartData in _periodChartCacheDataList)
			{
				if (!string.IsNullOrWhiteSpace(periodChartData.Title))
				{
					PeriodSelectorList.Add(periodChartData.Title);
				}
			}

			ShowCostUsageSelector = SessionInfo.PrimaryPropertyInfo.IsPrePaid;
			// Non-prepaid is fixed to units (index 1), and that change from the default 0 runs
			// SelectPeriod again; prepaid starts on cost, which equals the default, so nothing
			// reruns.
			SelectedUnitCostSelectorIndex = SessionInfo.PrimaryPropertyInfo.IsPrePaid ? 0 : 1;
		}

		/// <summary>
		/// Each navigation lambda is async void, so its work continues after the command's Execute
		/// has returned.
		/// </summary>
		void InitialiseCommands()
		{
			SelectPeriodCommand = new Command(SelectPeriod);
			LeftDailyNavigationCommand = new Command(async () =>
			{
				await LeftDailyNavigation();
			});
			RightDailyNavigationCommand = new Command(async () =>
			{
				await RightDailyNavigation();
			});
			ResetDailyCommand = new Command(async () =>
			{
				await ResetDaily();
			});
		}

		/// <summary>
		/// Jumps back to yesterday, then follows the same steps as the arrows: clamp, refill the
		/// day entry on a worker thread, then republish it.
		/// </summary>
		async Task ResetDaily()
		{
			_dailySelectedDate = CurrentDay.AddDays(-1);
			UpdateDailyArrowsVisibility();
			await GetDailyUsageCurrentSelectedDay();
			UpdateChartData(UsageChartData.ChartPeriod.Day);
		}

		/// <summary>
		/// One day back; at 30 days back UpdateDailyArrowsVisibility holds the date there and hides
		/// this arrow.
		/// </summary>
		async Task LeftDailyNavigation()
		{
			_dailySelectedDate = _dailySelectedDate.AddDays(-1);
			UpdateDailyArrowsVisibility();
			await GetDailyUsageCurrentSelectedDay();
			UpdateChartData(UsageChartData.ChartPeriod.Day);
		}

		/// <summary>
		/// One day forward; reaching yesterday hides the right arrow, and any later date snaps back
		/// to yesterday.
		/// </summary>
		async Task RightDailyNavigation()
		{
			_dailySelectedDate = _dailySelectedDate.AddDays(1);
			UpdateDailyArrowsVisibility();
			await GetDailyUsageCurrentSelectedDay();
			UpdateChartData(UsageChartData.ChartPeriod.Day);
		}

		void SelectUnit()
		{
			SelectPeriod();
		}

		/// <summary>
		/// Maps the tab position to a period. Prepaid lists have no Bill tab, so positions 1 to 3
		/// shift down one period; an index without a case falls back to Year.
		/// </summary>
		UsageChartData.ChartPeriod CurrentSelectedTab()
		{
			if (SessionInfo.PrimaryPropertyInfo.IsPrePaid)
			{
				switch (SelectedPeriodIndex)
				{
					case 0:
						return UsageChartData.ChartPeriod.Year;
					case 1:
						return UsageChartData.ChartPeriod.Month;
					case 2:
						return UsageChartData.ChartPeriod.Week;
					case 3:
						return UsageChartData.ChartPeriod.Day;
				}
			}
			else
			{
				switch (SelectedPeriodIndex)
				{
					case 0:
						return UsageChartData.ChartPeriod.Year;
					case 1:
						return UsageChartData.ChartPeriod.Bill;
					case 2:
						return UsageChartData.ChartPeriod.Month;
					case 3:
						return UsageChartData.ChartPeriod.Week;
					case 4:
						return UsageChartData.ChartPeriod.Day;
				}
			}

			return UsageChartData.ChartPeriod.Year;
		}

		/// <summary>
		/// Called for tab and unit changes and by SelectPeriodCommand. UpdateChartData republishes
		/// the entry if it has loaded, then the label and flags are refreshed; on the Daily tab the
		/// arrow check rewrites the label with the selected day.
		/// </summary>
		void SelectPeriod()
		{
			var currentPeriod = CurrentSelectedTab();
			UpdateChartData(currentPeriod);
			CreatePeriodSelectorText(CurrentDay, currentPeriod);
			UpdateComponentVisibility();
		}

		/// <summary>
		/// Buyback series show only for a property on a buyback scheme (RenewableType DEBS or REBS).
		/// Only the day chart fills the daytime DebsValue series, so it shows on the Daily tab
		/// alone. The year slot tells whether any buyback was recorded over the last year.
		/// </summary>
		void UpdateComponentVisibility()
		{
			var renewableType = SessionInfo.PrimaryPropertyInfo.RenewableType;
			ShowRebs = renewableType == "DEBS" || renewableType == "REBS";
			ShowDebs = ShowRebs && CurrentSelectedTab() == UsageChartData.ChartPeriod.Day;
			DebsChartColor = StyleSheetValues.FunctionColors.DebsGraph;
			// Reads the Year slot whatever tab is showing, so it stays false until the Year entry
			// has loaded.
			HasRenewableValuesOverOneYear = _periodChartCacheDataList[0].TotalRenewables > 0;
			// The day arrows step through the last 30 days, on the Daily tab only.
			if (CurrentSelectedTab() == UsageChartData.ChartPeriod.Day)
			{
				UpdateDailyArrowsVisibility();
			}
			else
			{
				IsLeftDailyNavigationVisible = false;
				IsRightDailyNavigationVisible = false;
			}
		}

		/// <summary>
		/// Clamps _dailySelectedDate and sets both arrows. Example: a date 29 days back stepped
		/// left becomes 30 days back, so the left arrow hides; a date of today gives a difference
		/// of 0, so it snaps to yesterday and the right arrow hides.
		/// </summary>
		void UpdateDailyArrowsVisibility()
		{
			// Days counts whole days, and both dates sit at midnight because they come from
			// DateTime.Today plus whole days, so the count is exact.
			if (CurrentDay.Subtract(_dailySelectedDate).Days >= MaxDailyScrollingPeriodDays)
			{
				// if there were too many days -> set the _dailySelectedDate to CurrentDay -30
				_dailySelectedDate = CurrentDay.AddDays(-MaxDailyScrollingPeriodDays);
				IsLeftDailyNavigationVisible = false;
			}
			else
			{
				IsLeftDailyNavigationVisible = true;
			}

			if (CurrentDay.Subtract(_dailySelectedDate).Days <= 1)
			{
				IsRightDailyNavigationVisible = false;
				_dailySelectedDate = CurrentDay.AddDays(-1);
			}
			else
			{
				IsRightDailyNavigationVisible = true;
			}

			// Always writes the Daily label; in this class it is reached only from the Daily tab
			// and the three day commands.
			CreatePeriodSelectorText(CurrentDay, UsageChartData.ChartPeriod.Day);
		}

		/// <summary>
		/// Reloads only for usage or forecast sync messages about the primary account.
		/// </summary>
		protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
		{
			if (sender is UsageDataSyncService || sender is UsageForecastDataSyncService)
			{
				if (SessionInfo.PrimaryAccountNumber == messageParameter.AccountNumber)
				{
					// On the main thread LoadData is started without being awaited; from any other
					// thread the load is posted to the main thread so bound properties change
					// there.
					if (MainThread.IsMainThread)
					{
						LoadData();
					}
					else
					{
						Device.BeginInvokeOnMainThread(async () => { await LoadData(); });
					}
				}
			}
		}

		/// <summary>
		/// Refills only the Day slot for the selected day, on a worker thread; it does not publish,
		/// so callers follow it with UpdateChartData for Day.
		/// </summary>
		async Task GetDailyUsageCurrentSelectedDay()
		{
			await Task.Run(() =>
			{
				var data = _periodChartCacheDataList[4];
				// The out arguments write straight into the slot's fields, so the maxima and
				// totals are replaced together with the series.
				data.Usage = UsageChartData.GetUsage(_dailySelectedDate, SessionInfo.PrimaryPropertyInfo.ConsumerNumber, UsageChartData.ChartPeriod.Day, out data.MaxUsages, out data.TotalUsages, out data.MaxCost, out data.TotalCost);
				data.Renewables = UsageChartData.GetRenewables(_dailySelectedDate, SessionInfo.PrimaryPropertyInfo.ConsumerNumber, UsageChartData.ChartPeriod.Day, out data.MaxRenewables, out data.TotalRenewables);
			});
		}

		/// <summary>
		/// Guard for LoadData: while a load runs, further calls return at once instead of queueing.
		/// </summary>
		private bool _isNotLoading = true;

		/// <summary>
		/// Each period is published once before its query, which shows the previous load's entry if
		/// that tab is selected, and again after it, so the selected tab refreshes as soon as its
		/// own period is ready. The awaits make each worker write finish before the UI thread reads
		/// that slot.
		/// </summary>
		public override async Task LoadData()
		{
			if (_isNotLoading)
			{
				_isNotLoading = false;
				var consumerNumber = SessionInfo.PrimaryPropertyInfo.ConsumerNumber;
				// Time of the last hourly usage sync for this user and consumer number.
				LastUpdatedDate = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(nameof(UsageHourlyDataSyncService), SessionInfo.UserInfo.Name, consumerNumber);

				UpdateChartData(UsageChartData.ChartPeriod.Day);

				await GetDailyUsageCurrentSelectedDay();

				UpdateChartData(UsageChartData.ChartPeriod.Day);
		
				UpdateChartData(UsageChartData.ChartPeriod.Week);

				await Task.Run(() =>
				{
					var data = _periodChartCacheDataList[3];
					// The call ending in true fills the LastYear series and fields; the next call
					// fills the current ones.
					data.LastYearUsage = UsageChartData.GetUsage(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Week, out data.MaxUsagesLastYear, out data.TotalUsagesLastYear, out data.MaxCostLastYear, out data.TotalCostLastYear, true);
					data.Usage = UsageChartData.GetUsage(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Week, out data.MaxUsages, out data.TotalUsages, out data.MaxCost, out data.TotalCost);
					data.Renewables = UsageChartData.GetRenewables(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Week, out data.MaxRenewables, out data.TotalRenewables);
				});

				UpdateChartData(UsageChartData.ChartPeriod.Week);

				// Prepaid has no Bill tab, so its placeholder slot is never filled and keeps a
				// null Usage, which UpdateChartData skips.
				if (!SessionInfo.PrimaryPropertyInfo.IsPrePaid)
				{
					// resolve Bill
					UpdateChartData(UsageChartData.ChartPeriod.Bill);

					await Task.Run(() =>
					{
						// The forecast whose consumer number matches the primary property supplies
						// the bill cycle dates.
						var forecast = DataRepositoryService.UsageForecastSummaryRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList()
							?.FirstOrDefault(f => f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
						var data = _periodChartCacheDataList[1];
						if (forecast != null)
						{
							// A missing start date shows the fallback text; the Bill label is
							// later built from these strings.
							CycleStartDateTime = forecast.CycleStartDate.ToShortString("waiting for data");
							CycleEndDateTime = forecast.CycleEndDate.ToShortString(string.Empty);

							// A missing start date is passed to the queries as DateTime.MinValue.
							data.Usage = UsageChartData.GetUsage(forecast.CycleStartDate ?? DateTime.MinValue, consumerNumber, UsageChartData.ChartPeriod.Bill, out data.MaxUsages, out data.TotalUsages, out data.MaxCost, out data.TotalCost);
							data.Renewables = UsageChartData.GetRenewables(forecast.CycleStartDate ?? DateTime.MinValue, consumerNumber, UsageChartData.ChartPeriod.Bill, out data.MaxRenewables, out data.TotalRenewables);
						}
						else
						{
							// With no forecast the Bill tab shows an empty chart; empty rather
							// than null collections let UpdateChartData publish it.
							CycleStartDateTime = "unknown";
							CycleEndDateTime = "unknown";

							data.Usage = new ObservableCollection<PowerUsageChart>();
							data.Renewables = new ObservableCollection<PowerUsageChart>();
						}
					});

					UpdateChartData(UsageChartData.ChartPeriod.Bill);
				}

				// resolve Month
				UpdateChartData(UsageChartData.ChartPeriod.Month);

				await Task.Run(() =>
				{
					var data = _periodChartCacheDataList[2];
					data.LastYearUsage = UsageChartData.GetUsage(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Month, out data.MaxUsagesLastYear, out data.TotalUsagesLastYear, out data.MaxCostLastYear, out data.TotalCostLastYear, true);
					data.Usage = UsageChartData.GetUsage(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Month, out data.MaxUsages, out data.TotalUsages, out data.MaxCost, out data.TotalCost);
					data.Renewables = UsageChartData.GetRenewables(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Month, out data.MaxRenewables, out data.TotalRenewables);
				});

				UpdateChartData(UsageChartData.ChartPeriod.Month);

				// resolve Year
				UpdateChartData(UsageChartData.ChartPeriod.Year);

				// Year has no previous-year query, so its LastYear maxima stay zero and Math.Max
				// uses the current ones.
				await Task.Run(() =>
				{
					var data = _periodChartCacheDataList[0];
					data.Usage = UsageChartData.GetUsage(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Year, out data.MaxUsages, out data.TotalUsages, out data.MaxCost, out data.TotalCost);
					data.Renewables = UsageChartData.GetRenewables(CurrentDay, consumerNumber, UsageChartData.ChartPeriod.Year, out data.MaxRenewables, out data.TotalRenewables);
				});

				UpdateChartData(UsageChartData.ChartPeriod.Year);

				// Reopens LoadData for the next sync message.
				_isNotLoading = true;
			}
		}

		/// <summary>
		/// Singular only when the total rounds to 1, matching the whole number shown by {0:0}: 1.4
		/// gives "1 unit", while 2 gives "2 units".
		/// </summary>
		string GetUnitString(double units)
		{
			if (Math.Round(units) == 1)
				return "unit";
			else
				return "units";
		}

		/// <summary>
		/// Publishes one period's entry only when that period is the selected tab and its entry has
		/// loaded; otherwise it does nothing, which lets LoadData call it for every period.
		/// </summary>
		void UpdateChartData(UsageChartData.ChartPeriod chartPeriodIndex)
		{
			var data = _periodChartCacheDataList[(int) chartPeriodIndex];

			if (CurrentSelectedTab() == chartPeriodIndex && data.Usage != null)
			{
				// Runs first so the buyback and arrow flags match the period being shown.
				UpdateComponentVisibility();

				Usage = data.Usage;
				Renewables = data.Renewables;
				// The previous-year series shows only on Month and Week, the periods LoadData
				// queries it for, and only when it has a value above zero.
				ShowLastYearData = data.MaxUsagesLastYear > 0 && (chartPeriodIndex == UsageChartData.ChartPeriod.Month || chartPeriodIndex == UsageChartData.ChartPeriod.Week);
				LastYearUsage = data.LastYearUsage;

				// Index 1 is Units; any other index, including the prepaid default 0, plots cost.
				if (SelectedUnitCostSelectorIndex == 1)
				{
					// The axis must fit both series: a current maximum of 20 and a previous-year
					// 25 give 25, then 27.5 after padding.
					MaximumImport = Math.Max(data.MaxUsages, data.MaxUsagesLastYear);
					// Holds the name of the PowerUsageChart property the chart plots.
					YAxisValue = nameof(PowerUsageChart.UsageValue);

					ImportAxisText = string.Format("Total Usage {0:0} {1}", data.TotalUsages, GetUnitString(data.TotalUsages));
				}
				else
				{
					MaximumImport = Math.Max(data.MaxCost, data.MaxCostLastYear);
					YAxisValue = nameof(PowerUsageChart.CostValue);

					ImportAxisText = string.Format("Total cost ${0:0}", data.TotalCost);
				}

				ImportLegendText = "Usage";
				// Buyback is given in units even when the usage axis shows cost.
				ExportAxisText = string.Format("Total RE Buyback {0:0} {1}", data.TotalRenewables, GetUnitString(data.TotalRenewables));
				MaximumExport = data.MaxRenewables;

				// Padding comes last so it applies to whichever maximum was chosen above.
				MaximumImport *= ChartPaddingFactor;
				MaximumExport *= ChartPaddingFactor;
			}
		}

		/// <summary>
		/// For Day the dateTime argument is ignored and _dailySelectedDate is used; Bill uses the
		/// cycle strings set by LoadData.
		/// </summary>
		void CreatePeriodSelectorText(DateTime dateTime, UsageChartData.ChartPeriod period)
		{
			switch (period)
			{
				case UsageChartData.ChartPeriod.Year:
					CurrentPeriodText = dateTime.ToString("yyyy") ?? "";
					break;

				case UsageChartData.ChartPeriod.Month:
					// On the first of a month the label names the previous month, because one day
					// back lands on that month's last day.
					if (dateTime.Day == 1)
						dateTime = dateTime.AddDays(-1);

					CurrentPeriodText = dateTime.ToString("MMMM yyyy") ?? "";
					break;

				case UsageChartData.ChartPeriod.Bill:
					var startDateTime = CycleStartDateTime;
					var endDateTime = CycleEndDateTime;

					// Before LoadData has found a forecast, the start string is null and the end
					// string is empty, so the label is just the separator.
					CurrentPeriodText = startDateTime + " - " + endDateTime;
					break;

				case UsageChartData.ChartPeriod.Week:
					// Steps back to Monday, since DayOfWeek counts Monday as 1 and Sunday as 0. For
					// example, Wednesday (3) moves back 2 days, Sunday 6, and the label spans Monday to Sunday.
					var start = dateTime.AddDays(-(((int)dateTime.DayOfWeek + 6) % 7));

					var firstDayOfWeekText = DateUtil.ToShortString(start, string.Empty);
					var lastDayOfWeekText = DateUtil.ToShortString(start.AddDays(6), string.Empty);

					CurrentPeriodText = firstDayOfWeekText + " - " + lastDayOfWeekText;
					break;

				case UsageChartData.ChartPeriod.Day:
					CurrentPeriodText = DateUtil.ToString(_dailySelectedDate, string.Empty) ?? "";
					break;

				// Any other period value clears the label.
				default:
					CurrentPeriodText = string.Empty;
					break;
			}
		}
	}
}
