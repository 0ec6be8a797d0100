/*
 * Satisfies the navigation interface without navigating, so code that depends on it can run
 * without any pages. Every task-returning member hands back an already completed task, the page
 * and view getters return null, IsPageVisible reports false, and the void members do nothing.
 * NavigationRoutes is a plain settable property that ResetRoutes returns unchanged.
 */
using System;
using System.Threading.Tasks;
using BralaVik.PageModels;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;

namespace BralaVik.Services.Mocks
{
    public class NavigationServiceMock : INavigationService
    {
        public NavigationRoutes NavigationRoutes { get; set; }

        public Page GetMainPage()
        {
            // Callers receive null, so anything that uses the result needs a null check while this
            // mock is in place.
            return null;
        }

        public View GetViewContent(Type pageView, object parameter, bool forceInit = false)
        {
            return null;
        }

        public Task GoToAsync(NavPageNames pathItems, object parameters = null)
        {
            return Task.FromResult(true);
        }

        public void InvalidatePages()
        {
        }

        public Task IsBusy(bool isBusy)
        {
            return Task.FromResult(true);
        }

        public bool IsPageVisible(BasePageModel basePageModel)
        {
            // Always false, so code that acts only on a visible page model skips that work.
            return false;
        }

        public Task OnLogin()
        {
            return Task.FromResult(true);
        }

        public Task OnLogout()
        {
            return Task.FromResult(true);
        }

        public void OnNavigated(BasePageModel pageModelNavigatedTo)
        {
        }

        public Task PopAsync()
        {
            return Task.FromResult(true);
        }

        public Task PopModalAsync()
        {
            return Task.FromResult(true);
        }

        public Task PopToRootAsync()
        {
            return Task.FromResult(true);
        }

        public Task PushAsync<T>(object parameters = null) where T : BasePage, new()
        {
            return Task.FromResult(true);
        }

        public Task PushModalAsync<T>(object parameters = null) where T : BasePage, new()
        {
            return Task.FromResult(true);
        }

        public NavigationRoutes ResetRoutes()
        {
            // No reset happens: the value last assigned to NavigationRoutes comes back, or null if
            // none was assigned.
            return NavigationRoutes;
        }

        public void SetNavigationView(MainNavigationPageModel mainNavigationPageModel)
        {
        }
    }
}
