// Stands in for Syncfusion.SfPopupLayout.XForms (Syncfusion.XForms.PopupLayout: SfPopupLayout, PopupView): a modal pop-up with accept/decline buttons.
using System;
using System.ComponentModel;
using System.Windows.Input;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode { OneButton, TwoButton }
    public enum AutoSizeMode { None, Height, Width, Both }

    /// <summary>
    /// Holds its PopupView, shown while IsOpen (which binds both ways by default). A tap on the
    /// pop-up's accept or decline button runs that command, raises Closing (which may cancel) and
    /// closes it. Closed is raised after the pop-up has closed, on the next turn of the main loop,
    /// as when the close animation ends.
    /// </summary>
    public class SfPopupLayout : Grid
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        /// <summary>
        /// This stub has no handling for taps outside the pop-up, so StaysOpen changes nothing and
        /// an outside tap never closes it. In the real layout, an outside tap closes the pop-up
        /// unless StaysOpen is set.
        /// </summary>
        public static readonly BindableProperty StaysOpenProperty = BindableProperty.Create(
            nameof(StaysOpen), typeof(bool), typeof(SfPopupLayout), false);

        public static readonly BindableProperty PopupViewProperty = BindableProperty.Create(
            nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnPopupViewChanged((PopupView)o, (PopupView)n),
            defaultValueCreator: b => ((SfPopupLayout)b).Adopt(new PopupView()));

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>When set, a tap outside the pop-up leaves it open.</summary>
        public bool StaysOpen
        {
            get => (bool)GetValue(StaysOpenProperty);
            set => SetValue(StaysOpenProperty, value);
        }

        public PopupView PopupView
        {
            get => (PopupView)GetValue(PopupViewProperty);
            set => SetValue(PopupViewProperty, value);
        }

        PopupView Adopt(PopupView view)
        {
            view.IsVisible = IsOpen;
            Children.Add(view);
            return view;
        }

        void OnPopupViewChanged(PopupView oldView, PopupView newView)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
            }
            if (newView != null)
            {
                Adopt(newView);
            }
        }

        void OnIsOpenChanged(bool isOpen)
        {
            PopupView.IsVisible = isOpen;
            if (!isOpen)
            {
                Device.BeginInvokeOnMainThread(() => Closed?.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>Closes the pop-up from one of its buttons, unless a Closing handler cancels.</summary>
        internal void CloseFromPopup()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel)
            {
                IsOpen = false;
            }
        }
    }

    /// <summary>
    /// The pop-up itself: a header (HeaderTitle and, if shown, a close button), the body built
    /// from ContentTemplate, and a footer with the accept button (and the decline button in
    /// TwoButton mode).
    /// </summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = Create(nameof(ContentTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty HeaderTitleProperty = Create(nameof(HeaderTitle), typeof(string), null);
        public static readonly BindableProperty ShowHeaderProperty = Create(nameof(ShowHeader), typeof(bool), true);
        public static readonly BindableProperty ShowCloseButtonProperty = Create(nameof(ShowCloseButton), typeof(bool), true);
        /// <summary>
        /// AutoSizeMode is stored but never used for layout in this stub. The real pop-up uses it
        /// to size itself to its content.
        /// </summary>
        public static readonly BindableProperty AutoSizeModeProperty = Create(nameof(AutoSizeMode), typeof(AutoSizeMode), AutoSizeMode.None);
        public static readonly BindableProperty AppearanceModeProperty = Create(nameof(AppearanceMode), typeof(AppearanceMode), AppearanceMode.OneButton);
        public static readonly BindableProperty AcceptButtonTextProperty = Create(nameof(AcceptButtonText), typeof(string), "ACCEPT");
        public static readonly BindableProperty DeclineButtonTextProperty = Create(nameof(DeclineButtonText), typeof(string), "DECLINE");
        public static readonly BindableProperty AcceptCommandProperty = Create(nameof(AcceptCommand), typeof(ICommand), null);
        public static readonly BindableProperty DeclineCommandProperty = Create(nameof(DeclineCommand), typeof(ICommand), null);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(PopupView), defaultValue, propertyChanged: (b, o, n) => ((PopupView)b).Update(name));

        readonly Label _title = new Label { FontAttributes = FontAttributes.Bold };
        readonly Button _close = new Button { Text = "X" };
        readonly StackLayout _header;
        readonly ContentView _body = new ContentView();
        readonly Button _decline = new Button();
        readonly Button _accept = new Button();

        public PopupView()
        {
            _header = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _title, _close } };
            var footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { _decline, _accept } };
            Content = new StackLayout { Children = { _header, _body, footer } };

            _close.Clicked += (s, e) => (Parent as SfPopupLayout)?.CloseFromPopup();
            _accept.Clicked += (s, e) => Answer(AcceptCommand);
            _decline.Clicked += (s, e) => Answer(DeclineCommand);
            Update(null);
        }

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
        public AutoSizeMode AutoSizeMode { get => (AutoSizeMode)GetValue(AutoSizeModeProperty); set => SetValue(AutoSizeModeProperty, value); }
        public AppearanceMode AppearanceMode { get => (AppearanceMode)GetValue(AppearanceModeProperty); set => SetValue(AppearanceModeProperty, value); }
        public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }
        public string DeclineButtonText { get => (string)GetValue(DeclineButtonTextProperty); set => SetValue(DeclineButtonTextProperty, value); }
        public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }
        public ICommand DeclineCommand { get => (ICommand)GetValue(DeclineCommandProperty); set => SetValue(DeclineCommandProperty, value); }

        void Answer(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            (Parent as SfPopupLayout)?.CloseFromPopup();
        }

        void Update(string changed)
        {
            if (changed == nameof(ContentTemplate))
            {
                _body.Content = ControlSupport.CreateView(ContentTemplate, null, this, false);
            }
            _title.Text = HeaderTitle;
            _header.IsVisible = ShowHeader;
            _close.IsVisible = ShowCloseButton;
            _accept.Text = AcceptButtonText;
            _decline.Text = DeclineButtonText;
            _decline.IsVisible = AppearanceMode == AppearanceMode.TwoButton;
        }
    }
}
