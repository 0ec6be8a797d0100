/*
 * Builds the grouped tip list for one appliance category. Init receives the appliance lists of
 * that category, looks up the category to set the title, and CreateContent pairs each list with
 * the energy tips for its appliance and for the primary property's contract type. Only appliances
 * with at least one matching tip get a group, and EmptyText is filled when none do.
 */
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using ApplianceCategory = BralaVik.Helpers.ApplianceCategory;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Holds one group per appliance: the list items are its tips, and ApplianceList is the group's
    /// header data.
    /// </summary>
    public class ApplianceListItemGroup : List<ApplianceListItem>
    {
        public ApplianceList ApplianceList { get; set; }
    }

    public class ApplianceTipsDetailsPageModel : BasePageModel
    {
        private ApplianceCategory _currentApplianceCategory;
        private ObservableCollection<ApplianceListItemGroup> _energyTips;
        private string _emptyText;

        private List<ApplianceList> _applianceLists;

        public ApplianceCategory CurrentApplianceCategory
        {
            get => _currentApplianceCategory;
            set
            {
                if (Equals(_currentApplianceCategory, value)) return;
                _currentApplianceCategory = value;
                OnPropertyChanged(nameof(CurrentApplianceCategory));
            }
        }
        public ObservableCollection<ApplianceListItemGroup> EnergyTips
        {
            get => _energyTips;
            set
            {
                if (Equals(EnergyTips, value)) return;
                _energyTips = value;
                OnPropertyChanged(nameof(EnergyTips));
            }
        }

        public string EmptyText
        {
            get => _emptyText;
            set
            {
                if (string.Equals(_emptyText, value, System.StringComparison.Ordinal)) return;
                _emptyText = value;
                OnPropertyChanged(nameof(EmptyText));
            }
        }

        public ApplianceTipsDetailsPageModel() : base(NavPageNames.ApplianceTipsDetails)
        {
            Title = "Appliance Tips";
        }

        public override void Init(object parameter)
        {
            var categoryInfo = new ApplianceCategories();

            // The parameter must be a non-empty List<ApplianceList> whose first entry's
            // CategoryType matches a known category, because both the index read and the Title
            // read rely on that.
            _applianceLists = parameter as List<ApplianceList>;
            CurrentApplianceCategory = categoryInfo.CategoryList.FirstOrDefault(category => category.Id == _applianceLists[0].CategoryType);
            Title = $"{CurrentApplianceCategory.Title} tips";
            
            CreateContent();
        }

        private void CreateContent()
        {
            // A fresh collection is assigned before it is filled, so the view gets one change
            // notification and then sees each group as it is added.
            EnergyTips = new ObservableCollection<ApplianceListItemGroup>();
            
            foreach (var appliance in _applianceLists)
            {
                // Tips must match both the appliance key and the contract type of the session's
                // primary property. Two properties with different contract types can therefore see
                // different tips for the same appliance.
                var energyTipList = ConfigInfo.EnergyTips.Where(tip => tip.ApplianceId == appliance.ApplianceKeyString && tip.ContractType == SessionInfo.PrimaryPropertyInfo.ContractType);
                
                if (energyTipList.Any())
                {
                    var group = new ApplianceListItemGroup { ApplianceList = appliance };
                    
                    foreach (var energyTip in energyTipList)
                    {
                        group.Add(new ApplianceListItem
                        {
                            Content = energyTip.Body,
                        });
                    }

                    EnergyTips.Add(group);
                }
            }

            // The message is cleared with an empty string whenever at least one group was built.
            if (EnergyTips.Any())
            {
                EmptyText = string.Empty;
            }
            else
            {
                EmptyText = "No tips available for this appliance";
            }
        }
    }
}
