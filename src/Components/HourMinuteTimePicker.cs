/*
 * Builds a two-column picker for hours and minutes. The constructor creates all four collections
 * before filling them, because PopulateTimeCollection adds to each. It then points ItemsSource at
 * Time, whose two entries are the Hour and Minute column collections, and Headers supplies the
 * column titles.
 */
using System.Collections.ObjectModel;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class HourMinuteTimePicker : SfPicker
    {
        ObservableCollection<object> time;
        public ObservableCollection<object> Minute;
        public ObservableCollection<object> Hour;
        ObservableCollection<string> headers;

        public ObservableCollection<object> Time
		{
			get { return time; }
			set
			{
				// object.Equals compares these collections by reference, so assigning a different
				// collection with the same contents still raises the notification.
				if (object.Equals(Time, value))
					return;
				time = value;
				OnPropertyChanged("Time");
			}
		}
        
		public ObservableCollection<string> Headers
		{
			get { return headers; }
			set
			{
				if (object.Equals(Headers, value))
					return;
				headers = value;
				OnPropertyChanged("Headers");
			}
		}


		public HourMinuteTimePicker()
        {
            Time = new ObservableCollection<object>();
			Hour = new ObservableCollection<object>();
			Minute = new ObservableCollection<object>();
			Headers = new ObservableCollection<string>();
			PopulateTimeCollection();
			ItemsSource = Time;
		}
		
        void PopulateTimeCollection()
            {
			// Hours run from 1 to 24 as unpadded strings, giving 24 entries.
			for (int hour = 1; hour <= 24; hour++)
			{
				Hour.Add(hour.ToString());
			}

			for (int min = 0; min < 60; min++)
			{
				// Minutes below 10 get a leading zero, so 5 becomes "05" and the column holds "00"
				// through "59".
				if (min < 10)
				{
					Minute.Add("0" + min.ToString());
				}
				else
				{
					Minute.Add(min.ToString());
				}
				
			}

			Time.Add(Hour);
			Time.Add(Minute);
			Headers.Add("Hour");
			Headers.Add("Minute");
			ColumnHeaderText = Headers;
			ShowColumnHeader = true;
			ShowHeader = true;
		}
    }
}
