/*
 * Extends ProgressBar with two bindable properties: a bar colour and a double named YScale, both
 * one-way, defaulting to the default Color and 0.0. Neither value is read in this class, so
 * whatever renders the bar must consume them.
 */
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class ColorProgressBar : ProgressBar
    {
        public static BindableProperty BarColorProperty = BindableProperty.Create("BarColor", typeof(Color), typeof(ColorProgressBar), default(Color), BindingMode.OneWay);
        /// <summary>
        /// Registered under the name BarHeightProperty, which differs from the YScale accessor
        /// below.
        /// </summary>
        public static BindableProperty YScaleProperty = BindableProperty.Create("BarHeightProperty", typeof(double), typeof(ColorProgressBar), 0.0, BindingMode.OneWay);


        public Xamarin.Forms.Color BarColor
        {
            get { return (Xamarin.Forms.Color)GetValue(BarColorProperty); }
            set
            {
                if (BarColor == value) return;
                SetValue(BarColorProperty, value);
                OnPropertyChanged(nameof(BarColor));
            }
        }

        public double YScale
        {
            get { return (double)GetValue(YScaleProperty); }
            set
            {
                // Equal values return early, so neither the store nor the change notification
                // happens.
                if (YScale == value) return;
                SetValue(YScaleProperty, value);
                OnPropertyChanged(nameof(YScale));
            }
        }

        public ColorProgressBar()
        {

        }

    }
}
