/*
 * Rebuilds a Grid from scratch whenever the items, the template or the layout settings change.
 * OnItemsSourceChanged moves the collection-change subscription to the new source, and each
 * collection change schedules a full Populate on the main thread. Populate lays items out
 * row-major, and CreateTile turns each item into a tappable view bound to that item.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace BralaVik.Components
{
    /// <summary>
    /// Lays out one tile per item of ItemsSource, built from ItemTemplate, in rows of at most
    /// MaxColumns tiles of TileHeight each. Tapping a tile runs SelectedItemCommand with its item.
    /// </summary>
    public class WrapRepeaterView : Grid
    {
        /// <summary>
        /// Any IEnumerable works, but only an INotifyCollectionChanged source updates the layout on
        /// later changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(WrapRepeaterView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(WrapRepeaterView), null, propertyChanged: OnLayoutPropertyChanged);
        /// <summary>
        /// Populate treats values below 1 as 1.
        /// </summary>
        public static readonly BindableProperty MaxColumnsProperty = BindableProperty.Create(nameof(MaxColumns), typeof(int), typeof(WrapRepeaterView), 1, propertyChanged: OnLayoutPropertyChanged);
        public static readonly BindableProperty TileHeightProperty = BindableProperty.Create(nameof(TileHeight), typeof(double), typeof(WrapRepeaterView), 50d, propertyChanged: OnLayoutPropertyChanged);
        public static readonly BindableProperty SelectedItemCommandProperty = BindableProperty.Create(nameof(SelectedItemCommand), typeof(ICommand), typeof(WrapRepeaterView), null);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int MaxColumns
        {
            get { return (int)GetValue(MaxColumnsProperty); }
            set { SetValue(MaxColumnsProperty, value); }
        }

        public double TileHeight
        {
            get { return (double)GetValue(TileHeightProperty); }
            set { SetValue(TileHeightProperty, value); }
        }

        public ICommand SelectedItemCommand
        {
            get { return (ICommand)GetValue(SelectedItemCommandProperty); }
            set { SetValue(SelectedItemCommandProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (WrapRepeaterView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                // Unsubscribing the old collection stops it from rebuilding this view after the
                // source is replaced, and stops it from holding a reference to the view.
                oldCollection.CollectionChanged -= view.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += view.OnCollectionChanged;
            }
            view.Populate();
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrapRepeaterView)bindable).Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilding through the main thread keeps Grid changes on the UI thread even when the
            // collection changes elsewhere; every change causes a full rebuild.
            Device.BeginInvokeOnMainThread(Populate);
        }

        private void Populate()
        {
            // Existing tiles are discarded, not reused, so every rebuild recreates each tile from
            // the template.
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();

            var columns = MaxColumns < 1 ? 1 : MaxColumns;
            for (var column = 0; column < columns; column++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            // The star-width columns are added before this return, so an empty view keeps its
            // column layout.
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            var index = 0;
            foreach (var item in ItemsSource)
            {
                // Row-major placement. With 3 columns, item 7 goes to row 2, column 1, and 10
                // items make 4 rows, the last holding one tile. A row of height TileHeight is
                // added when its first item arrives.
                var row = index / columns;
                if (row >= RowDefinitions.Count)
                {
                    RowDefinitions.Add(new RowDefinition { Height = new GridLength(TileHeight) });
                }

                var tile = CreateTile(item);
                // A null tile leaves its cell empty, but the index still advances, so later items
                // keep their positions.
                if (tile != null)
                {
                    Children.Add(tile, index % columns, row);
                }
                index++;
            }
        }

        private View CreateTile(object item)
        {
            // A DataTemplateSelector picks a template per item; a plain DataTemplate is used as it
            // is.
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template.CreateContent();
            // Template content may be a View or a ViewCell, in which case the cell's View is used;
            // anything else gives null.
            var tile = content as View ?? (content as ViewCell)?.View;
            if (tile == null)
            {
                return null;
            }

            // Binding the tile to its item makes the template's bindings resolve against that
            // item.
            tile.BindingContext = item;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The item is captured per tile, while SelectedItemCommand is read at tap time, so
                // a later change of the command still takes effect.
                if (SelectedItemCommand != null && SelectedItemCommand.CanExecute(item))
                {
                    SelectedItemCommand.Execute(item);
                }
            };
            tile.GestureRecognizers.Add(tap);
            return tile;
        }
    }
}
