// Stands in for Syncfusion.SfGauge.XForms (SfCircularGauge, Scale, RangePointer, GaugeAnnotation): a circular gauge.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>A part of the gauge that passes its binding context on to the parts it holds.</summary>
    public abstract class GaugeElement : BindableObject
    {
        internal static BindableProperty Create<TOwner>(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(TOwner), defaultValue);

        internal T Get<T>(BindableProperty property) => (T)GetValue(property);
    }

    /// <summary>A pointer at Value on its scale.</summary>
    public abstract class Pointer : GaugeElement
    {
        public static readonly BindableProperty ValueProperty = Create<Pointer>(nameof(Value), typeof(double), 0d);
        /// <summary>
        /// EnableAnimation and AnimationDuration are only stored and nothing reads them, so a new
        /// Value takes effect at once in this stub, whereas Syncfusion's pointers animate to a new
        /// Value by default.
        /// </summary>
        public static readonly BindableProperty EnableAnimationProperty = Create<Pointer>(nameof(EnableAnimation), typeof(bool), true);
        public static readonly BindableProperty AnimationDurationProperty = Create<Pointer>(nameof(AnimationDuration), typeof(double), 1.5d);

        public double Value { get => Get<double>(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool EnableAnimation { get => Get<bool>(EnableAnimationProperty); set => SetValue(EnableAnimationProperty, value); }
        public double AnimationDuration { get => Get<double>(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
    }

    /// <summary>A band along the scale from its start to Value.</summary>
    public class RangePointer : Pointer
    {
        public static readonly BindableProperty ColorProperty = Create<RangePointer>(nameof(Color), typeof(Color), Color.Default);
        public static readonly BindableProperty OffsetProperty = Create<RangePointer>(nameof(Offset), typeof(double), 1d);
        public static readonly BindableProperty ThicknessProperty = Create<RangePointer>(nameof(Thickness), typeof(double), 5d);

        public Color Color { get => Get<Color>(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Offset { get => Get<double>(OffsetProperty); set => SetValue(OffsetProperty, value); }
        public double Thickness { get => Get<double>(ThicknessProperty); set => SetValue(ThicknessProperty, value); }
    }

    /// <summary>A scale from StartValue to EndValue with its rim and pointers.</summary>
    public class Scale : GaugeElement
    {
        /// <summary>
        /// These scale properties are only held as values: nothing in this stub draws the rim,
        /// ticks, labels or pointers from them, unlike Syncfusion's gauge, which renders the scale
        /// they describe.
        /// </summary>
        public static readonly BindableProperty StartValueProperty = Create<Scale>(nameof(StartValue), typeof(double), 0d);
        public static readonly BindableProperty EndValueProperty = Create<Scale>(nameof(EndValue), typeof(double), 100d);
        public static readonly BindableProperty IntervalProperty = Create<Scale>(nameof(Interval), typeof(double), 10d);
        public static readonly BindableProperty StartAngleProperty = Create<Scale>(nameof(StartAngle), typeof(double), 135d);
        public static readonly BindableProperty SweepAngleProperty = Create<Scale>(nameof(SweepAngle), typeof(double), 270d);
        public static readonly BindableProperty RimThicknessProperty = Create<Scale>(nameof(RimThickness), typeof(double), 10d);
        public static readonly BindableProperty RimColorProperty = Create<Scale>(nameof(RimColor), typeof(Color), Color.Default);
        public static readonly BindableProperty RadiusFactorProperty = Create<Scale>(nameof(RadiusFactor), typeof(double), 1d);
        public static readonly BindableProperty LabelOffsetProperty = Create<Scale>(nameof(LabelOffset), typeof(double), 0.1d);
        public static readonly BindableProperty ShowTicksProperty = Create<Scale>(nameof(ShowTicks), typeof(bool), true);
        public static readonly BindableProperty ShowLabelsProperty = Create<Scale>(nameof(ShowLabels), typeof(bool), true);

        public Scale()
        {
            Pointers = new ObservableCollection<Pointer>();
            Pointers.CollectionChanged += (s, e) => ControlSupport.Inherit(this, e.NewItems);
        }

        public ObservableCollection<Pointer> Pointers { get; }

        public double StartValue { get => Get<double>(StartValueProperty); set => SetValue(StartValueProperty, value); }
        public double EndValue { get => Get<double>(EndValueProperty); set => SetValue(EndValueProperty, value); }
        public double Interval { get => Get<double>(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public double StartAngle { get => Get<double>(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
        public double SweepAngle { get => Get<double>(SweepAngleProperty); set => SetValue(SweepAngleProperty, value); }
        public double RimThickness { get => Get<double>(RimThicknessProperty); set => SetValue(RimThicknessProperty, value); }
        public Color RimColor { get => Get<Color>(RimColorProperty); set => SetValue(RimColorProperty, value); }
        public double RadiusFactor { get => Get<double>(RadiusFactorProperty); set => SetValue(RadiusFactorProperty, value); }
        public double LabelOffset { get => Get<double>(LabelOffsetProperty); set => SetValue(LabelOffsetProperty, value); }
        public bool ShowTicks { get => Get<bool>(ShowTicksProperty); set => SetValue(ShowTicksProperty, value); }
        public bool ShowLabels { get => Get<bool>(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ControlSupport.Inherit(this, Pointers);
        }
    }

    /// <summary>A view placed on the gauge (its centre, with Center alignment).</summary>
    public class GaugeAnnotation : GaugeElement
    {
        public static readonly BindableProperty ViewProperty = BindableProperty.Create(nameof(View), typeof(View), typeof(GaugeAnnotation), null,
            propertyChanged: (b, o, n) => ((GaugeAnnotation)b).Gauge?.ShowAnnotations());
        public static readonly BindableProperty HorizontalAlignmentProperty = Create<GaugeAnnotation>(nameof(HorizontalAlignment), typeof(LayoutOptions), LayoutOptions.Center);
        public static readonly BindableProperty VerticalAlignmentProperty = Create<GaugeAnnotation>(nameof(VerticalAlignment), typeof(LayoutOptions), LayoutOptions.Center);

        public View View { get => Get<View>(ViewProperty); set => SetValue(ViewProperty, value); }
        public LayoutOptions HorizontalAlignment { get => Get<LayoutOptions>(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public LayoutOptions VerticalAlignment { get => Get<LayoutOptions>(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }

        internal SfCircularGauge Gauge { get; set; }
    }

    /// <summary>
    /// A circular gauge: its scales (with their pointers) and its annotations. The annotation
    /// views are its content, so they show and bind against the gauge's binding context.
    /// </summary>
    public class SfCircularGauge : ContentView
    {
        readonly Grid _annotationViews = new Grid();

        public SfCircularGauge()
        {
            // The gauge's only content is the grid of annotation views, so this stub shows just
            // its annotations, while Syncfusion's control draws its scales and pointers as well.
            Content = _annotationViews;
            Scales = new ObservableCollection<Scale>();
            Annotations = new ObservableCollection<GaugeAnnotation>();
            Scales.CollectionChanged += (s, e) => ControlSupport.Inherit(this, e.NewItems);
            Annotations.CollectionChanged += OnAnnotationsChanged;
        }

        public ObservableCollection<Scale> Scales { get; }
        public ObservableCollection<GaugeAnnotation> Annotations { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ControlSupport.Inherit(this, Scales);
            ControlSupport.Inherit(this, Annotations);
        }

        void OnAnnotationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (GaugeAnnotation annotation in e.NewItems)
                {
                    annotation.Gauge = this;
                }
            }
            ControlSupport.Inherit(this, e.NewItems);
            ShowAnnotations();
        }

        internal void ShowAnnotations()
        {
            _annotationViews.Children.Clear();
            foreach (var annotation in Annotations)
            {
                if (annotation.View != null)
                {
                    annotation.View.HorizontalOptions = annotation.HorizontalAlignment;
                    annotation.View.VerticalOptions = annotation.VerticalAlignment;
                    _annotationViews.Children.Add(annotation.View);
                }
            }
        }
    }
}
