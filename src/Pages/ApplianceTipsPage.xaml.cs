/*
 * Code-behind for a Xamarin.Forms page that loads its XAML and hands each tapped category to the
 * page model to open its tip details.
 */
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class ApplianceTipsPage
    {
        #region Constructors
        public ApplianceTipsPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Methods

        private async void OnCategoryTapped(object sender, ItemTappedEventArgs itemTapped)
        {
            // Both casts expect the binding context to be an ApplianceTipsPageModel and the tapped
            // item an ApplianceCategory; any other type throws InvalidCastException.
            await ((PageModels.ApplianceTipsPageModel)BindingContext).OpenTipsDetails((Helpers.ApplianceCategory)itemTapped.Item);
        }

        #endregion
    }
}
