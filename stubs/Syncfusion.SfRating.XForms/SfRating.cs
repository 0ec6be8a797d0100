// Stands in for Syncfusion.SfRating.XForms (SfRating, SfRatingSettings): a star rating.
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    /// <summary>The look of the rating's stars.</summary>
    public class SfRatingSettings : BindableObject
    {
        public static readonly BindableProperty RatedFillProperty = BindableProperty.Create(
            nameof(RatedFill), typeof(Color), typeof(SfRatingSettings), Color.Default);

        public static readonly BindableProperty UnRatedStrokeProperty = BindableProperty.Create(
            nameof(UnRatedStroke), typeof(Color), typeof(SfRatingSettings), Color.Default);

        public static readonly BindableProperty UnRatedStrokeWidthProperty = BindableProperty.Create(
            nameof(UnRatedStrokeWidth), typeof(double), typeof(SfRatingSettings), 1d);

        public Color RatedFill { get => (Color)GetValue(RatedFillProperty); set => SetValue(RatedFillProperty, value); }
        public Color UnRatedStroke { get => (Color)GetValue(UnRatedStrokeProperty); set => SetValue(UnRatedStrokeProperty, value); }
        public double UnRatedStrokeWidth { get => (double)GetValue(UnRatedStrokeWidthProperty); set => SetValue(UnRatedStrokeWidthProperty, value); }
    }

    /// <summary>A row of stars drawn with its RatingSettings; Value is the number of stars chosen.</summary>
    public class SfRating : View
    {
        /// <summary>
        /// Nothing here handles touch, so Value changes only when code or a binding sets it, and
        /// RatingSettings is never read; in Syncfusion's control, tapping a star sets Value and the
        /// settings colour the stars.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public static readonly BindableProperty RatingSettingsProperty = BindableProperty.Create(
            nameof(RatingSettings), typeof(SfRatingSettings), typeof(SfRating), null,
            defaultValueCreator: b => new SfRatingSettings());

        public SfRatingSettings RatingSettings { get => (SfRatingSettings)GetValue(RatingSettingsProperty); set => SetValue(RatingSettingsProperty, value); }
    }
}
