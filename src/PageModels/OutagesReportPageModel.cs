/*
 * Backs the fault report page. LoadData looks up two phone numbers from the stored contacts on a
 * background task; two commands dial those numbers and the third opens an internal web page. The
 * numbers stay null until LoadData has run and found matching contacts, so the call commands
 * depend on LoadData having completed first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class OutagesReportPageModel : BasePageModel
    {
        #region Fields
        ICommand callUsNonUrgentCommand;
        ICommand notifyUsOnlineCommand;
        ICommand callUsPowerOutagesCommand;
        /// <summary>
        /// Set only by LoadData, and left null when no contact name contains "streetlights"; the
        /// outages number follows the same rule with "emergencies".
        /// </summary>
        string StreetlightsPhoneNumber;
        string OutagesPhoneNumber;
        #endregion

        #region Constructor
        public OutagesReportPageModel() : base(NavPageNames.OutagesReport)
		{
			Title = "Report fault";
            InitCommands();
		}
		#endregion

        #region Getters & Setters
        public ICommand CallUsNonUrgentCommand
        {
            get => callUsNonUrgentCommand;
            set
            {
				if (object.Equals(callUsNonUrgentCommand, value))
					return;

				callUsNonUrgentCommand = value;

				OnPropertyChanged(nameof(CallUsNonUrgentCommand));
            }
        }

        public ICommand NotifyUsOnlineCommand
        {
            get => notifyUsOnlineCommand;
            set
            {
				if (object.Equals(notifyUsOnlineCommand, value))
					return;

				notifyUsOnlineCommand = value;

				OnPropertyChanged(nameof(NotifyUsOnlineCommand));
            }
        }

        public ICommand CallUsPowerOutagesCommand
        {
            get => callUsPowerOutagesCommand;
            set
            {
				if (object.Equals(callUsPowerOutagesCommand, value))
					return;

				callUsPowerOutagesCommand = value;

				OnPropertyChanged(nameof(CallUsPowerOutagesCommand));
            }
        }
        #endregion

        #region Private Helpers
        void InitCommands()
        {
            // Opens the internal web page with "ReportAFault" as its navigation parameter and
            // needs no number lookup.
            NotifyUsOnlineCommand = new Command(async () 
                => await NavigationService.PushAsync<InternalWebsitePage>("ReportAFault"));
            
			CallUsNonUrgentCommand = new Command(async () 
				=> await CallUsNonUrgent());
			
			CallUsPowerOutagesCommand = new Command(async ()
				=> await CallUsPowerOutages());
        }

        public async override Task LoadData()
        {
            await Task.Run(() =>
            {
                var contactList = DataRepositoryService.ContactsRepository.GetList();
                
				// The match is a case-insensitive substring of the contact Name, and the first
				// match wins. For example, a contact named "Streetlights Faults" supplies its
				// Value.
				StreetlightsPhoneNumber = contactList.Where(contact => contact.Name.ToLower().Contains("streetlights")).FirstOrDefault()?.Value;        
				OutagesPhoneNumber = contactList.Where(contact => contact.Name.ToLower().Contains("emergencies")).FirstOrDefault()?.Value;
                
                // A missing number is only logged; the call commands still run and try to dial
                // whatever value is stored.
                if (string.IsNullOrEmpty(StreetlightsPhoneNumber) || string.IsNullOrEmpty(OutagesPhoneNumber))
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "Phone number not found for emergencies or streetlights");
                }
            }); 
        }

        async Task CallUsNonUrgent()
        {
            try
            {
				// Any exception from the dialer, such as the platform not supporting calls, is
				// caught and replaced by the same alert, with no detail about the cause.
				PhoneDialer.Open(StreetlightsPhoneNumber);
            }
            catch
            {
				await PopUpService.Alert("Calling a number is not supported on this phone", "Ok");
            }
        }

        async Task CallUsPowerOutages()
        {
            try
            {
                // Same handling as CallUsNonUrgent, but dials the number found for "emergencies".
                PhoneDialer.Open(OutagesPhoneNumber);
            }
            catch
            {
                await PopUpService.Alert("Calling a number is not supported on this phone", "Ok");
            }
        }
        #endregion
    }
}
