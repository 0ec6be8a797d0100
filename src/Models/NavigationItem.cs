using System.Collections.Generic;
using System.ComponentModel;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;

namespace BralaVik.Models
{
    /// <summary>
    /// Information about navigation items in the MasterPage menu
    /// </summary>
    public class NavigationItem : INotifyPropertyChanged
    {
        /// <summary>
        /// When is the menu item visible in the navigation
        /// </summary>
        public enum VisibleTypEnum
        {
            /// <summary>
            /// Visible only when logged in
            /// </summary>
            LoginOnly,

            /// <summary>
            /// Visible only when logged out
            /// </summary>
            LogoutOnly,

            /// <summary>
            /// Always visible, login or logout
            /// </summary>
            Always
        };

        /// <summary>
        /// Is it a regular item that can navigate to a page, or a group of items
        /// </summary>
        public enum ItemTypEnum
        {
            /// <summary>
            /// Regular item that can navigate to a page
            /// </summary>
            RegularItem,

            /// <summary>
            /// GroupItem contains sub items
            /// </summary>
            GroupItem,
            /// <summary>
            /// SubItem is included under a group item
            /// </summary>
            SubItem
        }

        /// <summary>
        /// Should this navigation item navigate to a web link or to a page
        /// </summary>
        public enum TargetTypEnum
        {
            /// <summary>
            /// Navigates to an external web link (external browser)
            /// </summary>
            ExternalLink,
            /// <summary>
            /// Navigates to a page within the Mobile App
            /// </summary>
            NavigateToPage
        }

        /// <summary>
        /// Setters compare first and raise PropertyChanged only when the value actually changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When is the menu item visible??
        /// </summary>
        public NavigationItem.VisibleTypEnum VisibleWhen
        {
            get { return _visibleTyp; }
            set
            {
                if (_visibleTyp == value)
                    return;

                _visibleTyp = value;
                OnPropertyChanged(nameof(VisibleWhen));
            }
        }

        public List<string> ContractTypes
        {
            get { return _contractTypes; }
            set
            {
                // Equals on two lists compares references. A new list with the same contents
                // raises the event, while changing the current list in place raises nothing.
                if (Equals(ContractTypes, value))
                    return;

                _contractTypes = value;
                OnPropertyChanged(nameof(ContractTypes));
            }
        }

        public List<string> PropertyType
        {
            get { return _propertyType; }
            set
            {
                // Same reference comparison as ContractTypes.
                if (Equals(PropertyType, value))
                    return;

                _propertyType = value;
                OnPropertyChanged(nameof(PropertyType));
            }
        }

        /// <summary>
        /// The item image source, the image to display when collapsed
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return _itemImageSource;
            }
            set
            {
                // Static Equals accepts null on either side, so first setting or clearing the
                // image works.
                if (Equals(_itemImageSource, value))
                    return;

                _itemImageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        /// <summary>
        /// The new notification image source, the image to display when collapsed
        /// </summary>
        public ImageSource NewNotifications
        {
            get
            {
                return _newNotifications;
            }
            set
            {
                if (Equals(_newNotifications, value))
                    return;

                _newNotifications = value;
                OnPropertyChanged(nameof(NewNotifications));
            }
        }

        /// <summary>
        /// The type of item this is
        /// </summary>
        public NavigationItem.ItemTypEnum ItemTyp
        {
            get { return _itemTyp; }
            set
            {
                if (_itemTyp == value)
                    return;

                _itemTyp = value;
                OnPropertyChanged(nameof(ItemTyp));
            }
        }

        /// <summary>
        /// The number of notifications
        /// </summary>
        public int AmountOfNewNotifications
        {
            // The count does not update NewNotifications; the two are set separately.
            get { return _amountOfNewNotifications; }
            set
            {
                if (_amountOfNewNotifications == value)
                    return;

                _amountOfNewNotifications = value;
                OnPropertyChanged(nameof(AmountOfNewNotifications));
            }
        }

        /// <summary>
        /// A parameter that may be passed to the target view
        /// </summary>
        public object ViewParameter
        {
            get { return _viewParam; }
            set
            {
                // Static Equals compares boxed value types by value, so setting a boxed 3 over a
                // boxed 3 raises nothing.
                if (Equals(_viewParam, value))
                    return;

                _viewParam = value;
                OnPropertyChanged(nameof(ViewParameter));
            }
        }

        /// <summary>
        /// Is the menu item enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Returns the font icon associated with this navigation item
        /// </summary>
        public string FontIcon
        {
            get { return _fontIcon; }
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change.
                if (string.Equals(_fontIcon, value, System.StringComparison.Ordinal))
                    return;

                _fontIcon = value;
                OnPropertyChanged(nameof(FontIcon));
            }
        }

