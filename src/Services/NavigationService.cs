/*
 * Drives page navigation for the app's main navigation shell. NavigationRoutes resolves each route
 * target to a view type and a primary/secondary index pair. Each view's content is built once per
 * type, cached, and switched to by the main navigation page model. Pushed and modal pages use the
 * navigation stack of the application's main page instead and are built afresh on each call.
 * OnNavigated tracks the current page model, which IsPageVisible compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using BralaVik.Pages;
using BralaVik.PageModels;
using BralaVik.RestClient.HostApiData;
using BralaVik.Helpers;
using BralaVik.Services;

namespace BralaVik.Services
{
    public class NavigationService
        : Interfaces.INavigationService
    {
        public NavigationRoutes NavigationRoutes { get; set; }

        /// <summary>
        /// Cache of detached page content, one view per page type; each view's BindingContext holds
        /// its page model.
        /// </summary>
        private Dictionary<Type, View> _pages { get; set; }

        private MainNavigationPageModel _navigationViewModel;

        private BasePageModel _lastNavigatedViewModel;

        private BasePageModel _currentViewModel;

        private readonly Interfaces.IPopUpService _popUpService;

        public NavigationService()
        {
            _pages = new Dictionary<Type, View>();
            _popUpService = DependencyInjectionManager.Resolve<Interfaces.IPopUpService>();
            NavigationRoutes = new NavigationRoutes(this, _popUpService);
        }

        /// <summary>
        /// Dropping the cache makes the next GetViewContent call build each view and page model
        /// again.
        /// </summary>
        public void InvalidatePages()
        {
            _pages = new Dictionary<Type, View>();
        }

        public NavigationRoutes ResetRoutes()
        {
            NavigationRoutes = new NavigationRoutes(this, _popUpService);
            return NavigationRoutes;
        }

        public View GetViewContent(Type pageView, object parameter, bool forceInit = false)
        {
            View viewPage = null;
            // On a miss, FirstOrDefault returns a default pair whose Value is null, which is what
            // the check below tests.
            KeyValuePair<Type, View> existingPage =
                _pages.Where(page => page.Key == pageView).FirstOrDefault();

            if (existingPage.Value == null)
            {
                var page = ViewModelLocator.WireViewModel(pageView, parameter);
                if (page != null)
                {
                    viewPage = page.Content;
                    // The content is detached from its page so it can be placed in the navigation
                    // shell. The binding context is copied first because the detached view no
                    // longer inherits it from the page.
                    viewPage.BindingContext = page.BindingContext;
                    page.Content = null;
                    _pages.Add(pageView, viewPage);
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, $"Couldn't load page { pageView.Name }");
                }
            }
            else
            {
                viewPage = existingPage.Value;
                // Cached views keep their page model, so a forced init is how a new parameter
                // reaches it; GoToAsync always forces one.
                if (forceInit)
                {
                    ((BasePageModel)viewPage.BindingContext).Init(parameter);
                }
            }
            return viewPage;
        }

        public void SetNavigationView(MainNavigationPageModel mainNavigationPageModel)
        {
            _navigationViewModel = mainNavigationPageModel;
        }

        public async Task OnLogin()
        {
            await _navigationViewModel.OnLogin();
        }

        public async Task OnLogout()
        {
            await _navigationViewModel.OnLogout();
        }

        public void OnNavigated(BasePageModel pageModelNavigatedTo)
        {
            _currentViewModel = pageModelNavigatedTo;

            // The previous page model is told it is disappearing before the new one is told it is
            // appearing; navigating to the same model again runs both on it.
            if (_lastNavigatedViewModel != null)
                _lastNavigatedViewModel.ViewIsDisappearing(this, new EventArgs());
            _lastNavigatedViewModel = pageModelNavigatedTo;
            pageModelNavigatedTo.ViewIsAppearing(this, new EventArgs());
        }

        public async Task IsBusy(bool isBusy)
        {
            await Device.InvokeOnMainThreadAsync(() => { _navigationViewModel.IsBusy = isBusy; });
        }

        public async Task GoToAsync(NavPageNames pathItems, Object parameters = null)
        {
            try
            {
                //Find index of destination items
                NavigationRoutes.IndexPair indexs = NavigationRoutes.GetIndex(pathItems);

                //Find Type of destination view
                Type viewToNavigateTo = NavigationRoutes.GetViewType(indexs);

                //Get view to navigate to
                View view = GetViewContent(viewToNavigateTo, parameters, true);

                // If no view could be built, nothing changes; GetViewContent has already logged
                // the failure.
                if (view != null)
                {
                    // The modal count is read once. Every modal is then popped and the stack is
                    // reset to its root before the shell switches, all without animation.
                    var numModals = Application.Current.MainPage.Navigation.ModalStack.Count;
                    for (int currModal = 0; currModal < numModals; currModal++)
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                    await Application.Current.MainPage.Navigation.PopToRootAsync(false);
                    _navigationViewModel.Navigate(indexs.Primary, indexs.Secondary);
                }
            }
            catch
            {
                // Any failure while resolving the route or navigating is logged and swallowed, so
                // callers cannot tell that navigation did not happen.
                Logging.GetInstance().Log(Logging.Level.Error, $"Couldn't resolve the navigation path {pathItems}");
            }
        }

        /// <summary>
        /// Each call wires the pushed page to a fresh page model, and the page never enters the
        /// view cache.
        /// </summary>
        public async Task PushAsync<T>(object parameters = null) where T : BasePage, new()
        {
            var page = ViewModelLocator.WireViewModel<T>(parameters);
            if (page != null)
            {
                await Application.Current.MainPage.Navigation.PushAsync(page, false);
            }
            else
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Page not found: " + typeof(T).FullName);
            }
        }

        public async Task PushModalAsync<T>(object parameters = null) where T : BasePage, new()
        {
            var page = ViewModelLocator.WireViewModel<T>(parameters);
            if (page != null)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
            }
        }

        public async Task PopAsync()
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }

        public async Task PopToRootAsync()
        {
            await Application.Current.MainPage.Navigation.PopToRootAsync(false);
        }

        public async Task PopModalAsync()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        public bool IsPageVisible(BasePageModel basePageModel)
        {
            return basePageModel == _currentViewModel;
        }
    }
}
