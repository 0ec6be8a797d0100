/*
 * Covers routing by NavPageNames, stack-style push and pop of BasePage types, modal pages, and the
 * login and logout transitions. MainNavigationPageModel is handed in through SetNavigationView.
 */
using System;
using System.Threading.Tasks;
using BralaVik.PageModels;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using Xamarin.Forms;

namespace BralaVik.Services.Interfaces
{
    /// <summary>
    /// Moves between the app's pages and tabs.
    /// </summary>
    public interface INavigationService
    {
        NavigationRoutes NavigationRoutes { get; set; }
        void InvalidatePages();
        /// <summary>
        /// Returns the routes after the reset, alongside the settable NavigationRoutes property.
        /// </summary>
        NavigationRoutes ResetRoutes();
        View GetViewContent(Type pageView, object parameter, bool forceInit = false);
        void SetNavigationView(MainNavigationPageModel mainNavigationPageModel);
        Task OnLogin();
        Task OnLogout();
        void OnNavigated(BasePageModel pageModelNavigatedTo);
        Task IsBusy(bool isBusy);
        Task GoToAsync(NavPageNames pathItems, object parameters = null);
        /// <summary>
        /// The new() constraint lets the implementation create the page from T alone;
        /// PushModalAsync has the same constraint.
        /// </summary>
        Task PushAsync<T>(object parameters = null) where T : BasePage, new();
        Task PushModalAsync<T>(object parameters = null) where T : BasePage, new();
        Task PopAsync();
        Task PopToRootAsync();
        Task PopModalAsync();
        bool IsPageVisible(BasePageModel basePageModel);
    }
}
