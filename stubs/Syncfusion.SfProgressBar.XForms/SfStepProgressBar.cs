// Stands in for Syncfusion.SfProgressBar.XForms (Syncfusion.XForms.ProgressBar: SfStepProgressBar, StepView, StepStyle<T>, StepStatus).
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>The state of one step. Complete is another name for Completed.</summary>
    public enum StepStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Complete = Completed
    }

    public enum ProgressBarLayoutOption { Default, Alternate }
    public enum ProgressBarOrientation { Horizontal, Vertical }
    public enum MarkerShapeType { Circle, Square }
    public enum MarkerContentType { None, Tick, Circle, Square, Cross }

    /// <summary>Marks a StepStyle as the look of completed steps.</summary>
    public sealed class CompletedStepState
    {
    }

    /// <summary>Marks a StepStyle as the look of the step in progress.</summary>
    public sealed class InProgressStepState
    {
    }

    /// <summary>Marks a StepStyle as the look of steps not started.</summary>
    public sealed class NotStartedStepState
    {
    }

    /// <summary>The look of the steps in the state <typeparamref name="TState"/>.</summary>
    public class StepStyle<TState> : BindableObject
    {
        /// <summary>
        /// Nothing in this stub reads any of these style values, so sizes, colours, marker shapes
        /// and marker content change nothing on screen; Syncfusion's control draws each step's
        /// marker, text and progress line with the style of that step's state.
        /// </summary>
        public static readonly BindableProperty MarkerSizeProperty = Create(nameof(MarkerSize), typeof(double), 0d);
        public static readonly BindableProperty MarkerContentSizeProperty = Create(nameof(MarkerContentSize), typeof(double), 0d);
        public static readonly BindableProperty FontSizeProperty = Create(nameof(FontSize), typeof(double), 0d);
        public static readonly BindableProperty ProgressLineColorProperty = Create(nameof(ProgressLineColor), typeof(Color), Color.Default);
        public static readonly BindableProperty MarkerContentFillColorProperty = Create(nameof(MarkerContentFillColor), typeof(Color), Color.Default);
        public static readonly BindableProperty MarkerStrokeColorProperty = Create(nameof(MarkerStrokeColor), typeof(Color), Color.Default);
        public static readonly BindableProperty TrackColorProperty = Create(nameof(TrackColor), typeof(Color), Color.Default);
        public static readonly BindableProperty MarkerFillColorProperty = Create(nameof(MarkerFillColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontColorProperty = Create(nameof(FontColor), typeof(Color), Color.Default);
        public static readonly BindableProperty MarkerShapeTypeProperty = Create(nameof(MarkerShapeType), typeof(MarkerShapeType), MarkerShapeType.Circle);
        public static readonly BindableProperty MarkerContentTypeProperty = Create(nameof(MarkerContentType), typeof(MarkerContentType), MarkerContentType.None);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(StepStyle<TState>), defaultValue);

        public double MarkerSize { get => (double)GetValue(MarkerSizeProperty); set => SetValue(MarkerSizeProperty, value); }
        public double MarkerContentSize { get => (double)GetValue(MarkerContentSizeProperty); set => SetValue(MarkerContentSizeProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color ProgressLineColor { get => (Color)GetValue(ProgressLineColorProperty); set => SetValue(ProgressLineColorProperty, value); }
        public Color MarkerContentFillColor { get => (Color)GetValue(MarkerContentFillColorProperty); set => SetValue(MarkerContentFillColorProperty, value); }
        public Color MarkerStrokeColor { get => (Color)GetValue(MarkerStrokeColorProperty); set => SetValue(MarkerStrokeColorProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
        public Color MarkerFillColor { get => (Color)GetValue(MarkerFillColorProperty); set => SetValue(MarkerFillColorProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public MarkerShapeType MarkerShapeType { get => (MarkerShapeType)GetValue(MarkerShapeTypeProperty); set => SetValue(MarkerShapeTypeProperty, value); }
        public MarkerContentType MarkerContentType { get => (MarkerContentType)GetValue(MarkerContentTypeProperty); set => SetValue(MarkerContentTypeProperty, value); }
    }

    /// <summary>
    /// One step: a marker for its Status and its primary (and secondary) text, shown as one
    /// label such as "[x] Account", "[>] Card" or "[ ] Summary".
    /// </summary>
    public class StepView : ContentView
    {
        public static readonly BindableProperty StatusProperty = Create(nameof(Status), typeof(StepStatus), StepStatus.NotStarted);
        public static readonly BindableProperty PrimaryTextProperty = Create(nameof(PrimaryText), typeof(string), null);
        public static readonly BindableProperty SecondaryTextProperty = Create(nameof(SecondaryText), typeof(string), null);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(StepView), defaultValue, propertyChanged: (b, o, n) => ((StepView)b).Update());

        readonly Label _label = new Label();

        public StepView()
        {
            Content = _label;
            Update();
        }

        public StepStatus Status { get => (StepStatus)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public string PrimaryText { get => (string)GetValue(PrimaryTextProperty); set => SetValue(PrimaryTextProperty, value); }
        public string SecondaryText { get => (string)GetValue(SecondaryTextProperty); set => SetValue(SecondaryTextProperty, value); }

        void Update()
        {
            var marker = Status == StepStatus.Completed ? "[x]" : Status == StepStatus.InProgress ? "[>]" : "[ ]";
            _label.Text = string.IsNullOrEmpty(SecondaryText) ? $"{marker} {PrimaryText}" : $"{marker} {PrimaryText} ({SecondaryText})";
        }
    }

    /// <summary>
    /// A row (or column) of step views, filled through BindableLayout, with the look of each
    /// state in its step styles.
    /// </summary>
    public class SfStepProgressBar : Layout<View>
    {
        /// <summary>
        /// LayoutOption is stored and only triggers a new layout; the layout code never reads it,
        /// so Alternate looks the same as Default here, while in Syncfusion's control it changes
        /// where the step texts are placed.
        /// </summary>
        public static readonly BindableProperty LayoutOptionProperty = Create(nameof(LayoutOption), typeof(ProgressBarLayoutOption), ProgressBarLayoutOption.Default);
        public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(ProgressBarOrientation), ProgressBarOrientation.Horizontal);
        public static readonly BindableProperty CompletedStepStyleProperty = Create(nameof(CompletedStepStyle), typeof(StepStyle<CompletedStepState>), null);
        public static readonly BindableProperty InProgressStepStyleProperty = Create(nameof(InProgressStepStyle), typeof(StepStyle<InProgressStepState>), null);
        public static readonly BindableProperty NotStartedStepStyleProperty = Create(nameof(NotStartedStepStyle), typeof(StepStyle<NotStartedStepState>), null);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfStepProgressBar), defaultValue, propertyChanged: (b, o, n) => ((SfStepProgressBar)b).InvalidateLayout());

        public ProgressBarLayoutOption LayoutOption { get => (ProgressBarLayoutOption)GetValue(LayoutOptionProperty); set => SetValue(LayoutOptionProperty, value); }
        public ProgressBarOrientation Orientation { get => (ProgressBarOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public StepStyle<CompletedStepState> CompletedStepStyle { get => (StepStyle<CompletedStepState>)GetValue(CompletedStepStyleProperty); set => SetValue(CompletedStepStyleProperty, value); }
        public StepStyle<InProgressStepState> InProgressStepStyle { get => (StepStyle<InProgressStepState>)GetValue(InProgressStepStyleProperty); set => SetValue(InProgressStepStyleProperty, value); }
        public StepStyle<NotStartedStepState> NotStartedStepStyle { get => (StepStyle<NotStartedStepState>)GetValue(NotStartedStepStyleProperty); set => SetValue(NotStartedStepStyleProperty, value); }

        bool Horizontal => Orientation == ProgressBarOrientation.Horizontal;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double along = 0, across = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }
                var size = child.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                along += Horizontal ? size.Width : size.Height;
                across = Math.Max(across, Horizontal ? size.Height : size.Width);
            }
            var request = Horizontal ? new Size(along, across) : new Size(across, along);
            return new SizeRequest(new Size(request.Width + Padding.HorizontalThickness, request.Height + Padding.VerticalThickness));
        }

        /// <summary>Gives the visible steps equal shares of the length.</summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            int count = 0;
            foreach (var child in Children)
            {
                count += child.IsVisible ? 1 : 0;
            }
            if (count == 0)
            {
                return;
            }

            double share = (Horizontal ? width : height) / count;
            int i = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }
                var region = Horizontal ? new Rectangle(x + i * share, y, share, height) : new Rectangle(x, y + i * share, width, share);
                LayoutChildIntoBoundingRegion(child, region);
                i++;
            }
        }
    }
}
