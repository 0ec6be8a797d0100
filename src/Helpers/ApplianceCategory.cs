/*
 * Holds one appliance category's display data (title, name, image, background colour, id) and
 * energy figures (percent, total kWh, default percent) as a bindable item. Each setter returns
 * early when the new value equals the stored one; otherwise it stores the value and raises
 * PropertyChanged with that property's name, so bound views refresh only on actual changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
    public class ApplianceCategory : INotifyPropertyChanged
    {
        private string _title;
        private string _name;
        private ImageSource _image;
        private Color _bgColor;
        private string _applianceCategoryId;
        private double _energyPercent;
        private double _totalKwh;
        private int _defaultEnergyPercent;
        public string Title { get => _title; set { if (_title == value) { return; } _title = value; OnPropertyChanged(); } }
        public string Name { get => _name; set { if (_name == value) { return; } _name = value; OnPropertyChanged(); } }
        /// <summary>
        /// The static Equals accepts a null on either side, so clearing the image to null raises
        /// exactly one notification.
        /// </summary>
        public ImageSource Image { get => _image; set { if (Equals(_image, value)) { return; } _image = value; OnPropertyChanged(); } }
        

        public Color BackgroundColor { get => _bgColor; set { if(value == _bgColor) { return; } _bgColor = value; OnPropertyChanged(); } }

        public string Id { get => _applianceCategoryId; set { if (_applianceCategoryId == value) { return; } _applianceCategoryId = value; OnPropertyChanged(); } }

        /// <summary>
        /// Uses == on doubles, so assigning NaN again still raises a notification, because NaN
        /// never equals itself.
        /// </summary>
        public double EnergyPercent { get => _energyPercent; set { if (value == _energyPercent) { return; } _energyPercent = value; OnPropertyChanged(); } }

        public double TotalKwh { get => _totalKwh; set { if (value == _totalKwh) { return; } _totalKwh = value; OnPropertyChanged(); } }

        public int DefaultEnergyPercent { get => _defaultEnergyPercent; set { if(_defaultEnergyPercent == value) { return; } _defaultEnergyPercent = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling setter's name, for example "TotalKwh"; with no
            // subscribers the null-conditional raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
