/*
 * Wraps an SfPicker in a content view. A button click toggles the picker and preselects the
 * current month name and year, and the OK button closes it. A bindable ShowPicker flag is exposed
 * alongside.
 */
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    public partial class MonthYearPicker : ContentView
    {
        /// <summary>
        /// Defaults to false and binds two-way.
        /// </summary>
        public static readonly BindableProperty ShowPickerProperty = BindableProperty.Create(
            nameof(ShowPicker), typeof(bool), typeof(MonthYearPicker), false, BindingMode.TwoWay);

        public bool ShowPicker
        {
            get
            {
                return (bool)GetValue(ShowPickerProperty);
            }
            set
            {
                // Equal values return early, so nothing is stored or raised.
                if (value == ShowPicker)
                    return;

                SetValue(ShowPickerProperty, value);
                OnPropertyChanged(nameof(ShowPicker));
            }
        }
        public MonthYearPicker()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            // A second click closes an open picker, but the selection below is reset either way.
            this.picker.IsOpen = !this.picker.IsOpen;

            ObservableCollection<object> months = new ObservableCollection<object>();
            // The fixed en-US culture gives English month names, e.g. "June" for month 6, whatever
            // the device culture.
            var info = new CultureInfo("en-US");
            months.Add(info.DateTimeFormat.GetMonthName(DateTime.Now.Month));
            months.Add(DateTime.Now.Year.ToString());

            this.picker.SelectedItem = months;
        }

        void Picker_OkButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // Only an open picker is closed.
            if (this.picker.IsOpen)
            {
                this.picker.IsOpen = false;
            }
        }

        /// <summary>
        /// Each item's text is followed by a space, e.g. items "June" and "10" give "June 10 ", and
        /// a null item adds only the space.
        /// </summary>
        string GetSelectedItems(System.Collections.ICollection collection)
        {
            string actualText = string.Empty;
            int i = 0;

            foreach (var item in collection)
            {
                actualText += ((item != null) ? item.ToString() : null);
                actualText += " ";
                i++;
            }

            return actualText;
        }
    }
}
