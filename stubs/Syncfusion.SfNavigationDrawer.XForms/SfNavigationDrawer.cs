// Stands in for Syncfusion.SfNavigationDrawer.XForms (SfNavigationDrawer): main content with a slide-out drawer over it.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    /// <summary>
    /// Shows ContentView, with DrawerContentView over it while IsOpen (which binds both ways by
    /// default). Closing the drawer raises Closed.
    /// </summary>
    public class SfNavigationDrawer : Grid
    {
        public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(
            nameof(ContentView), typeof(View), typeof(SfNavigationDrawer), null,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Replace((View)o, (View)n, 0));

        public static readonly BindableProperty DrawerContentViewProperty = BindableProperty.Create(
            nameof(DrawerContentView), typeof(View), typeof(SfNavigationDrawer), null,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Replace((View)o, (View)n, -1));

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfNavigationDrawer), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).OnIsOpenChanged((bool)n));

        public static readonly BindableProperty DrawerWidthProperty = BindableProperty.Create(
            nameof(DrawerWidth), typeof(double), typeof(SfNavigationDrawer), 200d,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).UpdateDrawer());

        /// <summary>
        /// DrawerHeaderHeight and DrawerFooterHeight are only stored in this stub and size nothing,
        /// because the drawer here has no header or footer part. The real drawer uses them to set
        /// the height of its header and footer areas.
        /// </summary>
        public static readonly BindableProperty DrawerHeaderHeightProperty = BindableProperty.Create(
            nameof(DrawerHeaderHeight), typeof(double), typeof(SfNavigationDrawer), 0d);

        public static readonly BindableProperty DrawerFooterHeightProperty = BindableProperty.Create(
            nameof(DrawerFooterHeight), typeof(double), typeof(SfNavigationDrawer), 0d);

        public event EventHandler Closed;

        public View ContentView { get => (View)GetValue(ContentViewProperty); set => SetValue(ContentViewProperty, value); }
        public View DrawerContentView { get => (View)GetValue(DrawerContentViewProperty); set => SetValue(DrawerContentViewProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double DrawerWidth { get => (double)GetValue(DrawerWidthProperty); set => SetValue(DrawerWidthProperty, value); }
        public double DrawerHeaderHeight { get => (double)GetValue(DrawerHeaderHeightProperty); set => SetValue(DrawerHeaderHeightProperty, value); }
        public double DrawerFooterHeight { get => (double)GetValue(DrawerFooterHeightProperty); set => SetValue(DrawerFooterHeightProperty, value); }

        /// <summary>Main content goes first (index 0), the drawer last, so it lies on top.</summary>
        void Replace(View oldView, View newView, int index)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
            }
            if (newView != null)
            {
                if (index == 0)
                {
                    Children.Insert(0, newView);
                }
                else
                {
                    Children.Add(newView);
                }
            }
            UpdateDrawer();
        }

        void UpdateDrawer()
        {
            var drawer = DrawerContentView;
            if (drawer != null)
            {
                // The drawer is only shown or hidden here, with no slide animation, unlike the
                // real control, which slides the drawer in and out.
                drawer.IsVisible = IsOpen;
                drawer.WidthRequest = DrawerWidth;
                drawer.HorizontalOptions = LayoutOptions.Start;
            }
        }

        void OnIsOpenChanged(bool isOpen)
        {
            UpdateDrawer();
            if (!isOpen)
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
