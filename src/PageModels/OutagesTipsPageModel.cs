/*
 * Backs the outage tips screen by reading tip categories from the local repository on a background
 * thread, then filling the four section texts and the emergency text on the main thread.
 * GotNewData reruns LoadData whenever the general-info sync service reports new data, so the texts
 * follow server updates. Selecting a category pushes the details page with that item as its
 * parameter. The claim command opens the internal website page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class OutagesTipsPageModel : BasePageModel
    {
        #region Public properties

        /// <summary>
        /// Each string property below follows one pattern: an equal value returns early, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        string aboutItemContent;
        public string AboutItemContent
        {
            get => aboutItemContent;
            set
            {
                if (aboutItemContent == value)
                    return;
                aboutItemContent = value;
                OnPropertyChanged();
            }
        }

        string prepareItemContent;
        public string PrepareItemContent
        {
            get => prepareItemContent;
            set
            {
                if (prepareItemContent == value)
                    return;
                prepareItemContent = value;
                OnPropertyChanged();
            }
        }

        string duringItemContent;
        public string DuringItemContent
        {
            get => duringItemContent;
            set
            {
                if (duringItemContent == value)
                    return;
                duringItemContent = value;
                OnPropertyChanged();
            }
        }

        string afterItemContent;
        public string AfterItemContent
        {
            get => afterItemContent;
            set
            {
                if (afterItemContent == value)
                    return;
                afterItemContent = value;
                OnPropertyChanged();
            }
        }
        
        string importantItemContent;
        public string ImportantItemContent
        {
            get => importantItemContent;
            set
            {
                if (importantItemContent == value)
                    return;
                importantItemContent = value;
                OnPropertyChanged();
            }
        }

        List<Models.OutageTipCategory> outageTipsList;
        public List<Models.OutageTipCategory> OutageTipsList
        {
            get => outageTipsList;
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a
                // different list with the same items still raises PropertyChanged.
                if (Equals(OutageTipsList, value))
                    return;
                outageTipsList = value;
                OnPropertyChanged();
            }
        }

        ICommand tipCategorySelectedCommand;
        public ICommand TipCategorySelectedCommand
        {
            get => tipCategorySelectedCommand;
            set
            {
                if (Equals(tipCategorySelectedCommand, value))
                    return;
                tipCategorySelectedCommand = value;
                OnPropertyChanged();
            }
        }
        
        ICommand makeAClaimCommand;
        public ICommand MakeAClaimCommand
        {
            get => makeAClaimCommand;
            set
            {
                if (Equals(makeAClaimCommand, value))
                    return;
                makeAClaimCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public OutagesTipsPageModel() : base(NavPageNames.OutagesTips)
        {
            Title = "Outage Tips";
            // Commands are built in the constructor so they exist before the view binds to them.
            InitCommands();
        }

        void InitCommands()
        {
            // Pushes the internal website page with the key "MakeAClaim" as its navigation
            // parameter.
            MakeAClaimCommand = new Command(async()=> await NavigationService.PushAsync<InternalWebsitePage>("MakeAClaim"));
            
            // Command<object> hands whatever CommandParameter the view binds to
            // TipCategorySelected unchanged, and from there to the details page.
            TipCategorySelectedCommand =
                new Command<object>(async category => await TipCategorySelected(category));
        }

        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Only the general-info sync service triggers a reload; notices from other sync
            // services are ignored.
            if (sender is GeneralInfoDataSyncService)
            {
                LoadData();
            }
        }

        async Task TipCategorySelected(object selectedCategory)
        {
            await NavigationService.PushAsync<OutagesTipsDetailsPage>(selectedCategory);
        }

        public override async Task LoadData()
        {
            // The lambda below captures this local and replaces it, so after the await it holds
            // the repository result; the empty list is only a starting value.
            List<Data.Models.OutageTipCategory> dbOutageList = new List<Data.Models.OutageTipCategory>();
            await Task.Run(() =>
            {
                // The repository read runs on a thread-pool thread, keeping it off the UI thread.
                dbOutageList = DataRepositoryService.OutagesRepository.GetTipsCategoryList().ToList();
            });
            // Setters raise PropertyChanged, which drives bound UI, so all assignments are
            // marshalled to the main thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ImportantItemContent = ConfigInfo.LookupHelpMessage("OutageTipEmergencyText"); 
                // A null or empty help message falls back to the built-in emergency text.
                if (string.IsNullOrEmpty(ImportantItemContent))
                {
                    ImportantItemContent =
                        "Stay at least 10 m away from fallen powerlines & keep clear of the 10 metre danger zone.\n\nReport fallen powerlines, damaged electrical infrastructure and power outages to Northwind Energy on 1300 000 000. In an emergency situation, call 000";
                }

                // Takes the first category whose MainCategoryKey equals "About" exactly, with case
                // counting; with no match FirstOrDefault returns null, ?. yields null and ??
                // substitutes "no content found". The three assignments below apply the same rule
                // for Prepare, During and After, so a list without an "After" entry leaves
                // AfterItemContent as "no content found".
                AboutItemContent = dbOutageList.Where((category) => category.MainCategoryKey == "About")
                                       .FirstOrDefault()?.Name ?? "no content found";
                PrepareItemContent = dbOutageList.Where((category) => category.MainCategoryKey == "Prepare")
                                          .FirstOrDefault()?.Name ?? "no content found";                     
                DuringItemContent = dbOutageList.Where((category) => category.MainCategoryKey == "During")
                                         .FirstOrDefault()?.Name ?? "no content found";
                AfterItemContent = dbOutageList.Where((category) => category.MainCategoryKey == "After")
                                        .FirstOrDefault()?.Name ?? "no content found";
            });
        }
    }
}
