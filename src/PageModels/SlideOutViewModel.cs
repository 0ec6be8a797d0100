/*
 * Backs the app's slide-out menu, exposing login state, a summary of the primary account and
 * property, billing delivery details, contact details and concession cards as bindable properties.
 * The constructor resolves the navigation and pop-up services, wires the commands, subscribes to
 * messaging-center messages and performs the first load. Login, logout, address-change and
 * relevant server-sync messages all lead to LoadData, which rereads session info and local
 * repositories on the main thread. Commands navigate elsewhere, log out or delete a concession
 * card, and the last two report progress through IsBusy.
 */
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using BralaVik.RestClient.Clients;
using BralaVik.Helpers;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using BralaVik.Data.Models;
using System;
using System.Windows.Input;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Models;
using HP = BralaVik.RestClient.HostApiData;

namespace BralaVik.PageModels
{
    public class SlideOutViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoggedIn { get; set; } = false;
        public bool HasPin { get; set; } = false;
        /// <summary>
        /// True only when a PIN exists and nobody is logged in, e.g. HasPin true and IsLoggedIn
        /// false shows login; with no PIN, RegisterVisible takes over instead.
        /// </summary>
        public bool LoginVisible { get { return HasPin && !IsLoggedIn; } }
        public bool RegisterVisible { get { return !HasPin && !IsLoggedIn; } }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// ShowOverdue, ShowTotalOwing and TotalOwing are copied from the primary account by
        /// UpdateAccountInfo and are not computed here.
        /// </summary>
        public bool ShowOverdue { get; set; } = false;
        public bool ShowTotalOwing { get; set; } = false;
        public double TotalOwing { get; set; } = 0;
        public string Location { get; set; }
        public string PropertyInfoString { get; set; }
        public DateTime? FinalDate { get; set; } = null;

        public bool HasMultipleProperties { get; set; } = false;

        public string PrimaryLocation { get; set; }

