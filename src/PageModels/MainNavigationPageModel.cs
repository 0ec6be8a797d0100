/*
 * Builds the main screen in code as a column of page bar, page host and primary tab bar, and swaps
 * the host's content as the route changes. Navigate reads the enabled routes from
 * NavigationService.NavigationRoutes. Entries without a ViewType become primary tabs and those
 * with one become pages of a tab. Navigate then clamps both indices and refreshes the bars,
 * arrows, status box and bell. Login, logout and the property address message all run
 * ResetNavigation, which filters the routes again, drops cached pages and returns to 0:0. A static
 * reference to the latest instance lets the static SlideOut reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Components;
using BralaVik.Data;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Page model of the main navigation page. It shows the page of the current route
    /// (primary tab : secondary page) with the primary tabs below and the current tab's pages
    /// above, and drives the top bar: slide-out, status box, help (tutorial) and notification bell.
    /// The routes come from NavigationRoutes, filtered by login state and contract type.
    /// </summary>
    public class MainNavigationPageModel : BasePageModel
    {
        /// <summary>
        /// The model of the main navigation page, for the static SlideOut.
        /// </summary>
        private static MainNavigationPageModel _current;

        /// <summary>
        /// Holds the current page; its swipe recognizers move one page left or right within the
        /// current primary tab.
        /// </summary>
        private readonly ContentView _pageHost;
        private readonly Grid _primaryTabBar;
        private readonly NavigationBar _secondaryTabBar;
        /// <summary>
        /// Both lists are rebuilt by every Navigate that finds routes, and the two index fields
        /// below are positions in them.
        /// </summary>
        private List<NavigationItem> _primaryTabs = new List<NavigationItem>();
        private List<NavigationItem> _secondaryTabs = new List<NavigationItem>();
        /// <summary>
        /// Stays -1 until a Navigate finds at least one primary tab, for example while
        /// NavigationRoutes is still null in the constructor.
        /// </summary>
        private int _primaryIndex = -1;
        private int _secondaryIndex = -1;
        /// <summary>
        /// Lets OnAppearing tell the first appearance, which follows the constructor's own
        /// Navigate, from later returns to this page.
        /// </summary>
        private bool _hasAppeared;

        public MainNavigationPageModel() : base(NavPageNames.MainMenu)
        {
            // Each new instance replaces the static reference, so SlideOut acts on the most
            // recently constructed page model.
            _current = this;

            SlideOutCommand = new Command(() => SlideOut(!IsSlideOutOpen));
            HelpCommand = new Command(ShowHelp);
            NotificationCommand = new Command(async () => await NavigationService.GoToAsync(NavPageNames.NotificationHistory));

            _pageHost = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
            var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            // Swiping left asks for the next page and swiping right for the previous one;
            // NavigateSecondary drops indices past either end, so a swipe at the first or last
            // page does nothing.
            swipeLeft.Swiped += (sender, e) => NavigateSecondary(_secondaryIndex + 1);
            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeRight.Swiped += (sender, e) => NavigateSecondary(_secondaryIndex - 1);
            _pageHost.GestureRecognizers.Add(swipeLeft);
            _pageHost.GestureRecognizers.Add(swipeRight);

            // The bar hands back the tapped button's name; FindIndex turns it into a page
            // position, or -1 for an unknown name, which NavigateSecondary rejects.
            _secondaryTabBar = new NavigationBar
            {
                HeightRequest = 40,
                Command = new Command<string>(name => NavigateSecondary(_secondaryTabs.FindIndex(tab => tab.Description == name)))
            };

            _primaryTabBar = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = StyleSheetValues.FunctionColors.PrimaryTabBackground
            };

            // Child order is screen order: page bar at the top, page in the middle, primary tabs
            // at the bottom.
            var layout = new StackLayout { Spacing = 0, BackgroundColor = StyleSheetValues.BaseColors.BrandColorBlue };
            layout.Children.Add(_secondaryTabBar);
            layout.Children.Add(_pageHost);
            layout.Children.Add(_primaryTabBar);
            MainTabContentView = layout;

            HamburgerFontIcon = StyleSheetValues.FontIcons.Person;

            // Any change to stored notifications refreshes the bell; a property address change
            // rebuilds the whole navigation, and the account number sent with it goes unused.
            MessagingCenter.Subscribe<NotificationRepository>(this, NotificationRepository.NotificationsChangedMessage, (sender) => UpdateNotifications());
            MessagingCenter.Subscribe<object, string>(this, "PropertyAddressChangedMessage", async (sender, accountNumber) => await ResetNavigation());

            // Routes are filtered before the first Navigate, so the first tab lists already
            // reflect the session's login state.
            NavigationService.SetNavigationView(this);
            FilterRoutes();
            Navigate(0, 0);
        }

        #region Bound properties
        private View _mainTabContentView;
        public View MainTabContentView
        {
            get => _mainTabContentView;
            set
            {
                // Each setter returns early on an unchanged value, so PropertyChanged fires only
                // for real changes.
                if (Equals(_mainTabContentView, value)) return;
                _mainTabContentView = value;
                OnPropertyChanged();
            }
        }

        private bool _isSlideOutOpen;
        public bool IsSlideOutOpen
        {
            get => _isSlideOutOpen;
            set
            {
                if (_isSlideOutOpen == value) return;
                _isSlideOutOpen = value;
                OnPropertyChanged();
            }
        }

        private string _hamburgerFontIcon;
        public string HamburgerFontIcon
        {
            get => _hamburgerFontIcon;
            set
            {
                if (string.Equals(_hamburgerFontIcon, value, StringComparison.Ordinal)) return;
                _hamburgerFontIcon = value;
                OnPropertyChanged();
            }
        }

        private bool _isLeftNavigationVisible;
        public bool IsLeftNavigationVisible
        {
            get => _isLeftNavigationVisible;
            set
            {
                if (_isLeftNavigationVisible == value) return;
                _isLeftNavigationVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isRightNavigationVisible;
        public bool IsRightNavigationVisible
        {
            get => _isRightNavigationVisible;
            set
            {
                if (_isRightNavigationVisible == value) return;
                _isRightNavigationVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isStatusBoxVisible;
        public bool IsStatusBoxVisible
        {
            get => _isStatusBoxVisible;
            set
            {
                if (_isStatusBoxVisible == value) return;
                _isStatusBoxVisible = value;
                OnPropertyChanged();
            }
        }

        private string _statusBoxHeaderText;
        public string StatusBoxHeaderText
        {
            get => _statusBoxHeaderText;
            set
            {
                if (string.Equals(_statusBoxHeaderText, value, StringComparison.Ordinal)) return;
                _statusBoxHeaderText = value;
                OnPropertyChanged();
            }
        }

        private string _statusBoxContentText;
        public string StatusBoxContentText
        {
            get => _statusBoxContentText;
            set
            {
                if (string.Equals(_statusBoxContentText, value, StringComparison.Ordinal)) return;
                _statusBoxContentText = value;
                OnPropertyChanged();
            }
        }

        private bool _hasTutorialIcon;
        public bool HasTutorialIcon
        {
            get => _hasTutorialIcon;
            set
            {
                if (_hasTutorialIcon == value) return;
                _hasTutorialIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, so until FilterRoutes reads the session, UpdateNotifications reports no
        /// unread items.
        /// </summary>
        private bool _isLoggedOut = true;
        public bool IsLoggedOut
        {
            get => _isLoggedOut;
            set
            {
                if (_isLoggedOut == value) return;
                _isLoggedOut = value;
                OnPropertyChanged();
            }
        }

        private bool _hasUnreadNotifications;
        public bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            set
            {
                if (_hasUnreadNotifications == value) return;
                _hasUnreadNotifications = value;
                OnPropertyChanged();
            }
        }

        public ICommand SlideOutCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand NotificationCommand { get; }
        #endregion Bound properties

        /// <summary>
        /// Opens or closes the slide-out of the main navigation page.
        /// </summary>
        public static void SlideOut(bool open)
        {
            // Before the first instance is built there is no page to open or close, so the call is
            // ignored.
            if (_current == null)
            {
                return;
            }

            _current.IsSlideOutOpen = open;
            _current.UpdateHamburgerIcon();
        }

        /// <summary>
        /// The hamburger shows a back arrow while the slide-out is open, the person icon otherwise.
        /// </summary>
        public void UpdateHamburgerIcon()
        {
            HamburgerFontIcon = IsSlideOutOpen ? StyleSheetValues.FontIcons.NavigationBackArrow : StyleSheetValues.FontIcons.Person;
        }

        /// <summary>
        /// Shows the page of route primary:secondary, with its tab bars.
        /// </summary>
        public void Navigate(int primary, int secondary)
        {
            var routes = NavigationService.NavigationRoutes;
            // Without routes nothing is rebuilt; the previous page, bars and indices stay as they
            // were.
            if (routes == null)
            {
                return;
            }

            SlideOut(false);
            // Primary tabs are the enabled routes without a ViewType; the pages of a tab are the
            // enabled routes with one.
            _primaryTabs = routes.Routes.Values
                .Where(item => item.IsEnabled && item.ViewType == null)
                .OrderBy(item => item.PrimaryTabIndex)
                .ToList();
            if (_primaryTabs.Count == 0)
            {
                return;
            }

            // Clamps the request into range: with 4 primary tabs, 7 becomes 3 and -2 becomes 0.
            // Pages are then matched on a PrimaryTabIndex equal to this clamped position.
            primary = Math.Max(0, Math.Min(primary, _primaryTabs.Count - 1));
            _secondaryTabs = routes.Routes.Values
                .Where(item => item.IsEnabled && item.ViewType != null && item.PrimaryTabIndex == primary)
                .OrderBy(item => item.SecondaryTabIndex)
                .ToList();
            // With no pages, Min gives -1 and Max lifts it to 0, so _secondaryIndex is 0 while the
            // list is empty; UpdateSecondaryTabBar guards that case.
            secondary = Math.Max(0, Math.Min(secondary, _secondaryTabs.Count - 1));

            _primaryIndex = primary;
            _secondaryIndex = secondary;

            var content = routes.GetViewContent(primary, secondary);
            _pageHost.Content = content;

            UpdatePrimaryTabBar();
            UpdateSecondaryTabBar();
            // With 3 pages at index 0, only the right arrow shows; at index 2, only the left. With
            // no pages neither shows, since 0 < -1 is false.
            IsLeftNavigationVisible = _secondaryIndex > 0;
            IsRightNavigationVisible = _secondaryIndex < _secondaryTabs.Count - 1;
            UpdateStatusBox();
            UpdateNotifications();

            if (content?.BindingContext is BasePageModel pageModel)
            {
                NavigationService.OnNavigated(pageModel);
            }
            // The help icon appears only when the page contains a TutorialView reporting
            // IsAvailable; a page without one yields false.
            HasTutorialIcon = FindTutorial(content)?.IsAvailable ?? false;
        }

        /// <summary>
        /// Login and logout both rebuild navigation the same way, ending on the first page of the
        /// first tab.
        /// </summary>
        public async Task OnLogin()
        {
            await ResetNavigation();
        }

        public async Task OnLogout()
        {
            await ResetNavigation();
        }

        /// <summary>
        /// Refreshes the bell and status box on every call, before the first-call check.
        /// </summary>
        public void OnAppearing(object sender, EventArgs e)
        {
            UpdateNotifications();
            UpdateStatusBox();

            // The first appearing follows the constructor, which has already shown the first page.
            if (!_hasAppeared)
            {
                _hasAppeared = true;
                return;
            }

            // Back from a pushed page: the tab's page appears again.
            if (_pageHost.Content?.BindingContext is BasePageModel pageModel)
            {
                NavigationService.OnNavigated(pageModel);
            }
        }

        public void OnDisappearing(object sender, EventArgs e)
        {
            SlideOut(false);
        }

        /// <summary>
        /// After a login, a logout or a switch of account the routes are filtered again, the cached
        /// pages (built for the other login state or contract type) are dropped and the first tab is shown.
        /// </summary>
        private Task ResetNavigation()
        {
            SlideOut(false);
            FilterRoutes();
            // Pages are dropped after the routes are filtered and before Navigate, so the page
            // shown at 0:0 is not a cached one.
            NavigationService.InvalidatePages();
            Navigate(0, 0);
            // All steps run synchronously; the completed task only lets awaiting callers and the
            // async message handler use this method.
            return Task.FromResult(true);
        }

        private void FilterRoutes()
        {
            // Session data is reloaded first, so IsLoggedOut reads the current session; with no
            // user info the page counts as logged out.
            LoadInternalData();
            IsLoggedOut = SessionInfo.UserInfo?.IsLoggedOut ?? true;
            NavigationService.NavigationRoutes?.FilterBusinessLogic();
        }

        private void NavigateSecondary(int secondary)
        {
            // Rejects -1 (a swipe right on the first page, or an unknown bar name), Count (a swipe
            // left on the last page) and the page already shown, so none of them rebuilds the
            // view.
            if (secondary < 0 || secondary >= _secondaryTabs.Count || secondary == _secondaryIndex)
            {
                return;
            }

            Navigate(_primaryIndex, secondary);
        }

        private void ShowHelp()
        {
            var tutorial = FindTutorial(_pageHost.Content);
            // A found tutorial implies non-null Content, since FindTutorial returns null for null,
            // so reading BindingContext here cannot hit a null Content.
            if (tutorial == null || !(_pageHost.Content.BindingContext is BasePageModel pageModel))
            {
                return;
            }

            pageModel.ShowTutorial = true;
            tutorial.Restart();
        }

        private void UpdatePrimaryTabBar()
        {
            // The bar is rebuilt from scratch on every Navigate; without clearing, views and
            // columns would pile up on each call.
            _primaryTabBar.Children.Clear();
            _primaryTabBar.ColumnDefinitions.Clear();

            for (var index = 0; index < _primaryTabs.Count; index++)
            {
                var tab = _primaryTabs[index];
                var selected = index == _primaryIndex;
                var fontColor = selected ? StyleSheetValues.FunctionColors.PrimarySelectedTabFontColor : StyleSheetValues.FunctionColors.PrimaryTabFontColor;

                var tabView = new StackLayout
                {
                    Padding = new Thickness(0, 5),
                    Spacing = 0,
                    BackgroundColor = selected ? StyleSheetValues.FunctionColors.PrimarySelectedTabBackground : StyleSheetValues.FunctionColors.PrimaryTabBackground
                };
                tabView.Children.Add(new Label
                {
                    Text = tab.FontIcon,
                    FontFamily = tab.FontIconFamily,
                    FontSize = StyleSheetValues.IconFontSize,
                    TextColor = fontColor,
                    HorizontalTextAlignment = TextAlignment.Center
                });
                tabView.Children.Add(new Label
                {
                    Text = TabTitle(tab),
                    FontSize = StyleSheetValues.FontSizes.FontSize6,
                    TextColor = fontColor,
                    HorizontalTextAlignment = TextAlignment.Center
                });

                // Copies the loop index for the handler. A for-loop variable is shared by all
                // iterations, so without the copy every tab would ask for Count, which Navigate
                // clamps to the last tab.
                var primary = index;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Navigate(primary, 0);
                tabView.GestureRecognizers.Add(tap);

                // Star columns split the width evenly, so 4 tabs get a quarter each.
                _primaryTabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _primaryTabBar.Children.Add(tabView, index, 0);
            }
        }

        private void UpdateSecondaryTabBar()
        {
            // A tab with a single page needs no page bar.
            _secondaryTabBar.IsVisible = _secondaryTabs.Count > 1;
            // With no pages, _secondaryIndex is still 0, so indexing the empty list below would
            // throw; this return avoids that.
            if (_secondaryTabs.Count == 0)
            {
                return;
            }

            _secondaryTabBar.DefaultButton = _secondaryTabs[_secondaryIndex].Description;
            // Buttons are the page descriptions joined by commas, for example "A,B,C"; the
            // constructor's Command maps a tapped name back through the same descriptions.
            _secondaryTabBar.Buttons = string.Join(",", _secondaryTabs.Select(tab => tab.Description));
        }

        /// <summary>
        /// The Finances and Pay tabs are named after what the customer can do there.
        /// </summary>
        private string TabTitle(NavigationItem tab)
        {
            // Prepaid only when logged in and IsNotPrepaid is false; logged-out users always see
            // Bills and Pay.
            var isPrepaid = IsLoggedIn && !IsNotPrepaid;
            switch (tab.ViewNameId)
            {
                case NavPageNames.FinancesTab:
                    return isPrepaid ? "Balance" : "Bills";
                case NavPageNames.PayTab:
                    return isPrepaid ? "Buy" : "Pay";
                default:
                    return tab.Description;
            }
        }

        private void UpdateStatusBox()
        {
            // With no session or when logged out, the box is hidden and both texts are emptied.
            if (SessionInfo.UserInfo == null || SessionInfo.UserInfo.IsLoggedOut)
            {
                IsStatusBoxVisible = false;
                StatusBoxHeaderText = string.Empty;
                StatusBoxContentText = string.Empty;
                return;
            }

            StatusBoxHeaderText = "Account " + SessionInfo.PrimaryAccountNumber;
            // Null when no primary property info is loaded, which leaves the content text null.
            StatusBoxContentText = SessionInfo.PrimaryPropertyInfo?.Location;
            IsStatusBoxVisible = true;
        }

        private void UpdateNotifications()
        {
            try
            {
                // When logged out, the && short-circuits, so the repository is not queried.
                HasUnreadNotifications = !IsLoggedOut && DataRepositoryService.NotificationRepository.AmountOfUnreadNotifications() > 0;
            }
            catch (Exception e)
            {
                // A failure is logged and clears the bell rather than escaping into Navigate,
                // OnAppearing or the constructor.
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                HasUnreadNotifications = false;
            }
        }

        /// <summary>
        /// The page's tutorial overlay, when it has one.
        /// </summary>
        private static TutorialView FindTutorial(Element element)
        {
            if (element == null)
            {
                return null;
            }

            if (element is TutorialView tutorial)
            {
                return tutorial;
            }

            // Searches depth-first through the logical children via IElementController; the first
            // TutorialView in child order is returned.
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var found = FindTutorial(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
