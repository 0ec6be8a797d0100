/*
 * Backs the outages list page. LoadData reads outages and account properties from local
 * repositories on a background task, sorts them and copies each into FullOutageList, and
 * ApplySearchToOutages then derives FilteredOutageList and the count texts. Changing SearchText or
 * SelectCurrentPropertyOnly reruns that filter against the loaded list without reading the
 * repositories again. GotNewData reloads when an outage or account sync reports new data. The
 * property-only toggle is kept in device preferences and read back in the constructor, and the
 * commands push the details, map or start page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
	public class OutagesPageModel : BasePageModel
	{
		#region Fields
		/// <summary>
		/// Rebuilt as a new list on every filter pass, so the reference check in its setter never
		/// suppresses the change notification after filtering.
		/// </summary>
		List<Outage> filteredOutageList;
		List<Outage> fullOutageList;

		bool hasOutages;
		int totalOutages;
		string totalOutageText;
		string selectedFilter;
		string amountOutageText;
		DateTime lastUpdatedDate;
		bool _selectCurrentPropertyOnly;
		Outage selectedOutage;
		ICommand selectedOutageCommand;
		ICommand registerCommand;
		ICommand showMapCommand;
		ICommand notificationCommand;
		/// <summary>
		/// Filled by LoadData, then read by the load sort and by the property-only filter in
		/// ApplySearchToOutages.
		/// </summary>
		List<AccountProperty> _accountProperties;
		/// <summary>
		/// Guards LoadData against overlapping runs: a call made while a load is in progress
		/// returns at once, without waiting or queueing.
		/// </summary>
		bool loadingInProgress;
		/// <summary>
		/// Starts empty, so until text is entered the search branch keeps every outage.
		/// </summary>
		string _searchText = string.Empty;
		#endregion

		#region Constructor
		public OutagesPageModel() : base(NavPageNames.Outages)
		{
			Title = "Outages";
			InitCommands();
			var showCurrentLocationOnlyKey = AppDataPersistenceKeys.ShowOutageForCurrentLocationOnly.ToString();
			// Assigning through the property runs ApplySearchToOutages only when the stored value
			// is true. Even then the filter does nothing, because FullOutageList is still null,
			// and the same value is written back to Preferences.
			this.SelectCurrentPropertyOnly = Preferences.Get(showCurrentLocationOnlyKey, false);
		}
		#endregion

		#region Getters & Setters

		public List<Outage> FilteredOutageList
		{
			get => filteredOutageList;
			set
			{
				if (object.Equals(FilteredOutageList, value))
					return;

				filteredOutageList = value;

				OnPropertyChanged(nameof(FilteredOutageList));
			}
		}

		public List<Outage> FullOutageList
		{
			get => fullOutageList;
			set
			{
				if (object.Equals(FullOutageList, value))
					return;

				fullOutageList = value;

				OnPropertyChanged(nameof(FullOutageList));
			}
		}
		public bool HasOutages
		{
			get => hasOutages;
			set
			{
				if (hasOutages == value)
					return;

				hasOutages = value;

				OnPropertyChanged(nameof(HasOutages));
			}
		}

		public int TotalOutages
		{
			get => totalOutages;
			set
			{
				if (totalOutages == value)
					return;

				totalOutages = value;

				OnPropertyChanged(nameof(TotalOutages));
			}
		}

		public string TotalOutageText
		{
			get => totalOutageText;
			set
			{
				if (string.Equals(totalOutageText, value))
					return;

				totalOutageText = value;

				OnPropertyChanged(nameof(TotalOutageText));
			}
		}

		public bool IsLoggedOut => !IsLoggedIn;

		public string SelectedFilter
		{
			get => selectedFilter;
			set
			{
				if (string.Equals(selectedFilter, value))
					return;

				selectedFilter = value;

				OnPropertyChanged(nameof(SelectedFilter));
			}
		}

		public string AmountOutageText
		{
			get => amountOutageText;
			set
			{
				if (string.Equals(amountOutageText, value))
					return;

				amountOutageText = value;

				OnPropertyChanged(nameof(AmountOutageText));
			}
		}

		public DateTime LastUpdatedDate
		{
			get => lastUpdatedDate;
			set
			{
				if (DateTime.Equals(lastUpdatedDate, value))
					return;

				lastUpdatedDate = value;

				OnPropertyChanged(nameof(LastUpdatedDate));
			}
		}

		public bool SelectCurrentPropertyOnly
		{
			get => _selectCurrentPropertyOnly;
			set
			{
				// Only a real change is persisted and refiltered; the filter works on the already
				// loaded list and account properties.
				if (value != _selectCurrentPropertyOnly)
				{
					_selectCurrentPropertyOnly = value;

					OnPropertyChanged(nameof(SelectCurrentPropertyOnly));

					Preferences.Set(AppDataPersistenceKeys.ShowOutageForCurrentLocationOnly
						.ToString(), value);

					ApplySearchToOutages();
				}
			}
		}

		public Outage SelectedOutage
		{
			get => selectedOutage;
			set
			{
				if (object.Equals(selectedOutage, value))
					return;

				selectedOutage = value;

				OnPropertyChanged(nameof(SelectedOutage));
			}
		}

		public string SearchText
		{
			get => _searchText;
			set
			{
				// Each change refilters FullOutageList at once; the repositories are not read
				// again.
				if (value != _searchText)
				{
					_searchText = value;

					OnPropertyChanged(nameof(SearchText));

					ApplySearchToOutages();
				}
			}
		}

		public ICommand SelectedOutageCommand
		{
			get => selectedOutageCommand;
			set
			{
				if (object.Equals(selectedOutageCommand, value))
					return;

				selectedOutageCommand = value;

				OnPropertyChanged(nameof(SelectedOutageCommand));
			}
		}

		public ICommand RegisterCommand
		{
			get => registerCommand;
			set
			{
				if (object.Equals(registerCommand, value))
					return;

				registerCommand = value;

				OnPropertyChanged(nameof(RegisterCommand));
			}
		}

		public ICommand ShowMapCommand
		{
			get => showMapCommand;
			set
			{
				if (object.Equals(showMapCommand, value))
					return;

				showMapCommand = value;

				OnPropertyChanged(nameof(ShowMapCommand));
			}
		}

		public ICommand NotificationCommand
		{
			get => notificationCommand;
			set
			{
				if (object.Equals(notificationCommand, value))
					return;

				notificationCommand = value;

				OnPropertyChanged(nameof(NotificationCommand));
			}
		}
		#endregion

		#region Private Helpers
		void InitCommands()
		{
			// The untyped Command hands its bound parameter to OutageSelected as an object, and a
			// null parameter is ignored there.
			SelectedOutageCommand = new Command(async outage =>
				await OutageSelected(outage));

			RegisterCommand = new Command(async ()
				=> await Login());

			ShowMapCommand = new Command(async ()
				=> await ShowNetworkMap());

			// Only flips HasSubscribed on the in-memory copy. LoadData rebuilds its copies with
			// HasSubscribed false, so the flag does not survive a reload.
			NotificationCommand = new Command<Outage>(outage => SubscribeNotification(outage));
		}

		protected override async void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
		{
			// Reloads only for outage or account syncs, since the list depends on both the outages
			// and the account's property areas; LoadData is started on the main thread.
			if (sender is OutageDataSyncService || sender is AccountsDataSyncService)
			{
				await Device.InvokeOnMainThreadAsync(async () => {
					await LoadData();
				});
			}
		}

		void SubscribeNotification(Outage outage)
		{
			outage.HasSubscribed = !outage.HasSubscribed;
		}

		private async Task ShowNetworkMap()
		{
			// The map page is pushed whatever the permission outcome, and it receives the status,
			// for example Denied, as its parameter.
			var permissionStatus = await CheckMapAccessRights();

			await NavigationService.PushAsync<OutagesMapPage>(permissionStatus);
		}

		private async Task OutageSelected(object selectedOutage)
		{
			if (selectedOutage != null)
			{
				var permissionStatus = await CheckMapAccessRights();

				await NavigationService.PushAsync<OutagesDetailsPage>(new OutagesDetailsPageModel.ModelParameter
				{
					CurrentOutage = (Outage)selectedOutage, PermissionStatus = permissionStatus
				});
			}
		}

		/// <summary>
		/// Asks the user only when the current status is not Granted, and returns the final status,
		/// which may still be a value other than Granted.
		/// </summary>
		private async Task<PermissionStatus> CheckMapAccessRights()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
			}

			return status;
		}

		public override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			// Clears the selection each time the view appears; the setter raises a change only if
			// an outage was still selected.
			SelectedOutage = null;
		}

		public override async Task LoadData()
		{
			try
			{
				if (!loadingInProgress)
				{
					loadingInProgress = true;

					LastUpdatedDate = DataRepositoryService.DataSyncScheduleRepository.LastTimeSynced(typeof(OutageDataSyncService).Name, "", "");

					// A fresh list is created on each load, so the background task fills a new
					// object rather than appending to the previous result.
					FullOutageList = new List<Outage>();

					// The repositories are read and FullOutageList is filled off the calling
					// thread; filtering and the count texts wait until this task completes.
					await Task.Run(() =>
						{
							// Read before the sort, which ranks an outage in the user's property
							// areas ahead of others with the same LastUpdatedDate. For example, of
							// two outages updated at the same moment, the one whose ServiceArea
							// equals a property Area comes first.
							_accountProperties = DataRepositoryService.AccountRepository.GetAllAccountProperies();

							// Sort the outages by last update, then by whether they affect the user's property areas
							var outages = DataRepositoryService.OutagesRepository
								.GetOutageList().OrderByDescending(outage => outage.LastUpdatedDate)
								.ThenByDescending(outage => _accountProperties.Any(y => y.Area != null && y.Area.Equals(outage.ServiceArea)))
								.ToList();

							if (outages != null)
							{
								foreach (var outage in outages)
								{
									// Each outage is copied into a new Outage with HasSubscribed
									// reset to false, so later toggles act on these copies only.
									FullOutageList.Add(new Outage
									{
										StartDate = outage.StartDate,
										CreatedDate = outage.CreatedDate,
										LastUpdatedDate = outage.LastUpdatedDate,
										CustomerAffected = outage.CustomerAffected,
										OutageId = outage.OutageId,
										EstimatedFixDate = outage.EstimatedFixDate,
										Region = outage.Region,
										ServiceArea = outage.ServiceArea,
										Status = outage.Status,
										DepotName = outage.DepotName,
										DepotContactNumber = outage.DepotContactNumber,
										Type = outage.Type,
										Radius = outage.Radius,
										CenterLatitude = outage.CenterLatitude,
										CenterLongitude = outage.CenterLongitude,
										HasSubscribed = false
									});
								}
							}
						});

					// Runs after the task so that FilteredOutageList and AmountOutageText reflect
					// the complete list.
					ApplySearchToOutages();

					// Example: a count of 0 gives the no-outages text, 1 the singular text, and 3
					// gives "There are 3 known outages".
					if (FullOutageList.Count == 0)
					{
						TotalOutageText = "There are currently no known outages";
					}
					else if (FullOutageList.Count == 1)
					{
						TotalOutageText = "There is 1 known outage";
					}
					else
					{
						TotalOutageText = $"There are {FullOutageList.Count} known outages";
					}
					loadingInProgress = false;
				}
			}
			catch (Exception e)
			{
				// Errors are only logged, and the lists keep whatever state they had reached;
				// clearing the flag lets the next call load again.
				Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
				loadingInProgress = false;
			}
		}

		private void ApplySearchToOutages()
		{
			try
			{
				// Skipped until the first load has created FullOutageList, for example when the
				// constructor restores the toggle.
				if (FullOutageList != null)
				{
					// The property filter applies only while a user is logged in, and it ignores
					// the search text. An outage is kept when its ServiceArea equals the Area of
					// any account property that has an Area.
					if (SelectCurrentPropertyOnly && !SessionInfo.UserInfo.IsLoggedOut)
					{
						FilteredOutageList = FullOutageList.Where(x => _accountProperties.Any(y => y.Area != null && y.Area.Equals(x.ServiceArea))).ToList();
					}
					else
					{						
						// A null or empty search keeps every outage, copied into a new list.
						if (string.IsNullOrEmpty(_searchText))
						{
							FilteredOutageList = FullOutageList.ToList();
						}
						else
						{
							// Case-insensitive substring match on Region or ServiceArea, with
							// empty fields skipped. For example, searching "north" keeps an outage
							// whose Region is "North Coast".
							var filteredRows = FullOutageList
								.Where(outage => (!string.IsNullOrEmpty(outage.Region) && outage.Region.ToLower().Contains(_searchText.ToLower()))
								|| (!string.IsNullOrEmpty(outage.ServiceArea) && outage.ServiceArea.ToLower().Contains(_searchText.ToLower())))
								.ToList();

							FilteredOutageList = filteredRows;
						}
					}

					// Example: 2 of 5 outages matching gives "Showing 2 out of 5".
					AmountOutageText = $"Showing {FilteredOutageList.Count} out of {FullOutageList.Count}";

					// Follows the full list, not the filtered one, so a search that matches
					// nothing still leaves HasOutages true.
					HasOutages = FullOutageList.Count > 0;
				}
			}
			catch (Exception e)
			{
				Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
			}
		}

		async Task Login()
		{
			await NavigationService.PushAsync<StartPage>();
		}
		#endregion
	}
}
