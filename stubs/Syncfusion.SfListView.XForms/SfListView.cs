// Stands in for Syncfusion.SfListView.XForms (Syncfusion.ListView.XForms.SfListView): a list of item views built from a template.
using System.Collections;
using System.Collections.Specialized;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    /// <summary>
    /// Builds one view per item of ItemsSource from ItemTemplate (a ViewCell gives its View), each
    /// bound to its item, as its Children; rebuilt when the items or the template change.
    /// </summary>
    public class SfListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).BuildItems());

        /// <summary>
        /// AutoFitMode and SelectionMode are stored but never read, so row heights are not fitted
        /// and nothing gets selected, unlike Syncfusion's list view, which applies both.
        /// </summary>
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(
            nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            ControlSupport.Watch(oldValue, newValue, OnItemsChanged);
            BuildItems();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildItems();

        void BuildItems()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var view = ControlSupport.CreateView(ItemTemplate, item, this, true);
                if (view != null)
                {
                    Children.Add(view);
                }
            }
        }
    }
}
