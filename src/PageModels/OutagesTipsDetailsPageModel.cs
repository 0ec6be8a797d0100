/*
 * Builds the grouped tip list for one tip category. Init takes the category name as its navigation
 * parameter, uses it as the page title and calls LoadData, which reads the categories returned for
 * that name, and their tips, on a background task. Each category becomes an OutageTipListItemGroup
 * titled with its name and holding its tips' bodies; both categories and tips are sorted by their
 * Order values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class OutagesTipsDetailsPageModel : BasePageModel
    {
        #region Fields
        List<OutageTipListItemGroup> outageTips;
        bool hasTips;
        #endregion

        #region Constructor
        public OutagesTipsDetailsPageModel() : base(NavPageNames.OutagesTipsDetails)
        {
            Title = "Tips list";
        }
        #endregion

        #region Getters & Setters

        public List<OutageTipListItemGroup> OutageTips
        {
            get => outageTips;
            set
            {
                if (object.Equals(OutageTips, value))
                    return;

                outageTips = value;

                OnPropertyChanged(nameof(OutageTips));
            }
        }

        public bool HasTips
        {
            get => hasTips;
            set
            {
                if (hasTips == value)
                    return;

                hasTips = value;

                OnPropertyChanged(nameof(HasTips));
            }
        }
        #endregion

        #region Helpers
        public async override void Init(object parameter)
        {
            // Init returns to its caller at the first incomplete await, so the tips arrive later
            // through the OutageTips change.
            base.Init(parameter);

            // A parameter that is not a string gives null, which then becomes both the title and
            // the lookup argument.
            var selectedCategory = parameter as string;

            Title = selectedCategory;

            await LoadData(selectedCategory);
        }

        async Task LoadData(string selectedCategory)
        {
            // Groups are collected in a local list and published once, so OutageTips changes only
            // a single time per load.
            var tempGroup = new List<OutageTipListItemGroup>();

            await Task.Run(() =>
            {
                var orderedCategories = DataRepositoryService.OutagesRepository.GetTipsCategoryList(selectedCategory)
                    .OrderBy(category => category.Order);

                foreach (OutageTipCategory category in orderedCategories)
                {
                    var group = new OutageTipListItemGroup
                    {
                        Title = category.Name
                    };

                    var orderedTips = DataRepositoryService.OutagesRepository.GetTipsList(category.OutageTipCategoryId)
                        .OrderBy(tip => tip.Order);

                    foreach (var tip in orderedTips)
                    {
                        group.Add(new OutageTipListItem
                        {
                            Content = tip.Body
                        });
                    }
                    tempGroup.Add(group);
                }
            });
            
            OutageTips = tempGroup;
			
            // Counts groups, not tips: two categories with no tips give two empty groups and
            // HasTips true.
            HasTips = OutageTips.Any();
        }
        #endregion
    }
}
