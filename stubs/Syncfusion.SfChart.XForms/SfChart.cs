// Stands in for Syncfusion.SfChart.XForms (SfChart and its series, axes, styles, legend, behaviours and annotations).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum LabelPlacement { OnTicks, BetweenTicks }
    public enum AxisLabelsIntersectAction { None, Hide, MultipleRows, Wrap }
    public enum ZoomMode { X, Y, XY }
    public enum ChartColorPalette { Metro, TomotoSpectrum, Custom }
    public enum ChartLegendIcon { SeriesType, Rectangle, Circle }
    public enum ChartOrientation { Horizontal, Vertical }
    public enum ChartLegendOverflowMode { Scroll, Wrap }
    public enum LegendPlacement { Top, Bottom, Left, Right }

    /// <summary>
    /// Base of the chart's parts: each hands its binding context on to the parts it holds, so
    /// bindings set on nested parts resolve against the chart's context.
    /// </summary>
    public abstract class ChartElement : BindableObject
    {
        internal static BindableProperty Create<TOwner>(string name, Type type, object defaultValue = null,
            BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
        {
            return BindableProperty.Create(name, type, typeof(TOwner), defaultValue, mode,
                propertyChanged: (b, o, n) =>
                {
                    if (n is BindableObject)
                    {
                        ControlSupport.Inherit(b, n);
                    }
                    changed?.Invoke(b, o, n);
                });
        }

        /// <summary>The parts this element holds.</summary>
        protected virtual IEnumerable<object> Parts => Array.Empty<object>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var part in Parts)
            {
                ControlSupport.Inherit(this, part);
            }
        }

        internal T Get<T>(BindableProperty property) => (T)GetValue(property);
    }

    /// <summary>Text look shared by the label and title styles.</summary>
    public class ChartLabelStyle : ChartElement
    {
        public static readonly BindableProperty TextColorProperty = Create<ChartLabelStyle>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Create<ChartLabelStyle>(nameof(FontSize), typeof(double), -1d);
        public static readonly BindableProperty FontProperty = Create<ChartLabelStyle>(nameof(Font), typeof(Font), default(Font));

        public Color TextColor { get => Get<Color>(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => Get<double>(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Font Font { get => Get<Font>(FontProperty); set => SetValue(FontProperty, value); }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle
    {
    }

    public class ChartLegendLabelStyle : ChartLabelStyle
    {
    }

    public class DataMarkerLabelStyle : ChartLabelStyle
    {
        public static readonly BindableProperty LabelFormatProperty = Create<DataMarkerLabelStyle>(nameof(LabelFormat), typeof(string));

        public string LabelFormat { get => Get<string>(LabelFormatProperty); set => SetValue(LabelFormatProperty, value); }
    }

    public class ChartAxisTitle : ChartLabelStyle
    {
        public static readonly BindableProperty TextProperty = Create<ChartAxisTitle>(nameof(Text), typeof(string));

        public string Text { get => Get<string>(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class ChartTitle : ChartLabelStyle
    {
        public static readonly BindableProperty TextProperty = Create<ChartTitle>(nameof(Text), typeof(string));

        public string Text { get => Get<string>(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class ChartLineStyle : ChartElement
    {
        public static readonly BindableProperty StrokeColorProperty = Create<ChartLineStyle>(nameof(StrokeColor), typeof(Color), Color.Default);

        public Color StrokeColor { get => Get<Color>(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
    }

    public class ChartAxisTickStyle : ChartLineStyle
    {
    }

    /// <summary>An axis of the chart with the look of its labels, lines and ticks.</summary>
    public abstract class ChartAxis : ChartElement
    {
        public static readonly BindableProperty TitleProperty = Create<ChartAxis>(nameof(Title), typeof(ChartAxisTitle));
        public static readonly BindableProperty LabelStyleProperty = Create<ChartAxis>(nameof(LabelStyle), typeof(ChartAxisLabelStyle));
        public static readonly BindableProperty MajorGridLineStyleProperty = Create<ChartAxis>(nameof(MajorGridLineStyle), typeof(ChartLineStyle));
        public static readonly BindableProperty AxisLineStyleProperty = Create<ChartAxis>(nameof(AxisLineStyle), typeof(ChartLineStyle));
        public static readonly BindableProperty MajorTickStyleProperty = Create<ChartAxis>(nameof(MajorTickStyle), typeof(ChartAxisTickStyle));
        public static readonly BindableProperty LabelRotationAngleProperty = Create<ChartAxis>(nameof(LabelRotationAngle), typeof(double), 0d);
        public static readonly BindableProperty LabelsIntersectActionProperty = Create<ChartAxis>(nameof(LabelsIntersectAction), typeof(AxisLabelsIntersectAction), AxisLabelsIntersectAction.Hide);

        public ChartAxisTitle Title { get => Get<ChartAxisTitle>(TitleProperty); set => SetValue(TitleProperty, value); }
        public ChartAxisLabelStyle LabelStyle { get => Get<ChartAxisLabelStyle>(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }
        public ChartLineStyle MajorGridLineStyle { get => Get<ChartLineStyle>(MajorGridLineStyleProperty); set => SetValue(MajorGridLineStyleProperty, value); }
        public ChartLineStyle AxisLineStyle { get => Get<ChartLineStyle>(AxisLineStyleProperty); set => SetValue(AxisLineStyleProperty, value); }
        public ChartAxisTickStyle MajorTickStyle { get => Get<ChartAxisTickStyle>(MajorTickStyleProperty); set => SetValue(MajorTickStyleProperty, value); }
        public double LabelRotationAngle { get => Get<double>(LabelRotationAngleProperty); set => SetValue(LabelRotationAngleProperty, value); }
        public AxisLabelsIntersectAction LabelsIntersectAction { get => Get<AxisLabelsIntersectAction>(LabelsIntersectActionProperty); set => SetValue(LabelsIntersectActionProperty, value); }

        protected override IEnumerable<object> Parts => new object[] { Title, LabelStyle, MajorGridLineStyle, AxisLineStyle, MajorTickStyle };
    }

    /// <summary>An axis of categories: one label per data point.</summary>
    public class CategoryAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty = Create<CategoryAxis>(nameof(Interval), typeof(double), double.NaN);
        public static readonly BindableProperty LabelPlacementProperty = Create<CategoryAxis>(nameof(LabelPlacement), typeof(LabelPlacement), LabelPlacement.OnTicks);

        public double Interval { get => Get<double>(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public LabelPlacement LabelPlacement { get => Get<LabelPlacement>(LabelPlacementProperty); set => SetValue(LabelPlacementProperty, value); }
    }

    /// <summary>A numeric axis; a null Maximum means the range follows the data.</summary>
    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty = Create<NumericalAxis>(nameof(Interval), typeof(double), double.NaN);
        public static readonly BindableProperty MaximumProperty = Create<NumericalAxis>(nameof(Maximum), typeof(double?));

        public double Interval { get => Get<double>(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public double? Maximum { get => Get<double?>(MaximumProperty); set => SetValue(MaximumProperty, value); }
    }

    /// <summary>Colours for the segments or series; a Custom palette takes CustomBrushes.</summary>
    public class ChartColorModel : ChartElement
    {
        public static readonly BindableProperty PaletteProperty = Create<ChartColorModel>(nameof(Palette), typeof(ChartColorPalette), ChartColorPalette.Metro);
        public static readonly BindableProperty CustomBrushesProperty = BindableProperty.Create(nameof(CustomBrushes), typeof(ChartColorCollection), typeof(ChartColorModel),
            defaultValueCreator: b => new ChartColorCollection());

        public ChartColorPalette Palette { get => Get<ChartColorPalette>(PaletteProperty); set => SetValue(PaletteProperty, value); }
        public ChartColorCollection CustomBrushes { get => Get<ChartColorCollection>(CustomBrushesProperty); set => SetValue(CustomBrushesProperty, value); }
    }

    /// <summary>A list of colours, taken in order.</summary>
    public class ChartColorCollection : ObservableCollection<Color>
    {
    }

    public class ChartDataMarker : ChartElement
    {
        public static readonly BindableProperty ShowLabelProperty = Create<ChartDataMarker>(nameof(ShowLabel), typeof(bool), false);
        public static readonly BindableProperty LabelStyleProperty = Create<ChartDataMarker>(nameof(LabelStyle), typeof(DataMarkerLabelStyle));

        public bool ShowLabel { get => Get<bool>(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }
        public DataMarkerLabelStyle LabelStyle { get => Get<DataMarkerLabelStyle>(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        protected override IEnumerable<object> Parts => new object[] { LabelStyle };
    }

    public class ChartLegend : ChartElement
    {
        public static readonly BindableProperty IconHeightProperty = Create<ChartLegend>(nameof(IconHeight), typeof(double), 12d);
        public static readonly BindableProperty IconWidthProperty = Create<ChartLegend>(nameof(IconWidth), typeof(double), 12d);
        public static readonly BindableProperty OrientationProperty = Create<ChartLegend>(nameof(Orientation), typeof(ChartOrientation), ChartOrientation.Horizontal);
        public static readonly BindableProperty OverflowModeProperty = Create<ChartLegend>(nameof(OverflowMode), typeof(ChartLegendOverflowMode), ChartLegendOverflowMode.Scroll);
        public static readonly BindableProperty DockPositionProperty = Create<ChartLegend>(nameof(DockPosition), typeof(LegendPlacement), LegendPlacement.Top);
        public static readonly BindableProperty MaxWidthProperty = Create<ChartLegend>(nameof(MaxWidth), typeof(double), double.NaN);
        public static readonly BindableProperty LabelStyleProperty = Create<ChartLegend>(nameof(LabelStyle), typeof(ChartLegendLabelStyle));

        public double IconHeight { get => Get<double>(IconHeightProperty); set => SetValue(IconHeightProperty, value); }
        public double IconWidth { get => Get<double>(IconWidthProperty); set => SetValue(IconWidthProperty, value); }
        public ChartOrientation Orientation { get => Get<ChartOrientation>(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ChartLegendOverflowMode OverflowMode { get => Get<ChartLegendOverflowMode>(OverflowModeProperty); set => SetValue(OverflowModeProperty, value); }
        public LegendPlacement DockPosition { get => Get<LegendPlacement>(DockPositionProperty); set => SetValue(DockPositionProperty, value); }
        public double MaxWidth { get => Get<double>(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public ChartLegendLabelStyle LabelStyle { get => Get<ChartLegendLabelStyle>(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        protected override IEnumerable<object> Parts => new object[] { LabelStyle };
    }

    public abstract class ChartBehavior : ChartElement
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public static readonly BindableProperty EnableZoomingProperty = Create<ChartZoomPanBehavior>(nameof(EnableZooming), typeof(bool), true);
        public static readonly BindableProperty ZoomModeProperty = Create<ChartZoomPanBehavior>(nameof(ZoomMode), typeof(ZoomMode), ZoomMode.XY);
        public static readonly BindableProperty EnableDoubleTapProperty = Create<ChartZoomPanBehavior>(nameof(EnableDoubleTap), typeof(bool), true);

        public bool EnableZooming { get => Get<bool>(EnableZoomingProperty); set => SetValue(EnableZoomingProperty, value); }
        public ZoomMode ZoomMode { get => Get<ZoomMode>(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }
        public bool EnableDoubleTap { get => Get<bool>(EnableDoubleTapProperty); set => SetValue(EnableDoubleTapProperty, value); }
    }

    public abstract class ChartAnnotation : ChartElement
    {
        public static readonly BindableProperty IsVisibleProperty = Create<ChartAnnotation>(nameof(IsVisible), typeof(bool), true);

        public bool IsVisible { get => Get<bool>(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    }

    /// <summary>A horizontal line across the chart at Y1.</summary>
    public class HorizontalLineAnnotation : ChartAnnotation
    {
        public static readonly BindableProperty Y1Property = Create<HorizontalLineAnnotation>(nameof(Y1), typeof(double), 0d);
        public static readonly BindableProperty StrokeColorProperty = Create<HorizontalLineAnnotation>(nameof(StrokeColor), typeof(Color), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = Create<HorizontalLineAnnotation>(nameof(StrokeWidth), typeof(double), 1d);

        public double Y1 { get => Get<double>(Y1Property); set => SetValue(Y1Property, value); }
        public Color StrokeColor { get => Get<Color>(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public double StrokeWidth { get => Get<double>(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
    }

    /// <summary>
    /// A series of data points: each item of ItemsSource is one point, its X value read from the
    /// XBindingPath property and its Y value from the YBindingPath property.
    /// </summary>
    public abstract class ChartSeries : ChartElement
    {
        public static readonly BindableProperty ItemsSourceProperty = Create<ChartSeries>(nameof(ItemsSource), typeof(IEnumerable));
        public static readonly BindableProperty XBindingPathProperty = Create<ChartSeries>(nameof(XBindingPath), typeof(string));
        public static readonly BindableProperty YBindingPathProperty = Create<ChartSeries>(nameof(YBindingPath), typeof(string));
        public static readonly BindableProperty ColorProperty = Create<ChartSeries>(nameof(Color), typeof(Color), Color.Default);
        public static readonly BindableProperty SelectedDataPointColorProperty = Create<ChartSeries>(nameof(SelectedDataPointColor), typeof(Color), Color.Default);
        public static readonly BindableProperty EnableAnimationProperty = Create<ChartSeries>(nameof(EnableAnimation), typeof(bool), false);
        public static readonly BindableProperty AnimationDurationProperty = Create<ChartSeries>(nameof(AnimationDuration), typeof(double), 1d);
        public static readonly BindableProperty EnableDataPointSelectionProperty = Create<ChartSeries>(nameof(EnableDataPointSelection), typeof(bool), false);
        public static readonly BindableProperty ListenPropertyChangeProperty = Create<ChartSeries>(nameof(ListenPropertyChange), typeof(bool), false);
        public static readonly BindableProperty LegendIconProperty = Create<ChartSeries>(nameof(LegendIcon), typeof(ChartLegendIcon), ChartLegendIcon.SeriesType);
        public static readonly BindableProperty DataMarkerProperty = Create<ChartSeries>(nameof(DataMarker), typeof(ChartDataMarker));
        public static readonly BindableProperty ColorModelProperty = Create<ChartSeries>(nameof(ColorModel), typeof(ChartColorModel));
        public static readonly BindableProperty SelectedDataPointIndexProperty = Create<ChartSeries>(nameof(SelectedDataPointIndex), typeof(int), -1, BindingMode.OneWay,
            (b, o, n) => ((ChartSeries)b).Chart?.RaiseSelectionChanged((int)n, (int)o));

        public IEnumerable ItemsSource { get => Get<IEnumerable>(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get => Get<string>(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
        public string YBindingPath { get => Get<string>(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }
        public Color Color { get => Get<Color>(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color SelectedDataPointColor { get => Get<Color>(SelectedDataPointColorProperty); set => SetValue(SelectedDataPointColorProperty, value); }
        public bool EnableAnimation { get => Get<bool>(EnableAnimationProperty); set => SetValue(EnableAnimationProperty, value); }
        public double AnimationDuration { get => Get<double>(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
        public bool EnableDataPointSelection { get => Get<bool>(EnableDataPointSelectionProperty); set => SetValue(EnableDataPointSelectionProperty, value); }
        public bool ListenPropertyChange { get => Get<bool>(ListenPropertyChangeProperty); set => SetValue(ListenPropertyChangeProperty, value); }
        public ChartLegendIcon LegendIcon { get => Get<ChartLegendIcon>(LegendIconProperty); set => SetValue(LegendIconProperty, value); }
        public ChartDataMarker DataMarker { get => Get<ChartDataMarker>(DataMarkerProperty); set => SetValue(DataMarkerProperty, value); }
        public ChartColorModel ColorModel { get => Get<ChartColorModel>(ColorModelProperty); set => SetValue(ColorModelProperty, value); }

        /// <summary>The selected data point, -1 for none. A change raises the chart's SelectionChanged.</summary>
        public int SelectedDataPointIndex { get => Get<int>(SelectedDataPointIndexProperty); set => SetValue(SelectedDataPointIndexProperty, value); }

        /// <summary>The chart that holds this series.</summary>
        public SfChart Chart { get; internal set; }

        /// <summary>
        /// What a touch on data point <paramref name="index"/> does (the platform view's part):
        /// with selection on, it selects the point, or deselects it if it was selected.
        /// </summary>
        public virtual void TapDataPoint(int index)
        {
            // A selection here happens only when something calls this method to stand for a touch.
            // Syncfusion's chart selects data points from the platform's own touch handling.
            if (EnableDataPointSelection)
            {
                SelectedDataPointIndex = SelectedDataPointIndex == index ? -1 : index;
            }
        }

        protected override IEnumerable<object> Parts => new object[] { DataMarker, ColorModel };
    }

    public class ColumnSeries : ChartSeries
    {
        public static readonly BindableProperty WidthProperty = Create<ColumnSeries>(nameof(Width), typeof(double), 0.8d);

        /// <summary>The share of its slot a column takes.</summary>
        public double Width { get => Get<double>(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    /// <summary>A doughnut: one segment per data point, with a view in its centre.</summary>
    public class DoughnutSeries : ChartSeries
    {
        public static readonly BindableProperty ExplodeIndexProperty = Create<DoughnutSeries>(nameof(ExplodeIndex), typeof(int), -1);
        public static readonly BindableProperty ExplodeOnTouchProperty = Create<DoughnutSeries>(nameof(ExplodeOnTouch), typeof(bool), false);
        public static readonly BindableProperty StrokeColorProperty = Create<DoughnutSeries>(nameof(StrokeColor), typeof(Color), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = Create<DoughnutSeries>(nameof(StrokeWidth), typeof(double), 0d);
        public static readonly BindableProperty CircularCoefficientProperty = Create<DoughnutSeries>(nameof(CircularCoefficient), typeof(double), 0.8d);
        public static readonly BindableProperty DoughnutCoefficientProperty = Create<DoughnutSeries>(nameof(DoughnutCoefficient), typeof(double), 0.8d);
        public static readonly BindableProperty CenterViewProperty = Create<DoughnutSeries>(nameof(CenterView), typeof(View));

        /// <summary>The segment pulled out of the doughnut, -1 for none.</summary>
        public int ExplodeIndex { get => Get<int>(ExplodeIndexProperty); set => SetValue(ExplodeIndexProperty, value); }
        public bool ExplodeOnTouch { get => Get<bool>(ExplodeOnTouchProperty); set => SetValue(ExplodeOnTouchProperty, value); }
        public Color StrokeColor { get => Get<Color>(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public double StrokeWidth { get => Get<double>(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public double CircularCoefficient { get => Get<double>(CircularCoefficientProperty); set => SetValue(CircularCoefficientProperty, value); }
        public double DoughnutCoefficient { get => Get<double>(DoughnutCoefficientProperty); set => SetValue(DoughnutCoefficientProperty, value); }
        public View CenterView { get => Get<View>(CenterViewProperty); set => SetValue(CenterViewProperty, value); }

        /// <summary>A touch also explodes the touched segment when ExplodeOnTouch is set.</summary>
        public override void TapDataPoint(int index)
        {
            base.TapDataPoint(index);
            if (ExplodeOnTouch)
            {
                ExplodeIndex = index;
            }
        }

        protected override IEnumerable<object> Parts => new object[] { DataMarker, ColorModel, CenterView };
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class ChartAnnotationCollection : ObservableCollection<ChartAnnotation>
    {
    }

    /// <summary>What a data point selection changed: the new and the previous index (-1 for none).</summary>
    public class ChartSelectionEventArgs : EventArgs
    {
        public int SelectedDataPointIndex { get; internal set; }
        public int PreviousSelectedIndex { get; internal set; }
    }

    /// <summary>
    /// A chart: its series (the content), axes, title, legend, colours, behaviours and
    /// annotations, all bound against the chart's binding context. A change of a series'
    /// selected data point raises SelectionChanged.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public class SfChart : View
    {
        public static readonly BindableProperty TitleProperty = Part(nameof(Title), typeof(ChartTitle));
        public static readonly BindableProperty PrimaryAxisProperty = Part(nameof(PrimaryAxis), typeof(ChartAxis));
        public static readonly BindableProperty SecondaryAxisProperty = Part(nameof(SecondaryAxis), typeof(ChartAxis));
        public static readonly BindableProperty ColorModelProperty = Part(nameof(ColorModel), typeof(ChartColorModel));
        public static readonly BindableProperty LegendProperty = Part(nameof(Legend), typeof(ChartLegend));
        public static readonly BindableProperty SideBySideSeriesPlacementProperty = BindableProperty.Create(nameof(SideBySideSeriesPlacement), typeof(bool), typeof(SfChart), true);
        public static readonly BindableProperty ChartPaddingProperty = BindableProperty.Create(nameof(ChartPadding), typeof(Thickness), typeof(SfChart), default(Thickness));

        static BindableProperty Part(string name, Type type) => BindableProperty.Create(name, type, typeof(SfChart), null,
            propertyChanged: (b, o, n) => ControlSupport.Inherit(b, n));

        /// <summary>
        /// No code in this stub draws anything: the series, axes, legend and annotations are only
        /// stored and bound. Syncfusion's SfChart renders all of them.
        /// </summary>
        public SfChart()
        {
            Series = new ChartSeriesCollection();
            ChartBehaviors = new ChartBehaviorCollection();
            ChartAnnotations = new ChartAnnotationCollection();
            Series.CollectionChanged += OnSeriesChanged;
            ChartBehaviors.CollectionChanged += OnPartsChanged;
            ChartAnnotations.CollectionChanged += OnPartsChanged;
        }

        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;

        public ChartSeriesCollection Series { get; }
        public ChartBehaviorCollection ChartBehaviors { get; }
        public ChartAnnotationCollection ChartAnnotations { get; }

        public ChartTitle Title { get => (ChartTitle)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }
        public ChartAxis SecondaryAxis { get => (ChartAxis)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }
        public ChartColorModel ColorModel { get => (ChartColorModel)GetValue(ColorModelProperty); set => SetValue(ColorModelProperty, value); }
        public ChartLegend Legend { get => (ChartLegend)GetValue(LegendProperty); set => SetValue(LegendProperty, value); }
        public bool SideBySideSeriesPlacement { get => (bool)GetValue(SideBySideSeriesPlacementProperty); set => SetValue(SideBySideSeriesPlacementProperty, value); }
        public Thickness ChartPadding { get => (Thickness)GetValue(ChartPaddingProperty); set => SetValue(ChartPaddingProperty, value); }

        internal void RaiseSelectionChanged(int index, int previous)
        {
            // Only the two indices are filled in. Syncfusion's selection arguments also name the
            // selected series and the previously selected series.
            SelectionChanged?.Invoke(this, new ChartSelectionEventArgs { SelectedDataPointIndex = index, PreviousSelectedIndex = previous });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var part in new object[] { Title, PrimaryAxis, SecondaryAxis, ColorModel, Legend, Series, ChartBehaviors, ChartAnnotations })
            {
                ControlSupport.Inherit(this, part);
            }
        }

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartSeries series in e.OldItems)
                {
                    series.Chart = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartSeries series in e.NewItems)
                {
                    series.Chart = this;
                }
            }
            OnPartsChanged(sender, e);
        }

        void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ControlSupport.Inherit(this, e.NewItems);
        }
    }
}
