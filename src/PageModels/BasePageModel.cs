/*
 * Base class for page view models. It holds bindable page state (login, prepaid, tutorial, busy,
 * title and icon) and raises PropertyChanged when that state changes. The constructor resolves the
 * navigation and pop-up services, sets the page name, derives login state from SessionInfo and
 * decides whether to show the tutorial. ViewIsAppearing subscribes to server-data, login and
 * logout messages, may track navigation and check a pending payment, then refreshes login state
 * and awaits LoadData. ViewIsDisappearing removes the same three subscriptions. Subclasses extend
 * behaviour by overriding Init, GotNewData, LoggedIn, LoggedOut and LoadData.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Base page model class.
    /// </summary>
    public class BasePageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The NavigationService instance used to access page services, like navigation.
        /// </summary>
        /// <value>The <see cref="INavigationService"/>instance.</value>
        protected INavigationService NavigationService { get; }

        /// <summary>
        /// Resolved once in the constructor, like NavigationService; it is get-only, so it cannot
        /// be replaced afterwards.
        /// </summary>
        protected IPopUpService PopUpService { get; }

        /// <summary>
        /// Backing field for TutorialButtonText, which starts as "Got it" until a subclass or
        /// binding sets another value.
        /// </summary>
        private string gotItString = "Got it";

        /// <summary>
        /// Starts false; the constructor switches it on when this page's tutorial preference is not
        /// stored as true.
        /// </summary>
        private bool showTutorial = false;
        public bool ShowTutorial
        {
            get => showTutorial;
            set
            {
                if (showTutorial == value)
                {
                    return;
                }

                showTutorial = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowTutorial)));
            }
        }

        public string TutorialButtonText
        {
            get => gotItString;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new value
                // and raises the event.
                if (String.Equals(gotItString, value, StringComparison.Ordinal))
                {
                    return;
                }
                gotItString = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TutorialButtonText)));
            }
        }

        private bool isNotPrepaid;
        public bool IsNotPrepaid
        {
            get => isNotPrepaid;
            set
            {
                if (isNotPrepaid == value)
                {
                    return;
                }

                isNotPrepaid = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNotPrepaid)));
            }
        }

        private bool isLoggedIn;
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                if (isLoggedIn == value)
                {
                    return;
                }

                isLoggedIn = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoggedIn)));
            }
        }

        private bool newNotification = false;
        protected bool NewNotification
        {
            get => newNotification;
            set
            {
                if (newNotification == value)
                {
                    return;
                }

                newNotification = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NewNotification)));
            }
        }

        private ICommand termsAndConditionsCommand;
        public ICommand TermsAndConditionsCommand
        {
            get => termsAndConditionsCommand;
            set
            {
                // The static object.Equals accepts null on either side, so clearing or first
                // setting the command needs no null checks.
                if (Equals(termsAndConditionsCommand, value))
                {
                    return;
                }

                termsAndConditionsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TermsAndConditionsCommand)));
            }
        }

        /// <summary>
        /// Rerive state data from the app or from local settings
        /// </summary>
        public void LoadInternalData()
        {
            // Both UserInfo and a non-null contract type are required. For example, UserInfo
            // present but ContractType null skips this block and ends logged out.
            if (SessionInfo.UserInfo != null && SessionInfo.PrimaryPropertyInfo?.ContractType != null)
            {
                if (!SessionInfo.UserInfo.IsLoggedOut)
                {
                    IsLoggedIn = true;
                    // Case-sensitive comparison: only exactly "Prepaid" counts as prepaid, so any
                    // other contract text sets IsNotPrepaid to true.
                    IsNotPrepaid = SessionInfo.PrimaryPropertyInfo.ContractType != "Prepaid";
                    return;
                }

            }

            // Reached when session data is incomplete or the user is logged out; both flags are
            // reset together.
            IsLoggedIn = false;
            IsNotPrepaid = false;
            
        }

        /// <summary>
        /// Property changed event for the View Model
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the <see cref="PropertyChanged"/> event for the given property
        /// </summary>
        /// <param name="eventArgs">Name of the property that changed</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the null-conditional makes this a no-op.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raise the <see cref="PropertyChanged"/> event for the named property
        /// </summary>
        /// <param name="propertyName">Name of the property that changed; the caller's name when omitted</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When called without an argument, CallerMemberName supplies the calling member's
            // name, so a property setter can call OnPropertyChanged() bare.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empty hook; the base class ignores the parameter and only overrides use it.
        /// </summary>
        public virtual void Init(object parameter)
        {
            
        }

        /// <summary>
        /// Event handler for view appearing
        /// </summary>
        /// <param name="sender">Senders object</param>
        /// <param name="e" />
        public virtual async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Listen for server data new data message
            MessagingCenter.Subscribe<ServerDataSyncService, ServerDataSyncService.ServerMessageParameter>(
                this,
                ServerDataSyncService.NewServerDataReceivedMessage,
                GotNewData);

            // Listen for logged in event
            MessagingCenter.Subscribe<object>(
                this,
                "UserLoggedInMessage",
                (obj) =>
                {
                    // The handlers route to the virtual LoggedIn and LoggedOut, whose base
                    // versions re-read session state through LoadInternalData.
                    LoggedIn();
                });
            // Listen for log out event
            MessagingCenter.Subscribe<object>(
                this,
                "UserLoggedOutMessage",
                (obj) =>
                {
                    LoggedOut();
                });

            // ComponentView models skip navigation tracking and the payment check, but they still
            // subscribe to messages and load data below.
            if (Name != NavPageNames.ComponentView)
            {
                // Track the page navigation but only if the initial page navigation has occurred...
                if (e != null)
                {
                    // Callers that pass null EventArgs skip tracking for this appearance.
                    DALTAVOTracker.PageNavigate(this);
                }
                
                
                // Validate any pending payment transactions from when the app crashed
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && LocalSettings.PendingPaymentTransactionId != null)
                {
                    // Lowercase "prepaid" from LocalSettings selects the buy-flow check. Any other
                    // value, including null, falls through to the pay-flow check.
                    if (LocalSettings.ContractType == "prepaid")
                    {
                        // Awaited, so the transaction check completes before login state is
                        // refreshed and LoadData runs.
                        await BuyPowerCardPageModel.CheckTransactionStatus(
                            LocalSettings.PendingPaymentTransactionId);
                    }
                    else
                    {
                        await PayPowerCardPageModel.CheckTransactionStatus(
                            LocalSettings.PendingPaymentTransactionId);
                    }
                }
            }

            // Refreshed before LoadData so that overrides of LoadData see the current IsLoggedIn
            // and IsNotPrepaid. Because the method is async void, its caller cannot await it and
            // regains control at the first await that is not yet complete.
            LoadInternalData();

            await LoadData();
        }

        /// <summary>
        /// Undoes each subscription made in ViewIsAppearing, using the same sender and argument
        /// types and message names. Without this, a hidden page model would still react to sync and
        /// login messages.
        /// </summary>
        public virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Remove message subscriptions
            MessagingCenter.Unsubscribe<ServerDataSyncService, ServerDataSyncService.ServerMessageParameter>(
                this,
                ServerDataSyncService.NewServerDataReceivedMessage);
            // These message strings must match the ones used in ViewIsAppearing exactly, or the
            // subscription stays in place.
            MessagingCenter.Unsubscribe<object>(
                this,
                "UserLoggedInMessage");
            MessagingCenter.Unsubscribe<object>(
                this,
                "UserLoggedOutMessage");
        }

        /// <summary>
        /// Default ignores server sync messages; overrides receive the sender and its message
        /// parameter.
        /// </summary>
        protected virtual void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
        }

        /// <summary>
        /// Default re-derives IsLoggedIn and IsNotPrepaid from SessionInfo after a logout message.
        /// </summary>
        protected virtual void LoggedOut()
        {
            LoadInternalData();
        }

        /// <summary>
        /// Default re-derives state after a login message, the same way as LoggedOut.
        /// </summary>
        protected virtual void LoggedIn()
        {
            LoadInternalData();
        }

        public virtual Task LoadData()
        {
            // Returns an already completed task, so the await in ViewIsAppearing continues
            // straight on when no override exists.
            return Task.FromResult(true);
        }

        private string icon;
        public string Icon
        {
            get => icon;
            set
            {
                if (String.Equals(icon, value, StringComparison.Ordinal))
                {
                    return;
                }
                icon = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        private string busyMessage;
        public string BusyMessage
        {
            get => busyMessage;
            set
            {
                if (String.Equals(busyMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                busyMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BusyMessage)));
            }
        }

        /// <summary>
        /// Holds IllegalNavPageId until the constructor assigns the model's page name.
        /// </summary>
        private NavPageNames name = NavPageNames.IllegalNavPageId;
        public NavPageNames Name
        {
            get => name;
            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Starts empty rather than null, so bindings to Title get a string from the start.
        /// </summary>
        private string title = string.Empty;

        public string Title
        {
            get => title;
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        protected BasePageModel(NavPageNames modelName)
        {
            // Initialise services
            NavigationService = DependencyInjectionManager.Resolve<INavigationService>();
            // Both services are resolved before any property is set, so overridden members running
            // later can rely on them.
            PopUpService = DependencyInjectionManager.Resolve<IPopUpService>();
            // Name is set before LoadInternalData and before the tutorial check, which builds its
            // preference key from the same modelName.
            Name = modelName;

            // Initialise properties for this view
            LoadInternalData();
            // The Command wraps an async lambda, so executing it starts opening the PDF and
            // returns without waiting for it.
            TermsAndConditionsCommand = new Command(async () => await PdfHelper.OpenTermsAndConditions());

            // The preference key joins the TutorialShownAlready key text with the page name,
            // giving each page its own flag. A missing key defaults to false, which shows the
            // tutorial. Nothing in this class writes the flag.
            if (!Preferences.Get(AppDataPersistenceKeys.TutorialShownAlready.ToString() + modelName.ToString(), false))
            {
                ShowTutorial = true;
            }
        }
    }
}
