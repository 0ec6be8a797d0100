// Stands in for Syncfusion.SfPicker.XForms (SfPicker): a one- or many-column picker, shown as a dialog while open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    /// <summary>The selection a picker event reports: the new and the previous SelectedItem.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public object NewValue { get; internal set; }
        public object OldValue { get; internal set; }
    }

    /// <summary>
    /// A picker over ItemsSource. When every item of ItemsSource is itself a list, each is a
    /// column and SelectedItem is a collection with one value per column; otherwise there is one
    /// column and SelectedItem is the item. It shows a header, one Picker per column (with its
    /// column header) and OK/Cancel buttons; in Dialog mode only while IsOpen. Choosing in a
    /// column sets SelectedItem at once; OK and Cancel raise their events and close the dialog.
    /// IsOpen and SelectedItem bind both ways by default.
    /// </summary>
    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(object), null, (p, o, n) => p.OnItemsSourceChanged(o, n));
        public static readonly BindableProperty SelectedItemProperty = Create(nameof(SelectedItem), typeof(object), null, (p, o, n) => p.SyncColumns(), BindingMode.TwoWay);
        public static readonly BindableProperty IsOpenProperty = Create(nameof(IsOpen), typeof(bool), false, (p, o, n) => p.OnIsOpenChanged((bool)n), BindingMode.TwoWay);
        public static readonly BindableProperty ColumnHeaderTextProperty = Create(nameof(ColumnHeaderText), typeof(object), null, (p, o, n) => p.Rebuild());
        public static readonly BindableProperty HeaderTextProperty = Create(nameof(HeaderText), typeof(string), null, (p, o, n) => p.Rebuild());
        public static readonly BindableProperty ShowHeaderProperty = Create(nameof(ShowHeader), typeof(bool), true, (p, o, n) => p.Rebuild());
        public static readonly BindableProperty ShowColumnHeaderProperty = Create(nameof(ShowColumnHeader), typeof(bool), false, (p, o, n) => p.Rebuild());
        public static readonly BindableProperty ShowFooterProperty = Create(nameof(ShowFooter), typeof(bool), false, (p, o, n) => p.Rebuild());
        public static readonly BindableProperty PickerModeProperty = Create(nameof(PickerMode), typeof(PickerMode), PickerMode.Default, (p, o, n) => p.UpdateVisibility());
        /// <summary>
        /// PickerHeight and PickerWidth are stored but never applied to the layout in this stub.
        /// The real picker uses them to size the picker, including its dialog.
        /// </summary>
        public static readonly BindableProperty PickerHeightProperty = Create(nameof(PickerHeight), typeof(double), -1d, null);
        public static readonly BindableProperty PickerWidthProperty = Create(nameof(PickerWidth), typeof(double), -1d, null);

        static BindableProperty Create(string name, Type type, object defaultValue, Action<SfPicker, object, object> changed,
            BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(SfPicker), defaultValue, mode,
                propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((b, o, n) => changed((SfPicker)b, o, n)));
        }

        readonly StackLayout _panel = new StackLayout();
        readonly List<Picker> _columns = new List<Picker>();
        bool _syncing;
        object _openedWith;

        public SfPicker()
        {
            Content = _panel;
            Rebuild();
        }

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;
        public event EventHandler<SelectionChangedEventArgs> CancelButtonClicked;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public object ColumnHeaderText { get => GetValue(ColumnHeaderTextProperty); set => SetValue(ColumnHeaderTextProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowColumnHeader { get => (bool)GetValue(ShowColumnHeaderProperty); set => SetValue(ShowColumnHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
        public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }
        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }

        bool IsMultiColumn => ItemsSource is IEnumerable items && !(items is string)
            && items.Cast<object>().Any() && items.Cast<object>().All(i => i is IEnumerable && !(i is string));

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= OnItemsChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += OnItemsChanged;
            }
            Rebuild();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            _panel.Children.Clear();
            _columns.Clear();

            if (ShowHeader && !string.IsNullOrEmpty(HeaderText))
            {
                _panel.Children.Add(new Label { Text = HeaderText, FontAttributes = FontAttributes.Bold });
            }

            var columns = new List<IList>();
            if (IsMultiColumn)
            {
                columns.AddRange(((IEnumerable)ItemsSource).Cast<IEnumerable>().Select(AsList));
            }
            else if (ItemsSource is IEnumerable items && !(items is string))
            {
                columns.Add(AsList(items));
            }

            var headers = ColumnHeaderText is string single ? new[] { single }
                : (ColumnHeaderText as IEnumerable)?.Cast<object>().Select(h => h?.ToString()).ToArray() ?? new string[0];
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            for (int i = 0; i < columns.Count; i++)
            {
                var column = new StackLayout();
                if (ShowColumnHeader && i < headers.Length)
                {
                    column.Children.Add(new Label { Text = headers[i] });
                }
                var picker = new Picker { ItemsSource = columns[i], Title = i < headers.Length ? headers[i] : null };
                picker.SelectedIndexChanged += OnColumnChosen;
                _columns.Add(picker);
                column.Children.Add(picker);
                row.Children.Add(column);
            }
            _panel.Children.Add(row);

            if (ShowFooter)
            {
                var cancel = new Button { Text = "Cancel" };
                cancel.Clicked += (s, e) => Close(CancelButtonClicked);
                var ok = new Button { Text = "OK" };
                ok.Clicked += (s, e) => Close(OkButtonClicked);
                _panel.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancel, ok } });
            }

            SyncColumns();
            UpdateVisibility();
        }

        static IList AsList(IEnumerable items) => items as IList ?? items.Cast<object>().ToList();

        /// <summary>Shows SelectedItem in the column pickers.</summary>
        void SyncColumns()
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            try
            {
                var values = _columns.Count > 1 ? (SelectedItem as IList) : new[] { SelectedItem };
                for (int i = 0; i < _columns.Count; i++)
                {
                    var value = values != null && i < values.Count ? values[i] : null;
                    _columns[i].SelectedIndex = value == null ? -1 : _columns[i].ItemsSource.IndexOf(value);
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>A choice in a column sets SelectedItem; columns not chosen keep their value.</summary>
        void OnColumnChosen(object sender, EventArgs e)
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            try
            {
                if (_columns.Count > 1)
                {
                    var old = SelectedItem as IList;
                    var selection = new ObservableCollection<object>();
                    for (int i = 0; i < _columns.Count; i++)
                    {
                        selection.Add(_columns[i].SelectedIndex >= 0 ? _columns[i].SelectedItem
                            : old != null && i < old.Count ? old[i] : null);
                    }
                    SelectedItem = selection;
                }
                else
                {
                    SelectedItem = ((Picker)sender).SelectedItem;
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        void Close(EventHandler<SelectionChangedEventArgs> handler)
        {
            handler?.Invoke(this, new SelectionChangedEventArgs { NewValue = SelectedItem, OldValue = _openedWith });
            IsOpen = false;
        }

        void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                _openedWith = SelectedItem;
            }
            UpdateVisibility();
        }

        void UpdateVisibility()
        {
            _panel.IsVisible = PickerMode != PickerMode.Dialog || IsOpen;
        }
    }
}
