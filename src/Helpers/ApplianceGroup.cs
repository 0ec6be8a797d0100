/*
 * Builds one ApplianceList entry per appliance returned by the appliance repository. It also saves
 * and restores the user's ApplianceItem rows as JSON in the application's Properties dictionary.
 * PersistData writes one inner list per GroupList entry, or null for an entry with no Items, so
 * positions in the saved list match positions in GroupList. LoadPersistentData uses those
 * positions to index GroupList directly, so the repository must return the same appliances in the
 * same order as when the data was saved. Reset and IsDefaultValues both treat a null Items
 * collection as the untouched state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Plugin.FirebaseAnalytics;
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.PageModels;
using Debug = System.Diagnostics.Debug;

namespace BralaVik.Helpers
{
	public class ApplianceGroup : BasePageModel
	{
		/// <summary>
		/// ApplianceItem sends this message name through MessagingCenter whenever a value that
		/// feeds its daily watt-hours changes.
		/// </summary>
		public static string DailyWattageChangedMessage = "DailyWattageChangedMessage";

		private ObservableCollection<ApplianceList> _groupList =
			new ObservableCollection<ApplianceList> ();

		public ObservableCollection<ApplianceList> GroupList
		{
			set
			{
				// Assigning the instance already held raises no PropertyChanged.
				if (Equals (GroupList, value))
					return;

				_groupList = value;
				OnPropertyChanged ();
			}

			get
			{
				return _groupList;
			}
		}

		private ApplianceCategories _applianceCategories = new ApplianceCategories ();

		public ApplianceCategories ApplianceCategories
		{
			set
			{
				if (Equals (_applianceCategories, value))
					return;

				_applianceCategories = value;
				OnPropertyChanged ();
			}

			get
			{
				return _applianceCategories;
			}
		}

		public ApplianceGroup () : base (NavPageNames.ApplianceCalculator)
		{
			// GroupList takes the order the repository returns, and saved data is matched back to
			// entries by that position alone.
			var allAppliances = DataRepositoryService.ApplianceRepository.GetAppliances ();
			foreach (var appliance in allAppliances)
			{
				// The image resource name is built from the lower-cased Id, so an Id of "Fridge"
				// loads the resource ending in "fridge.png".
				var listItem = new ApplianceList
				{
					Title = appliance.Name,
					CategoryType = appliance.CategoryType,
					DefaultAmount = appliance.DefaultAmount,
					DefaultWattage = appliance.DefaultWattage,
					DefaultMinutesUsedPerDay = appliance.DefaultMinutesUsedPerDay,
					ApplianceKeyString = appliance.Id,

					BackgroundColor = ApplianceCategories.GetBackgroundColor (appliance.CategoryType),
					Image = ImageSource.FromResource ("BralaVik.Images.ApplianceList." + appliance.Id.ToLower () + ".png"),
				};
				GroupList.Add (listItem);
			}
		}

		// Store selections as a json value in user preferences
		public void PersistData ()
		{
			// The outer list gets exactly one slot per GroupList entry, so it can be replayed by
			// index.
			var list = new List<List<ApplianceItemSerialisedModel>> ();

			foreach (var applianceGroup in GroupList)
			{
				if (applianceGroup.Items != null)
				{
					var group = new List<ApplianceItemSerialisedModel> ();
					list.Add (group);
					
					foreach (var applianceItem in applianceGroup.Items)
					{
						// Hours and minutes are folded into one minute count, so 2 hours 15
						// minutes is stored as 15 + 2 * 60 = 135.
						group.Add (new ApplianceItemSerialisedModel
						{
							Amount = applianceItem.Amount,
							TotalMinutesUsedPerDay = applianceItem.MinutesUsedPerDay +
							                         applianceItem.HoursUsedPerDay * 60,
							Wattage = applianceItem.Wattage,
							Name = applianceItem.Title,
						});
					}
				}
				else
				{
					// This null placeholder keeps later positions aligned, and LoadPersistentData
					// skips it, leaving that entry's Items null.
					list.Add (null);
				}
			}

			var jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject (list);
			
			// Overwrites the existing key or adds it on first save, because Add would throw on a
			// key already present.
			if (Application.Current.Properties.ContainsKey (AppDataPersistenceKeys
				.ApplianceCalculatorData.ToString ()))
			{
				Application.Current.Properties[AppDataPersistenceKeys.ApplianceCalculatorData.ToString ()]
					= jsonValue;
			}
			else
			{
				Application.Current.Properties.Add (AppDataPersistenceKeys.ApplianceCalculatorData
					.ToString (), jsonValue);
			}

			// The save is not awaited, so this method returns before the write completes.
			Application.Current.SavePropertiesAsync ();
		}

		public void LoadPersistentData ()
		{
			if (Application.Current.Properties.ContainsKey (AppDataPersistenceKeys.ApplianceCalculatorData.ToString ()))
			{
				var list = Newtonsoft.Json.JsonConvert
					.DeserializeObject<List<List<ApplianceItemSerialisedModel>>> (
						Application.Current.Properties[AppDataPersistenceKeys.ApplianceCalculatorData.ToString ()]
							as string);
				// The loop runs over the saved count and indexes GroupList with the same i, so
				// GroupList must have at least that many entries.
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] != null)
					{
						// Any rows already present for this entry are replaced, not merged.
						GroupList[i].Items = new ObservableCollection<ApplianceItem> ();
					
						for (int j = 0; j < list[i].Count; j++)
						{
							// This reverses the fold, so 135 gives 135 % 60 = 15 minutes and
							// (int)(135 / 60) = 2 hours. Minutes are set while hours are still 0,
							// so a value from 0 to 59 passes through the MinutesUsedPerDay setter
							// without carrying into hours.
							var applianceItem = new ApplianceItem
							{
								Amount = list[i][j].Amount,
								MinutesUsedPerDay = list[i][j].TotalMinutesUsedPerDay % 60,
								HoursUsedPerDay = (int) (list[i][j].TotalMinutesUsedPerDay / 60),
								Wattage = list[i][j].Wattage,
								Title = list[i][j].Name,
							};

							GroupList[i].Items.Add (applianceItem);
						}
					}
				}
			}
		}

		public void Reset ()
		{
			foreach (var group in GroupList)
			{
				// Setting Items to null, rather than emptying it, returns the entry to the state
				// that IsDefaultValues and PersistData treat as untouched.
				group.Items = null;
				group.TotalDailyKwh = 0;
				group.PercentOfCategory = 0;
			}
		}

		public bool IsDefaultValues ()
		{
			foreach (var group in GroupList)
			{
				// Any non-null Items collection counts as a change, even an empty one.
				if (group.Items != null) return false;
			}

			return true;
		}
	}
}