        /// <summary>
        /// Set by UpdateUserInfo with the same non-"Prepaid" test used for IsNotPrepaid, so the two
        /// normally agree after a load.
        /// </summary>
        public bool ShowDeliveryChannel { get; set; } = true;
        public string CurrentBillingChannelType { get; set; }
        public string CurrentBillingAddress { get; set; }
        public bool HasPostalAddress { get; set; } = false;
        public string Email { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string WorkPhone { get; set; }

        public bool IsNotPrepaid { get; set; } = false;

        public bool IsBusy { get; set; } = false;
        /// <summary>
        /// Only Logout sets this text, and it is not cleared afterwards.
        /// </summary>
        public string BusyMessage { get; set; }


        public bool IsConcessionFeatureEnabled { get; set; } = false;
        public bool HasConcessions { get; set; } = false;
        /// <summary>
        /// Becomes true only once concession settings have been loaded and the card count is below
        /// their per-NMI limit.
        /// </summary>
        public bool ShowAddConcession { get; set; } = false;

        public ICommand AddConcessionCommand { get; set; }
        public ICommand RemoveConcessionCommand { get; set; }
        public ICommand SelectPropertyCommand { get; set; }
        public ObservableCollection<ConcessionCard> Concessions { get; set; }

        public ICommand LoginLogoutCommand { get; set; }
        public ICommand RegisterCommand { get; set; }
        public ICommand FeedbackContactsNotCorrectCommand { get; protected set; }

        private readonly INavigationService _navigationService;
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Kept across loads: it is only refreshed when a concession property exists, so an earlier
        /// value stays in use otherwise.
        /// </summary>
        private ConcessionSettings _concessionSettings;

        public SlideOutViewModel()
        {
            _navigationService = DependencyInjectionManager.Resolve<INavigationService>();
            _popUpService = DependencyInjectionManager.Resolve<IPopUpService>();

            // Commands and subscriptions are set up before the first load, so a message arriving
            // during construction finds handlers in place.
            InitialiseCommands();
            SubscribeMessages();
            LoadData();
        }

        ~SlideOutViewModel()
        {
            // Each call mirrors one subscription in SubscribeMessages; the sender type, argument
            // type and message name must match exactly for MessagingCenter to find and remove it.
            MessagingCenter.Unsubscribe<ServerDataSyncService, ServerDataSyncService.ServerMessageParameter>(this, "NewServerDataReceivedMessage");
            MessagingCenter.Unsubscribe<object>(this, "UserLoggedInMessage");
            MessagingCenter.Unsubscribe<object>(this, "UserLoggedOutMessage");
            MessagingCenter.Unsubscribe<object, string>(this, "PropertyAddressChangedMessage");
        }

        private void InitialiseCommands()
        {


            LoginLogoutCommand = new Command(async () => await LoginLogout());
            RegisterCommand = new Command(async () => await Register());
            SelectPropertyCommand = new Command(async () => await ShowAccountList());
            AddConcessionCommand = new Command(async () => await _navigationService.PushAsync<ConcessionCardEntryPage>());
            // The command parameter is passed through as the card to remove, so the binding must
            // supply a ConcessionCard.
            RemoveConcessionCommand = new Command(async (card) => await RemoveConcession(card));
            // Opens the feedback form with its topic and subtopic already chosen, so the user
            // lands on the request to update their details.
            FeedbackContactsNotCorrectCommand = new Command(async () => await _navigationService.GoToAsync(NavPageNames.UserFeedbackForm, new UserFeedbackPageModel.NavigationTypeInputParameter
            {
                Topic = "RequestAssistance",
                SubTopic = "UpdateMyDetails",
            }));
        }


        private async Task ShowAccountList()
        {
            await _navigationService.GoToAsync(NavPageNames.Accounts);
        }

        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<ServerDataSyncService, ServerDataSyncService.ServerMessageParameter>(
                    this,
                    "NewServerDataReceivedMessage",
                    GotNewData);

            MessagingCenter.Subscribe<object>(this, "UserLoggedInMessage", async (obj) => await OnLogin());
            MessagingCenter.Subscribe<object>(this, "UserLoggedOutMessage", async (obj) => await OnLogout());
            // The new account number sent with the message is ignored; the primary account is
            // reread from session info instead.
            MessagingCenter.Subscribe<object, string>(this, "PropertyAddressChangedMessage", (obj, newAccountNumber) => LoadData());
        }

