// Stands in for Syncfusion.SfRotator.XForms (SfRotator): a rotator that shows one item view at a time.
using System.Collections;
using System.Collections.Specialized;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public enum DotsPlacement { Default, OutSide, None }

    /// <summary>
    /// Builds one view per item of ItemsSource from ItemTemplate (its Children) and shows the one
    /// at SelectedIndex. With EnableAutoPlay it moves on to the next item every NavigationDelay
    /// milliseconds, starting again after the last.
    /// </summary>
    public class SfRotator : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfRotator), null,
            propertyChanged: (b, o, n) => ((SfRotator)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfRotator), null,
            propertyChanged: (b, o, n) => ((SfRotator)b).BuildItems());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfRotator), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfRotator)b).ShowSelected());

        public static readonly BindableProperty EnableAutoPlayProperty = BindableProperty.Create(
            nameof(EnableAutoPlay), typeof(bool), typeof(SfRotator), false,
            propertyChanged: (b, o, n) => ((SfRotator)b).StartAutoPlay());

        public static readonly BindableProperty NavigationDelayProperty = BindableProperty.Create(
            nameof(NavigationDelay), typeof(int), typeof(SfRotator), 2000,
            propertyChanged: (b, o, n) => ((SfRotator)b).StartAutoPlay());

        /// <summary>
        /// The dot placement and dot colours are only stored: this stub draws no dots at all, while
        /// Syncfusion's rotator shows navigation dots unless the placement is None.
        /// </summary>
        public static readonly BindableProperty DotPlacementProperty = BindableProperty.Create(
            nameof(DotPlacement), typeof(DotsPlacement), typeof(SfRotator), DotsPlacement.Default);

        public static readonly BindableProperty DotsBorderColorProperty = BindableProperty.Create(
            nameof(DotsBorderColor), typeof(Color), typeof(SfRotator), Color.Default);

        public static readonly BindableProperty SelectedDotColorProperty = BindableProperty.Create(
            nameof(SelectedDotColor), typeof(Color), typeof(SfRotator), Color.Default);

        public static readonly BindableProperty UnselectedDotColorProperty = BindableProperty.Create(
            nameof(UnselectedDotColor), typeof(Color), typeof(SfRotator), Color.Default);

        int _autoPlayRun;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool EnableAutoPlay { get => (bool)GetValue(EnableAutoPlayProperty); set => SetValue(EnableAutoPlayProperty, value); }

        /// <summary>Milliseconds between two items in auto play.</summary>
        public int NavigationDelay { get => (int)GetValue(NavigationDelayProperty); set => SetValue(NavigationDelayProperty, value); }
        public DotsPlacement DotPlacement { get => (DotsPlacement)GetValue(DotPlacementProperty); set => SetValue(DotPlacementProperty, value); }
        public Color DotsBorderColor { get => (Color)GetValue(DotsBorderColorProperty); set => SetValue(DotsBorderColorProperty, value); }
        public Color SelectedDotColor { get => (Color)GetValue(SelectedDotColorProperty); set => SetValue(SelectedDotColorProperty, value); }
        public Color UnselectedDotColor { get => (Color)GetValue(UnselectedDotColorProperty); set => SetValue(UnselectedDotColorProperty, value); }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            ControlSupport.Watch(oldValue, newValue, OnItemsChanged);
            BuildItems();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildItems();

        /// <summary>
        /// No swipe is handled, so the shown item changes only through SelectedIndex or auto play,
        /// whereas Syncfusion's rotator also moves on a swipe.
        /// </summary>
        void BuildItems()
        {
            Children.Clear();
            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    var view = ControlSupport.CreateView(ItemTemplate, item, this, true);
                    if (view != null)
                    {
                        Children.Add(view);
                    }
                }
            }
            ShowSelected();
        }

        void ShowSelected()
        {
            int shown = SelectedIndex >= 0 && SelectedIndex < Children.Count ? SelectedIndex : 0;
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].IsVisible = i == shown;
            }
        }

        /// <summary>(Re)starts the auto-play timer; an older timer stops at its next tick.</summary>
        void StartAutoPlay()
        {
            int run = ++_autoPlayRun;
            if (!EnableAutoPlay || NavigationDelay <= 0)
            {
                return;
            }
            Device.StartTimer(System.TimeSpan.FromMilliseconds(NavigationDelay), () =>
            {
                if (run != _autoPlayRun || !EnableAutoPlay)
                {
                    return false;
                }
                if (Children.Count > 0)
                {
                    SelectedIndex = (SelectedIndex + 1) % Children.Count;
                }
                return true;
            });
        }
    }
}
