/*
 * Holds one user-entered appliance row for data binding: count, wattage, and daily use as separate
 * hours and minutes. It derives daily watt-hours from those values. Each setter of a value that
 * feeds DailyWh raises PropertyChanged for DailyWh and for itself, then broadcasts
 * ApplianceGroup.DailyWattageChangedMessage so listeners can recompute totals. The hours and
 * minutes setters call each other to carry minutes across the hour boundary and to cap use at 24
 * hours. ApplianceItemSerialisedModel is the flat form that PersistData writes, with use held as
 * one minute count.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.Services;

namespace BralaVik.Helpers
{
	public class ApplianceItem : INotifyPropertyChanged
	{
		double _amount;
		double _wattage;
		double _minutesUsedPerDay;
		double _hoursUsedPerDay;
		bool showDurationPicker = false;
		/// <summary>
		/// This starting text is not derived from the hour and minute fields and is only replaced
		/// when DurationDisplay is assigned.
		/// </summary>
		string durationDisplay = "7 hours and 5 minutes";

		public bool ShowDurationPicker
		{
			get => showDurationPicker;
			set
			{
				if (showDurationPicker == value)
					return;
				
				showDurationPicker = value;
				OnPropertyChanged ();
			}
		}
		
		public string DurationDisplay
		{
			get => durationDisplay;
			set
			{
				if (durationDisplay == value)
					return;

				durationDisplay = value;
				OnPropertyChanged ();
			}
		}

		public ApplianceItem ()
		{
		}

		string title = "";
		public string Title
		{
			set
			{
				if (string.Equals (title, value, StringComparison.Ordinal))
					return;

				title = value;
				OnPropertyChanged ();
			}
			get { return title; }

		}

		public double Amount
		{
			get
			{
				return _amount;
			}
			set
			{
				if (_amount != value)
				{
					_amount = value;
					
					// DailyWh has no setter, so each input raises its change.
					OnPropertyChanged(nameof (DailyWh));
					OnPropertyChanged ();
					
					MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
				}
			}
		}

		public double Wattage
		{
			get
			{
				return _wattage;
			}
			set
			{
				if (_wattage != value)
				{
					_wattage = value;
					OnPropertyChanged(nameof (DailyWh));
					OnPropertyChanged ();
					
					MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
				}
			}
		}

		public double MinutesUsedPerDay
		{
			get
			{
				return _minutesUsedPerDay;
			}
			set
			{
				if (_minutesUsedPerDay != value)
				{
					_minutesUsedPerDay = value;
					OnPropertyChanged(nameof (DailyWh));
					OnPropertyChanged ();

					// At 24 hours or more, minutes cannot rise. One extra minute steps hours back,
					// so 24:00 plus one minute becomes 23:01. A step below zero first becomes 59
					// and then steps hours back, giving 23:59. Zero only notifies.
					if(_hoursUsedPerDay >= 24)
					{
						if (_minutesUsedPerDay < 0)
						{
							_minutesUsedPerDay = 59;
							OnPropertyChanged(nameof (DailyWh));
							OnPropertyChanged ();
						}
						if(_minutesUsedPerDay > 0)
						{
							HoursUsedPerDay -= 1;
							return;
						}
						else
						{
							MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
							return;
						}
					}
					
					// This carries into hours, so 1 h 60 min becomes 2 h 0 min. The hours setter
					// sends the message, or forces minutes to 0 if hours reach 24.
					if (_minutesUsedPerDay >= 60)
					{
						HoursUsedPerDay += 1;
						_minutesUsedPerDay = 0;
						OnPropertyChanged(nameof (DailyWh));
						OnPropertyChanged ();
					}
					else if (_minutesUsedPerDay < 0)
					{
						// This borrows from hours, so stepping below zero at 2 h 0 min gives 1 h
						// 59 min. At 0 hours it gives 0 h 59 min and only notifies.
						_minutesUsedPerDay = 59;
						OnPropertyChanged(nameof (DailyWh));
						OnPropertyChanged ();
						
						if (_hoursUsedPerDay > 0)
							HoursUsedPerDay -= 1;
						else
							MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
					}
					else
						MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
				}
			}
		}

		public double HoursUsedPerDay
		{
			get
			{
				return _hoursUsedPerDay;
			}
			set
			{
				if (_hoursUsedPerDay != value)
				{
					_hoursUsedPerDay = value;
					OnPropertyChanged(nameof (DailyWh));
					OnPropertyChanged ();

					// Reaching 24 hours forces minutes to 0 through their setter, which sends the
					// message itself, so a total above 24 hours is not kept.
					if (_hoursUsedPerDay >= 24)
						MinutesUsedPerDay = 0;
					else
						MessagingCenter.Send ((object) this, ApplianceGroup.DailyWattageChangedMessage);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public double DailyWh
		{
			// Units times watts times hours: 2 × 100 W × (1 + 30 / 60.0) = 300 Wh. The division by
			// 60.0 keeps fractions of an hour.
			get { return Wattage * Amount * (HoursUsedPerDay + MinutesUsedPerDay / 60.0); }
		}

		protected void OnPropertyChanged ([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
	}

	/// <summary>
	/// Flat row written to JSON by PersistData, with hours and minutes combined into
	/// TotalMinutesUsedPerDay.
	/// </summary>
	public class ApplianceItemSerialisedModel
	{
		public double Amount;
		public double Wattage;
		public double TotalMinutesUsedPerDay;
		public string Name;
	}
}
