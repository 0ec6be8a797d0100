/*
 * Builds a bindable list of appliance categories from the repository, giving each an embedded
 * image named after its lowercased id, a starting energy percentage and a background color taken
 * from a public static color field of FunctionColors whose name contains the id. Reset restores
 * percentages and clears totals, GetBackgroundColor looks a color up by id, and RemoveUnused
 * copies only categories with a positive percentage into a fresh instance.
 */
using BralaVik.Data.Models;
using BralaVik.PageModels;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
    public class ApplianceCategories : BasePageModel
    {
        private ObservableCollection<ApplianceCategory> _categoryList = new ObservableCollection<ApplianceCategory>();
        public ObservableCollection<ApplianceCategory> CategoryList {
            get => _categoryList;
            set
            {
                // Assigning the same collection returns early, so no change notification is
                // raised.
                if (Equals(CategoryList, value))
                {
                    return;
                }
                _categoryList = value;
                OnPropertyChanged(nameof(CategoryList));
            }
        }

        public ApplianceCategories() : base(NavPageNames.ApplianceCalculator)
        { 
            var categories = DataRepositoryService.ApplianceRepository.GetAppliancesCategories();
            var fields = typeof(StyleSheetValues.FunctionColors).GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (BralaVik.Data.Models.ApplianceCategory category in categories)
            {
                var categoryLocal = new ApplianceCategory
                {
                    Id = category.Id,
                    Title = category.Name,
                    Image = ImageSource.FromResource(
                    $"BralaVik.Images.ApplianceCategories.{category.Id.ToLower()}.png"),

                     DefaultEnergyPercent = category.DefaultEnergyPercent,
                     EnergyPercent = category.DefaultEnergyPercent
                };
                // This color stays when no field name matches the category id.
                categoryLocal.BackgroundColor = Color.HotPink;
                foreach (var field in fields)
                {
                    // This is a substring match, so an id contained in several field names takes
                    // whichever matching field comes first in the reflected array.
                    if (field.Name.Contains(category.Id))
                    {
                        categoryLocal.BackgroundColor = (Color)field.GetValue(null);
                        break;
                    }
                }

                CategoryList.Add(categoryLocal);
            }
        }

        public void Reset()
        {
            foreach (var category in CategoryList)
            {
                category.EnergyPercent = category.DefaultEnergyPercent;
                category.TotalKwh = 0;
            }
        }

        public Color GetBackgroundColor(string applianceCategoryType)
        {
            // SingleOrDefault throws if two categories share an id; an unknown id falls through to
            // White.
            var category = CategoryList.SingleOrDefault(category => category.Id == applianceCategoryType);
            if (category != null)
            {
                return category.BackgroundColor;
            }
            return Color.White;
        }

        public ApplianceCategories RemoveUnused()
        {
            // The constructor reloads every category from the repository, and the next line
            // replaces that list with an empty one. The kept items are the same objects as in this
            // list, so later edits to them show in both.
            var appCategories = new ApplianceCategories();
            appCategories.CategoryList = new ObservableCollection<ApplianceCategory>();
            foreach (var category in CategoryList)
            {
                if(category.EnergyPercent > 0)
                {
                    appCategories.CategoryList.Add(category);
                }
            }
            return appCategories;
        }
    }
}
