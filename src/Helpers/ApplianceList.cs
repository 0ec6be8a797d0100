/*
 * Bindable model for one appliance entry in the calculator. It holds display data (title, image,
 * background colour, category), catalogue defaults, selection state, totals, and an optional
 * collection of user-entered ApplianceItem rows. Every setter compares with the stored value and
 * raises PropertyChanged only when it differs, naming the property through CallerMemberName. No
 * property is computed from another here. TotalDailyKwh, PercentOfCategory and HasItems hold
 * whatever was last assigned.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
	public class ApplianceList : INotifyPropertyChanged
	{
		ImageSource image;

		public ImageSource Image
		{
			set
			{
				if (Equals (image, value))
					return;

				image = value;
				OnPropertyChanged ();
			}
			get { return image; }
		}

		string title = "";
		public string Title
		{
			set
			{
				// Ordinal comparison is case-sensitive, so changing only the letter case still
				// raises PropertyChanged.
				if (string.Equals (title, value, StringComparison.Ordinal))
					return;

				title = value;
				OnPropertyChanged ();
			}
			get { return title; }

		}

		ObservableCollection<ApplianceItem> _items;
		/// <summary>
		/// Null means no rows were entered. ApplianceGroup's PersistData, Reset and IsDefaultValues
		/// depend on null being distinct from an empty collection. Replacing the collection raises
		/// PropertyChanged here, while adding rows shows only through the collection's own change
		/// events.
		/// </summary>
		public ObservableCollection<ApplianceItem> Items
		{
			set
			{
				if (Equals (Items, value))
					return;
				
				_items = value;
				OnPropertyChanged ();
			}
			get
			{
				return _items;
			}

		}

		Color _backgroundColor;
		public Color BackgroundColor
		{
			set
			{
				if (_backgroundColor == value)
					return;

				_backgroundColor = value;
				OnPropertyChanged ();
			}
			get { return _backgroundColor; }
		}

		string categoryType = "";
		public string CategoryType
		{
			set
			{
				if (string.Equals (categoryType, value, StringComparison.Ordinal))
					return;

				categoryType = value;
				OnPropertyChanged ();
			}
			get { return categoryType; }
		}

		/// <summary>
		/// HasItems is not updated when Items changes, so it must be set separately.
		/// </summary>
		bool hasItems;
		public bool HasItems
		{
			set
			{
				if (hasItems == value)
					return;

				hasItems = value;
				OnPropertyChanged ();
			}
			get { return hasItems; }
		}

		double percentOfCategory;
		public double PercentOfCategory
		{
			set
			{
				if (percentOfCategory == value)
					return;

				percentOfCategory = value;
				OnPropertyChanged ();
			}
			get { return percentOfCategory; }
		}

		bool isSelected;
		public bool IsSelected
		{
			set
			{
				if (isSelected == value)
					return;

				isSelected = value;
				OnPropertyChanged ();
			}
			get { return isSelected; }
		}

		/// <summary>
		/// This is not summed from Items here. ApplianceGroup.Reset sets it back to 0.
		/// </summary>
		double totalDailyKwh;
		public double TotalDailyKwh
		{
			set
			{
				if (totalDailyKwh == value)
					return;

				totalDailyKwh = value;
				OnPropertyChanged ();
			}
			get { return totalDailyKwh; }
		}

		double defaultWattage;
		public double DefaultWattage
		{
			set
			{
				if (defaultWattage == value)
					return;

				defaultWattage = value;
				OnPropertyChanged ();
			}
			get { return defaultWattage; }
		}

		double defaultMinutesUsedPerDay;
		public double DefaultMinutesUsedPerDay
		{
			set
			{
				if (defaultMinutesUsedPerDay == value)
					return;

				defaultMinutesUsedPerDay = value;
				OnPropertyChanged ();
			}
			get { return defaultMinutesUsedPerDay; }
		}

		double defaultAmount;
		public double DefaultAmount
		{
			set
			{
				if (defaultAmount == value)
					return;

				defaultAmount = value;
				OnPropertyChanged ();
			}
			get { return defaultAmount; }
		}

		/// <summary>
		/// ApplianceGroup fills this with the appliance Id, which also names the image resource.
		/// </summary>
		string applianceKeyString;
		public string ApplianceKeyString
		{
			set
			{
				if (string.Equals (applianceKeyString, value, StringComparison.Ordinal))
					return;

				applianceKeyString = value;
				OnPropertyChanged ();
			}
			get { return applianceKeyString; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ApplianceList ()
		{
		}

		/// <summary>
		/// With no argument, CallerMemberName supplies the name of the calling property.
		/// </summary>
		protected void OnPropertyChanged ([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
	}
}