        private void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Only account, usage and concession syncs affect what this menu shows, so other sync
            // services do not trigger a reload.
            if (sender is AccountsDataSyncService ||
                 sender is UsageDataSyncService ||
                 sender is ConcessionDataSyncService)
            {
                LoadData();
            }

        }

        private void LoadData()
        {

            // All property updates happen on the UI thread, so callers on background threads
            // (message handlers, sync callbacks) can call this directly.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Read before the logged-out check so LoginVisible and RegisterVisible are correct
                // even when logged out.
                HasPin = LocalSettings.HasPIN;
                if (SessionInfo.UserInfo.IsLoggedOut)
                {
                    // On logout only these three flags are reset and the method returns, so
                    // account, contact and card values from the previous session stay in their
                    // properties.
                    IsLoggedIn = false;
                    IsNotPrepaid = false;
                    HasConcessions = false;
                    return;
                }
                try
                {
                    // If there is no primary property yet, nothing is updated and IsLoggedIn keeps
                    // its previous value.
                    if (SessionInfo.PrimaryPropertyInfo != null)
                    {
                        IsLoggedIn = true;
                        // Plain string comparison: any contract type other than exactly "Prepaid",
                        // including null, counts as not prepaid.
                        IsNotPrepaid = SessionInfo.PrimaryPropertyInfo.ContractType != "Prepaid";

                        HasMultipleProperties = SessionInfo.UserInfo.HasMultipleActiveProperties || SessionInfo.UserInfo.HasMultipleAccounts;
                        UpdateAccountInfo();
                        UpdateUserInfo();

                        // A new collection is built on every load and replaces Concessions, so it
                        // stays empty when there is no concession property.
                        var cards = new ObservableCollection<ConcessionCard>();
                        if (SessionInfo.ConcessionPropertyInfo != null)
                        {
                            _concessionSettings = DataRepositoryService.ConcessionRepository.GetSettings();
                            // Cards are fetched from the local repository by the concession
                            // property's consumer number and each gets that property's number and
                            // location.
                            var concessionNMIs = DataRepositoryService.ConcessionRepository.GetCards(SessionInfo.ConcessionPropertyInfo.ConsumerNumber);
                            foreach (var nmi in concessionNMIs)
                            {
                                var card = new ConcessionCard
                                {
                                    CardType = nmi.CardType,
                                    CardNumber = nmi.ConcessionCardNumber,
                                    ConsumerNMI = SessionInfo.ConcessionPropertyInfo.ConsumerNumber,
                                    ConsumerNMILocation = SessionInfo.ConcessionPropertyInfo.Location,
                                };

                                cards.Add(card);
                            }
                        }
                        Concessions = cards;
                        // Example: with MaxCardsPerNMI 2, one stored card shows the add option and
                        // a second card hides it; with no settings it stays hidden.
                        ShowAddConcession = _concessionSettings != null && Concessions.Count < _concessionSettings.MaxCardsPerNMI;
                        HasConcessions = Concessions.Count > 0;
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading session or repository data is logged and
                    // swallowed, leaving whatever properties were already set.
                    Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                }

            });

        }

        private async Task RemoveConcession(object card)
        {
            // The pop-up is shown before the card is used, and a cancelled choice returns before
            // any network call.
            var concessionCard = card as ConcessionCard;
            if (!await _popUpService.Choice("Remove your concession card details from your primary address?", "Yes"))
            {
                return;
            }

            IsBusy = true;
            try
            {
                var response = await NordeVelBillingClient.ConcessionCardDeleteAsync(concessionCard.CardNumber, concessionCard.ConsumerNMI);
                // Only the exact error code "Ok" counts as success; any other code is shown to the
                // user and the local card is kept.
                if (response.ErrorCode != "Ok")
                {
                    await _popUpService.Alert($"Error removing concession\n{response.ErrorCode}.\n\nPlease try again");
                    return;
                }

                // The local copy is removed only after the server confirms, and LoadData then
                // rebuilds Concessions and the add and has-card flags.
                DataRepositoryService.ConcessionRepository.RemoveCard(concessionCard.CardNumber);
                LoadData();
            }
            catch (Exception ex)
            {
                await _popUpService.Alert($"Error removing concession.\n\nPlease try again");
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
            finally
            {
                // Runs on every exit path, including the early return after an error code, so the
                // busy indicator always clears.
                IsBusy = false;
            }

        }
        private async Task LoginLogout()
        {
            // The same session flag drives both this choice and LoadData's logged-out branch, so
            // the button acts on the current session state.
            if (SessionInfo.UserInfo.IsLoggedOut)
            {
                await Login();
            }
            else
            {
                await Logout();
            }
        }

        private async Task Register()
        {
            await _navigationService.PushAsync<StartPage>();
        }

        private async Task Login()
        {
            await _navigationService.PushAsync<PinPage>();
        }

        private async Task Logout()
        {
            if (await _popUpService.Choice("Are you sure you want to log out?"))
            {
                // The logout action is tracked once the user confirms, before the server call
                // runs.
                DALTAVOTracker.Action(HP.ActionNames.Logout, new Dictionary<string, string>());
                IsBusy = true;
                BusyMessage = "Logging out";
                try
                {
                    await DataSyncService.GetInstance().Logout();
                }
                catch (Exception e)
                {
                    var logoutSucceeded = true;
                    var msg = e.Message;
                    // An exception counts as a successful logout when its message is empty or
                    // mentions "unauthorized" in any case, e.g. "401 Unauthorized"; any other
                    // message counts as a failure.
                    if (!string.IsNullOrEmpty(msg) && !msg.ToLower().Contains("unauthorized"))
                    {
                        logoutSucceeded = false;
                    }

                    if (!logoutSucceeded)
                    {
                        await _popUpService.Alert("Error logging out, " + msg + ".\n\nPlease try again");
                        IsBusy = false;
                        return;
                    }
                }
                finally
                {
                    // Navigates home and closes the slide-out after the logout attempt; the menu's
                    // own data is refreshed separately through the logged-out message handler.
                    await _navigationService.GoToAsync(NavPageNames.Home);
                    MainNavigationPageModel.SlideOut(false);

                    IsBusy = false;
                }
            }
        }

        private async Task OnLogin()
        {
            // No awaiting happens here; LoadData only queues its work on the main thread.
            LoadData();
        }

        private async Task OnLogout()
        {
            LoadData();
        }

        private async Task OnAddressChange()
        {
            LoadData();
        }

        /// <summary>
        /// Assumes PrimaryAccount and PrimaryPropertyInfo are both set; LoadData checks only the
        /// property, and any exception from a missing account is caught by its handler.
        /// </summary>
        public void UpdateAccountInfo()
        {
            AccountNumber = SessionInfo.PrimaryAccountNumber;
            AccountName = SessionInfo.PrimaryAccountName;
            ShowOverdue = SessionInfo.PrimaryAccount.ShowOverdue;
            ShowTotalOwing = SessionInfo.PrimaryAccount.ShowTotalOwing;
            TotalOwing = SessionInfo.PrimaryAccount.TotalOwing;
            Location = SessionInfo.PrimaryPropertyInfo.Location;
            PropertyInfoString = SessionInfo.PrimaryPropertyInfo.PropertyInfoString;

            FinalDate = SessionInfo.PrimaryPropertyInfo.FinalDate;
        }

        private void UpdateUserInfo()
        {
            // Location falls back from the primary property to the primary account and stays empty
            // when the user is logged out or neither has one.
            PrimaryLocation = string.Empty;
            if (!SessionInfo.UserInfo.IsLoggedOut)
            {
                if (SessionInfo.PrimaryPropertyInfo?.Location != null)
                {
                    PrimaryLocation = SessionInfo.PrimaryPropertyInfo.Location;
                }
                else if (SessionInfo.PrimaryAccountLocation != null)
                {
                    PrimaryLocation = SessionInfo.PrimaryAccountLocation;
                }
            }


            ShowDeliveryChannel = SessionInfo.PrimaryPropertyInfo.ContractType != "Prepaid";

            // Maps the account's channel code to a display word: "Postal" gives "paper" and sets
            // HasPostalAddress, "Email" gives "email", and any other value gives an empty word.
            switch (SessionInfo.PrimaryAccount.CurrentBillingChannelType)
            {
                case "Postal":
                    {
                        CurrentBillingChannelType = "paper";
                        HasPostalAddress = true;
                        break;
                    }
                case "Email":
                    {
                        CurrentBillingChannelType = "email";
                        HasPostalAddress = false;
                        break;
                    }
                default:
                    {
                        CurrentBillingChannelType = string.Empty;
                        CurrentBillingAddress = "No delivery method configured";
                        HasPostalAddress = false;
                        break;
                    }

            }


            // The billing address is always taken from the primary account after the switch,
            // whichever channel type was found.
            CurrentBillingAddress = SessionInfo.PrimaryAccount.CurrentBillingAddress;

            // Contact details are copied as they are, including nulls, for display in the menu.
            Email = SessionInfo.UserInfo.Email;
            HomePhone = SessionInfo.UserInfo.HomePhone;
            MobilePhone = SessionInfo.UserInfo.MobilePhone;
            WorkPhone = SessionInfo.UserInfo.WorkPhone;
        }

    }
}
