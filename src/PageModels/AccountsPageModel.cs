/*
 * Lists every property of every account in the user's session and lets the user remove an account,
 * switch the selected property or call the support line. LoadData flattens the session's accounts
 * into one PropertyInfo list, copies account totals onto each entry and moves the selected
 * account's entries to the top. GotNewData reruns LoadData when account or balance data arrive.
 * Selecting an account or a property writes the choice back into SessionInfo and broadcasts
 * PropertyAddressChangedMessage. The commands are created once in the constructor and exposed
 * through notifying properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class AccountsPageModel : BasePageModel
    {
        /// <summary>
        /// SelectProperty sends this message, with the session's primary account number as its
        /// argument.
        /// </summary>
        public const string PropertyAddressChangedMessage = "PropertyAddressChangedMessage";
        public const string NewPropertySelectedMessage = "NewPropertySelectedMessage";
        private ICommand _deleteAccountCommand;
        private ICommand _callUsCommand;
        private ICommand _selectPropertyCommand;
        private ICommand _selectAccountCommand;
        private List<PropertyInfo> _accountDetails;
        private PropertyInfo _currentSelectedProperty;
        private bool _hasMultipleProperties;

        private IRegistrationService _registrationService;
        public ICommand DeleteAccountCommand
        {
            get => _deleteAccountCommand;
            set
            {
                if (Equals(_deleteAccountCommand, value)) return;
                _deleteAccountCommand = value;
                OnPropertyChanged(nameof(DeleteAccountCommand));
            }
        }
        
        public ICommand CallUsCommand
        {
            get => _callUsCommand;
            set
            {
                if (Equals(_callUsCommand, value)) return;
                _callUsCommand = value;
                OnPropertyChanged(nameof(CallUsCommand));
            }
        }

        public ICommand SelectPropertyCommand
        {
            get => _selectPropertyCommand;
            set
            {
                if (Equals(_selectPropertyCommand, value)) return;
                _selectPropertyCommand = value;
                OnPropertyChanged(nameof(SelectPropertyCommand));
            }
        }

        public ICommand SelectAccountCommand
        {
            get => _selectAccountCommand;
            set
            {
                if (Equals(_selectAccountCommand, value)) return;
                _selectAccountCommand = value;
                OnPropertyChanged(nameof(SelectAccountCommand));
            }
        }

        public List<PropertyInfo> AccountDetails
        {
            get => _accountDetails;
            set
            {
                if (Equals(AccountDetails, value)) return;
                _accountDetails = value;
                OnPropertyChanged(nameof(AccountDetails));
            }
        }

        public PropertyInfo CurrentSelectedProperty
        {
            get => _currentSelectedProperty;
            set
            {
                if (Equals(_currentSelectedProperty, value)) return;
                _currentSelectedProperty = value;
                OnPropertyChanged(nameof(CurrentSelectedProperty));
            }
        }

        public bool HasMultipleProperties
    {
        get => _hasMultipleProperties;
        set
        {
            if (_hasMultipleProperties == value) return;
            _hasMultipleProperties = value;
            OnPropertyChanged(nameof(HasMultipleProperties));
        }
    }

        public AccountsPageModel(IRegistrationService registrationService) : base(NavPageNames.OutagesTips)
        {
            Title = "Accounts";
            _registrationService = registrationService;
            InitCommands();
        }

        private void InitCommands()
        {
            // The bound account arrives as the command parameter, and RemoveAccount ignores a null
            // one.
            DeleteAccountCommand = new Command<AccountInfo>( async account => await RemoveAccount(account));
            CallUsCommand = new Command(CallUs);
            SelectPropertyCommand = new Command(OnSelectedProperty);
            // The parameter here is an account number string, not a property.
            SelectAccountCommand = new Command<string>(accountNumber =>
            {
                OnSelectedAccount(accountNumber);
            });
        }

        private void CallUs()
        {
            string phoneNumber = string.Empty;
            var contacts = DataRepositoryService.ContactsRepository.GetList();

            if (contacts != null)
            {
                // Prepaid contracts get the first phone contact under the Prepaid topic. Every
                // other contract type gets the first contact whose name contains residential
                // enquiries, in any letter case.
                if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
                {
                    phoneNumber = contacts.Where(contact => contact.Topic == "Prepaid" && contact.ContactType == "Phone").FirstOrDefault()?.Value;
                }
                else
                {
                    phoneNumber = contacts.Where(contact => contact.Name.ToLower().Contains("residential enquiries")).FirstOrDefault()?.Value;
                }

                // If the contact list is null or no contact matches, the command does nothing and
                // shows no message.
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    try
                    {
                        PhoneDialer.Open(phoneNumber);
                    }
                    catch
                    {
                        //phone dialer not supported
                        PopUpService.Alert("Sorry, your device doesn't support phone calls", "Ok");
                    }
                }
            }
        }

        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Only the account and billing-balance syncs change what this page shows, so data from
            // any other service is ignored.
            if (sender is AccountsDataSyncService || sender is BillingBalanceDataSyncService)
            {
                // LoadData sets bound properties, so it runs directly when already on the main
                // thread and is marshalled onto it otherwise.
                if (MainThread.IsMainThread)
                {
                    LoadData();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await LoadData();
                    });
                }
            }
        }

        private async Task RemoveAccount(AccountInfo selectedAccount)
        {
            if (selectedAccount != null)
            {
                // Nothing changes unless the user confirms with Ok.
                var response = await PopUpService.Choice("This will remove your account from your Brightline Energy app registration only.\n\nWould you like to remove this account?", "Ok", "Cancel");
                if (response)
                {
                    // IsBusy stays set through the removal, the refresh and the message, and is
                    // cleared on both outcomes.
                    IsBusy = true;
                    if (await _registrationService.RemoveAccount(selectedAccount.AccountNumber))
                    {
                        // AccountsDataSyncService is one of the two senders GotNewData reloads on,
                        // so the list can follow the removal.
                        await DataSyncServiceManager.GetInstance().ForceRefresh<AccountsDataSyncService>();
                        await PopUpService.Alert("You have successfully removed this account", "Ok");
                    }
                    else
                    {
                        await PopUpService.Alert("Removing your account failed.\n\nPlease contact Brightline Energy", "Ok");
                    }
                    IsBusy = false;
                }
            }
        }

        public override async Task LoadData()
        {
            var accounts = new List<PropertyInfo>();
            var sessionAccounts = SessionInfo.UserInfo.AccountInfos;
            var primaryAccountNumber = string.Empty;
            int count = 0;

            foreach (var account in sessionAccounts)
            {
                // Only the first property of each account gets ShowHeader set. Later properties
                // keep whatever value the mapping gave them.
                var showOwing = true;
                foreach (var accountProperty in account.Properties)
                {

                    var property = AutoMapperConfig.Mapper.Map<PropertyInfo>(accountProperty);

                    // The property whose consumer number matches the session's primary one is
                    // flagged, and its account number is kept for the reordering below.
                    if (property.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber)
                    {
                        property.IsSelected = true;
                        primaryAccountNumber = account.AccountNumber;
                    }

                    if (showOwing)
                    {
                        property.ShowHeader = true;
                        showOwing = false;
                    }

                    // Account-level fields are copied onto every property of the account, so each
                    // row carries its own account's totals.
                    property.AccountName = account.AccountName;
                    property.AccountNumber = account.AccountNumber;
                    property.ShowOverdue = account.ShowOverdue;
                    property.ShowTotalOwing = account.ShowTotalOwing;
                    property.TotalOwing = account.TotalOwing;
                    property.PrepaidBalance = account.PrepaidBalance;

                    accounts.Add(property);
                    count++;

                }
            }

            // Order the accounts by currrently selected one
            if (accounts != null && accounts.Count > 0)
            {
                // The step is skipped when the first entry already belongs to
                // SessionInfo.PrimaryAccountNumber. The loop itself matches against the account
                // number found above.
                if (accounts[0].AccountNumber != SessionInfo.PrimaryAccountNumber)
                {
                    // The loop scans from the end and moves each entry of the primary account to
                    // the front. index counts the moved entries so they are not rescanned, and
                    // end++ cancels the loop's end-- so the slot just refilled by the shift is
                    // checked again. For example, [X, P1, Y, P2] becomes [P2, X, P1, Y] and then
                    // [P1, P2, X, Y], keeping the primary account's entries in their original
                    // order.
                    for (int index = 0, end = accounts.Count; index < end; end--)
                    {
                        if (accounts[end - 1].AccountNumber == primaryAccountNumber)
                        {
                            accounts.Insert(0, accounts[end - 1]);
                            // Insert shifted every entry right by one, so the original copy now
                            // sits at index end.
                            accounts.RemoveAt(end);

                            index++;
                            end++;
                        }
                    }
                }
            }

            // A new list is assigned on every load, so the setter's Equals check differs and the
            // view is always notified.
            AccountDetails = accounts;
            HasMultipleProperties = SessionInfo.UserInfo.HasMultipleActiveProperties;
        }

        private void OnSelectedAccount(string accountNumber)
        {
            PropertyInfo selectedProperty = null;
            // An unknown account number gives null properties and therefore a null selection,
            // which SelectProperty ignores.
            var properties = SessionInfo.UserInfo.AccountInfos.FirstOrDefault(a => a.AccountNumber == accountNumber)?.Properties;

            if (properties != null && properties.Count() > 0)
            {
                // SessionInfo decides which of the account's properties is primary. If it returns
                // none, the selection is null as well.
                var primaryProperty = SessionInfo.GetPrimaryProperty(properties);
                if (primaryProperty != null)
                {
                    selectedProperty = AutoMapperConfig.Mapper.Map<PropertyInfo>(primaryProperty);
                    // SelectProperty looks the account up by this number, so it is set on the
                    // mapped copy.
                    selectedProperty.AccountNumber = accountNumber;
                }
            }
            SelectProperty(selectedProperty);
        }

        protected void OnSelectedProperty()
        {
            // Uses whatever property the view last wrote into CurrentSelectedProperty.
            SelectProperty(_currentSelectedProperty);
        }

        protected void SelectProperty(PropertyInfo propertyInfo)
        {
            // Only navigate if new selected property
            if (propertyInfo != null && propertyInfo.ConsumerNumber != SessionInfo.PrimaryPropertyInfo.ConsumerNumber)
            {
                // Picking the property that is already primary does nothing, and so does a null
                // selection.
                var accountInfo = SessionInfo.UserInfo.AccountInfos.FirstOrDefault(a => a.AccountNumber == propertyInfo.AccountNumber);
                
                // The session fields are updated before the message is built, so
                // PrimaryAccountNumber is read after the switch.
                SessionInfo.PrimaryPropertyInfo = propertyInfo;
                SessionInfo.PrimaryAccount = accountInfo;
                SessionInfo.HasPropertyBeenSelected = true;
                // The alert is not awaited, so the message is sent while the alert is still
                // showing.
                PopUpService.Alert("You have successfully switched accounts\n\nSelected account will appear on top of list", "Ok");
                MessagingCenter.Send<object, string>(this, PropertyAddressChangedMessage, SessionInfo.PrimaryAccountNumber);
            }
        }

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }
    }
}
