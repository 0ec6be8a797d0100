/*
 * Builds the list shown on the contacts page. LoadData reads every stored contact from the local
 * repository on a background task. It keeps only the contacts whose Topic matches the session's
 * contract type or is "ALL", and wraps each one in a ContactDetail. The finished collection is
 * handed to Contacts in one assignment, so bound views get a single change notification instead of
 * one per item. The constructor also wires a command that opens the internal website page with the
 * "GeneralEnquiries" argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BralaVik.Data.Models; 
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class ContactPageModel : BasePageModel
    {
        public ContactPageModel() : base(BralaVik.RestClient.HostApiData.NavPageNames.Contacts)
        {
            Title = "Contact us";
            GeneralEnquiresCommand = new Command( async () => await NavigationService.PushAsync<InternalWebsitePage>("GeneralEnquiries"));
        }

        #region Command properties

        ICommand _generalEnquiresCommand;

        public ICommand GeneralEnquiresCommand
        {
            get { return _generalEnquiresCommand; }
            protected set
            {
                if (object.Equals(_generalEnquiresCommand, value)) return;
                _generalEnquiresCommand = value;
                OnPropertyChanged(nameof(GeneralEnquiresCommand));
            }
        }
        #endregion

        #region Regular properties
        ObservableCollection<ContactDetail> _contacts;
        public ObservableCollection<ContactDetail> Contacts
        {
            get { return _contacts; }
            set
            {
                // The getter returns _contacts, so this compares against the stored collection,
                // and assigning the same instance again raises nothing.
                if (object.Equals(Contacts, value)) return;
                _contacts = value;
                OnPropertyChanged(nameof(Contacts));
            }
        }

        #endregion

        #region methods

        public override async Task LoadData()
        {
            // The new collection is filled off the UI thread and only becomes visible through
            // Contacts after the task completes, so no bound view ever sees it half-filled.
            var contacts = new ObservableCollection<ContactDetail>();

            await Task.Run(() =>
            {
                string contractType = "";
                // Logged-out users, and logged-in users with no primary property or no contract
                // type, fall back to the "NotLoggedIn" topic.
                if (SessionInfo.UserInfo.IsLoggedOut)
                {
                    contractType = "NotLoggedIn";
                }
                else
                {
                    contractType = SessionInfo.PrimaryPropertyInfo?.ContractType ?? "NotLoggedIn";
                }

                var domesticcontacts = DataRepositoryService.ContactsRepository.GetList().ToList();

                // A contact whose Topic is "ALL" passes for every contract type. For example, with
                // contract type "Prepaid", topics "Prepaid" and "ALL" are kept and any other topic
                // is dropped. The match is case-sensitive.
                foreach (Data.Models.Contact item in domesticcontacts.Where(cw => cw.Topic == contractType || cw.Topic == "ALL" ))
                {
                    // Path is "Phone" only when ContactType is exactly "Phone". Every other type,
                    // including null, gets "Letter". All other fields are copied across unchanged.
                    if (item.ContactType == "Phone")
                    {
                        contacts.Add(new ContactDetail
                        {
                            AdditionalDetails = item.AdditionalDetails,
                            ContactType = item.ContactType,
                            Id = item.Id,
                            Name = item.Name,
                            Order = item.Order,
                            Value = item.Value,
                            Path = "Phone"
                        });
                    }
                    else
                    {
                        contacts.Add(new ContactDetail
                        {
                            AdditionalDetails = item.AdditionalDetails,
                            ContactType = item.ContactType,
                            Id = item.Id,
                            Name = item.Name,
                            Order = item.Order,
                            Value = item.Value,
                            Path = "Letter"
                        });
                    }
                }
            });

            Contacts = contacts;
        }
        #endregion
    }
}
