/*
 * Shows appliance categories for energy tips in one of two modes: every category, or only the
 * categories of the user's own appliances, passed in as an ApplianceGroup. Init picks the mode
 * from its parameter. LoadData then sets the title, the category list and whether to offer a way
 * back to all categories. OpenTipsDetails collects the matching appliance lists and pushes the
 * details page with them. Both commands do nothing but navigate.
 */
using Xamarin.Forms;
using BralaVik.Data.Models;
using System.Linq;
using System.Windows.Input;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Pages;
using System.Threading.Tasks;
using System.Collections.Generic;
using ApplianceCategory = BralaVik.Helpers.ApplianceCategory;

namespace BralaVik.PageModels
{
    public class ApplianceTipsPageModel : BasePageModel
    {
        private ApplianceCategories _applianceCategories;
        private ApplianceGroup _appliances;
        private bool _showAllAppliances;
        private bool _showAllCategoriesButton;
        private ICommand _showAllCategoriesCommand;
        private ICommand _feedbackEnergyTipsCommand;

        public ApplianceCategories ApplianceCategories
        {
            get => _applianceCategories;
            set
            {
                if (Equals(_applianceCategories, value)) return;
                _applianceCategories = value;
                OnPropertyChanged(nameof(ApplianceCategories));
            }
        }

        public bool ShowAllAppliances
        {
            get => _showAllAppliances;
            set
            {
                if (_showAllAppliances == value) return;
                _showAllAppliances = value;
                OnPropertyChanged(nameof(ShowAllAppliances));
            }
        }

        public bool ShowAllCategoriesButton
        {
            get => _showAllCategoriesButton;
            set
            {
                if (_showAllCategoriesButton == value) return;
                _showAllCategoriesButton = value;
                OnPropertyChanged(nameof(ShowAllCategoriesButton));
            }
        }

        public ICommand ShowAllCategoriesCommand
        {
            get => _showAllCategoriesCommand;
            set
            {
                if (Equals(_showAllCategoriesCommand, value)) return;
                _showAllCategoriesCommand = value;
                OnPropertyChanged(nameof(ShowAllCategoriesCommand));
            }
        }

        public ICommand FeedbackEnergyTipsCommand
        {
            get => _feedbackEnergyTipsCommand;
            set
            {
                if (Equals(_feedbackEnergyTipsCommand, value)) return;
                _feedbackEnergyTipsCommand = value;
                OnPropertyChanged(nameof(FeedbackEnergyTipsCommand));
            }
        }

        public ApplianceTipsPageModel() : base(NavPageNames.ApplianceTips)
        {
            // Starts in all-categories mode with an empty group until Init says otherwise.
            ShowAllAppliances = true;
            _appliances = new ApplianceGroup();
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            ShowAllCategoriesCommand = new Command(async () =>
            {
                // Navigating to this page name with no parameter is what Init's null branch turns
                // into all-categories mode.
                await NavigationService.GoToAsync(NavPageNames.ApplianceTips);
            });

            FeedbackEnergyTipsCommand = new Command(async () =>
            {
                var pageInfo = new UserFeedbackPageModel.NavigationTypeInputParameter
                {
                    Topic = "SuggestAnImprovement",
                    SubTopic = "Usage"
                };
                // The feedback form receives the fixed topic and sub-topic strings above as its
                // navigation parameter.
                await NavigationService.GoToAsync(NavPageNames.UserFeedbackForm, pageInfo);
            });
        }

        public override void Init(object parameter)
        {
            if (parameter != null)
            {
                ShowAllAppliances = false;
                // Any non-null parameter selects the user's-appliances mode and is expected to be
                // an ApplianceGroup.
                _appliances = parameter as ApplianceGroup;
            }
            else
            {
                ShowAllAppliances = true;
                _appliances = new ApplianceGroup();
            }
        }

        public override async Task LoadData()
        {
            if (ShowAllAppliances)
            {
                Title = "Appliance tips";
                ShowAllCategoriesButton = false;
                ApplianceCategories = new ApplianceCategories();
            }
            else
            {
                Title = "My appliance tips";
                // True when at least one category has no positive TotalKwh. For example, three of
                // five categories with usage gives 3 < 5, so the button shows.
                ShowAllCategoriesButton = _appliances.ApplianceCategories.CategoryList.Where(category => category.TotalKwh > 0).ToList().Count < _appliances.ApplianceCategories.CategoryList.Count ? true : false;
                // In this mode only the categories that RemoveUnused keeps are listed.
                ApplianceCategories = _appliances.ApplianceCategories.RemoveUnused();
            }
        }

        public async Task OpenTipsDetails(ApplianceCategory applianceCategory)
        {
            var applianceLists = new List<ApplianceList>();

            foreach (var list in _appliances.GroupList)
            {
                // && binds tighter than ||. In all-categories mode every list of the category is
                // taken, while in the user's mode a list also needs TotalDailyKwh above zero.
                if (ShowAllAppliances && list.CategoryType == applianceCategory.Id || list.CategoryType == applianceCategory.Id && list.TotalDailyKwh > 0)
                {
                    applianceLists.Add(list);
                }
            }

            // The parameter type matches what ApplianceTipsDetailsPageModel.Init casts to. That
            // Init reads the first entry for the category, so an empty list leaves it nothing to
            // read.
            await NavigationService.PushAsync<ApplianceTipsDetailsPage>(applianceLists);
        }
    }
}