        public string FontIconFamily
        {
            get { return _fontIconFamily; }
            set
            {
                if (string.Equals(_fontIconFamily, value, System.StringComparison.Ordinal))
                    return;

                _fontIconFamily = value;
                OnPropertyChanged(nameof(FontIconFamily));
            }
        }

        /// <summary>
        /// PrimaryTabIndex and SecondaryTabIndex start at -1 until assigned.
        /// </summary>
        public int PrimaryTabIndex
        {
            get { return _primaryTabIndex; }
            set
            {
                if (_primaryTabIndex == value)
                    return;

                _primaryTabIndex = value;
                OnPropertyChanged(nameof(PrimaryTabIndex));
            }
        }

        public int SecondaryTabIndex
        {
            get { return _secondaryTabIndex; }
            set
            {
                if (_secondaryTabIndex == value)
                    return;

                _secondaryTabIndex = value;
                OnPropertyChanged(nameof(SecondaryTabIndex));
            }
        }

        /// <summary>
        /// The title of the menu item in the Navigation menu
        /// </summary>
        public string Description
        {
            get { return _itemTitle; }
            set
            {
                if (string.Equals(_itemTitle, value, System.StringComparison.Ordinal))
                    return;

                _itemTitle = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public TargetTypEnum TargetTyp
        {
            get { return _targetTyp; }
            set
            {
                if (_targetTyp == value)
                    return;

                _targetTyp = value;
                OnPropertyChanged(nameof(TargetTyp));
            }
        }

        /// <summary>
        /// The URL of the external link
        /// </summary>
        public string ExternalLink
        {
            get { return _targetLink; }
            set
            {
                if (string.Equals(_targetLink, value, System.StringComparison.Ordinal))
                    return;

                _targetLink = value;
                OnPropertyChanged(nameof(ExternalLink));
            }
        }

        // Constructor
        public NavigationItem(NavPageNames viewName, System.Type viewType = null)
        {
            // The target view name and type are fixed here and cannot change later. viewType may
            // be left null.
            ViewNameId = viewName;
            ViewType = viewType;
        }

        /// <summary>
        /// Gets the view name for the target view
        /// </summary>
        public NavPageNames ViewNameId { get; }

        /// <summary>
        /// Gets the view type for the target view
        /// </summary>
        public System.Type ViewType { get; }

        #region Private member variables
        /// <summary>
        /// Defaults to RegularItem, the first enum member, until ItemTyp is set.
        /// </summary>
        private ItemTypEnum _itemTyp;

        /// <summary>
        /// Both lists stay null until assigned.
        /// </summary>
        private List<string> _contractTypes;
        private List<string> _propertyType;

        private string _targetLink;
        /// <summary>
        /// Set explicitly because the enum's default value would be ExternalLink.
        /// </summary>
        private TargetTypEnum _targetTyp = TargetTypEnum.NavigateToPage;
        private string _itemTitle;
        /// <summary>
        /// Defaults to LoginOnly, the first enum member, until VisibleWhen is set.
        /// </summary>
        private VisibleTypEnum _visibleTyp;
        
        ImageSource _itemImageSource;
        ImageSource _newNotifications;
        private int _amountOfNewNotifications;
        object _viewParam;
        /// <summary>
        /// False by default, so a new item is disabled until IsEnabled is set.
        /// </summary>
        bool _enabled;
        private string _fontIcon;
        private string _fontIconFamily;

        /// <summary>
        /// Returns the Primary tab index that should be selected when navigating to the page
        /// </summary>
        private int _primaryTabIndex = -1;

        /// <summary>
        /// Returns the Secondary (subtab) index that should be selected when navigating to the page
        /// </summary>
        private int _secondaryTabIndex = -1;

        #endregion
    }

}
