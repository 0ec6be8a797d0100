// Stands in for Xamarin.Forms.Maps.Map: a View that builds its pins from ItemsSource/ItemTemplate and keeps the region it was moved to.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
    }

    /// <summary>
    /// Draws nothing and raises no MapClicked, unlike the Xamarin.Forms.Maps view.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MoveToLastRegionOnLayoutChangeProperty =
            BindableProperty.Create(nameof(MoveToLastRegionOnLayoutChange), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), default(IEnumerable),
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), default(DataTemplate),
                propertyChanged: (b, o, n) => ((Map)b).CreatePins());

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        MapSpan _visibleRegion;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool MoveToLastRegionOnLayoutChange
        {
            get => (bool)GetValue(MoveToLastRegionOnLayoutChangeProperty);
            set => SetValue(MoveToLastRegionOnLayoutChangeProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>The pins on the map; with an ItemsSource, one built from the template per item.</summary>
        public ObservableCollection<Pin> Pins => _pins;

        /// <summary>The region last moved to; null until the first MoveToRegion.</summary>
        public MapSpan VisibleRegion
        {
            // Only MoveToRegion sets this here. In Xamarin.Forms.Maps the platform renderer sets
            // it once the map has moved, and also when the user pans or zooms.
            get => _visibleRegion;
            private set
            {
                _visibleRegion = value;
                OnPropertyChanged(nameof(VisibleRegion));
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
                throw new System.ArgumentNullException(nameof(mapSpan));
            VisibleRegion = mapSpan;
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            CreatePins();
        }

        /// <summary>
        /// Any change to the collection rebuilds every pin here, while Xamarin.Forms.Maps adds,
        /// removes or replaces only the pins the change touches.
        /// </summary>
        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilding keeps the pins in the order of the items, whatever the change was.
            CreatePins();
        }

        void CreatePins()
        {
            _pins.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, this)
                    : ItemTemplate;
                if (template?.CreateContent() is Pin pin)
                {
                    pin.BindingContext = item;
                    _pins.Add(pin);
                }
            }
        }
    }
}
