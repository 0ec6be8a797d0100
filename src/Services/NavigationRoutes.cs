/*
 * Keeps the app's menu as a dictionary from route paths to NavigationItem entries and turns it
 * into numbered primary and secondary tab positions. AddTab registers a header entry with no view
 * type, and AddTarget registers a page entry with one; both key the entry by a path built from its
 * NavPageNames. FilterBusinessLogic has to run after registration and whenever the session
 * changes, because it decides which entries are enabled and assigns their indices in dictionary
 * enumeration order. GetIndex, GetViewType and GetViewContent look entries up by those indices, so
 * what they return depends on the last filter run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.PageModels;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class NavigationRoutes
    {
        /// <summary>
        /// Position of a page in the menu: Primary picks the header, Secondary the page under it.
        /// Disabled entries get -1 for both.
        /// </summary>
        public struct IndexPair
        {
            public int Primary;
            public int Secondary;
        }

        /// <summary>
        /// Keyed by the path from CreateRoutePath. Registering the same NavPageNames sequence twice
        /// makes Routes.Add throw, so the first entry is kept.
        /// </summary>
        public Dictionary<string, NavigationItem> Routes { get; } = new Dictionary<string, NavigationItem>();

        /// <summary>
        /// Running counters used only while FilterBusinessLogic walks Routes; each run resets both
        /// to -1 first.
        /// </summary>
        private int _lastPrimaryTabIndex;
        private int _lastSecondaryTabIndex;
        private readonly INavigationService _navigationService;
        private readonly IPopUpService _popUpService;

        public NavigationRoutes(INavigationService navigationService, IPopUpService popUpService)
        {
            _navigationService = navigationService;
            _popUpService = popUpService;
        }

        /// <summary>
        /// Copies the indices of the first entry whose ViewNameId equals names. A negative index
        /// means the last FilterBusinessLogic run disabled that entry. That case is only logged and
        /// the pair is still returned, so the caller has to handle -1 itself.
        /// </summary>
        public IndexPair GetIndex(NavPageNames names)
        {
            IndexPair indexPair = new IndexPair();
            var entry = Routes.Where(route => route.Value.ViewNameId == names).FirstOrDefault();

            indexPair.Primary = entry.Value.PrimaryTabIndex;
            indexPair.Secondary = entry.Value.SecondaryTabIndex;
            if(indexPair.Primary < 0 ||indexPair.Secondary < 0)
            {
                Logging.GetInstance().Log(Logging.Level.Error, $"illegal navigation index {indexPair.Primary}:{indexPair.Secondary}");
            }
            return indexPair;
        }

        /// <summary>
        /// Matches both indices and skips header entries, whose ViewType is null, because a header
        /// and the first page under it share the same pair.
        /// </summary>
        public Type GetViewType(IndexPair indexPair)
        {
            var entry = Routes.Where(route => route.Value.PrimaryTabIndex == indexPair.Primary &&
                                              route.Value.SecondaryTabIndex == indexPair.Secondary &&
                                              route.Value.ViewType != null).FirstOrDefault();
            return entry.Value.ViewType;
        }


        /// <summary>
        /// Registers a header with no view type, which FilterBusinessLogic uses to open a new
        /// primary index. The last name in trids becomes the ViewNameId, and the whole sequence
        /// becomes the key. If trids, title or icon is missing, a fatal entry is logged and nothing
        /// is added. Null accountTypes or tariffCodes mean no contract or property filter.
        /// </summary>
        public void AddTab(string title, string icon, NavigationItem.VisibleTypEnum visibleType, List<string> accountTypes = null, List<string> tariffCodes = null, params NavPageNames[] trids)
        {
            if (trids == null || trids.Length==0)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "no routes defined for this navigation item");
                return;
            }

            if (string.IsNullOrEmpty(title))
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Must have a title for the navigation item " + trids[0].ToString());
                return;
            }

            if (string.IsNullOrEmpty(icon))
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Must have an icon set for the navigation item " + title);
                return;
            }

            try
            {
                Routes.Add(CreateRoutePath(trids),
                    new NavigationItem(trids.LastOrDefault(),null)
                    {
                        Description = title,
                        FontIcon = icon,
                        FontIconFamily = StyleSheetValues.FontFamily,
                        VisibleWhen = visibleType,
                        ContractTypes = accountTypes,
                        PropertyType = tariffCodes
                    });
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error, e.Message,e.StackTrace);
            }
        }

        /// <summary>
        /// Takes the same checks and key as AddTab, but the item carries pageType and
        /// viewParameter. That makes it a selectable page under the most recent enabled header.
        /// </summary>
        public void AddTarget(string title, string icon, NavigationItem.VisibleTypEnum visibleType, object viewParameter = null, Type pageType = null, List<string> accountTypes = null, List<string> tariffCodes = null, params NavPageNames[] trids)
        {
            if (trids == null || trids.Length==0)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "no routes defined for this navigation item");
                return;
            }

            if (string.IsNullOrEmpty(title))
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Must have a title for the navigation item " + trids[0].ToString());
                return;
            }

            if (string.IsNullOrEmpty(icon))
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Must have an icon set for the navigation item " + title);
                return;
            }

            try
            {
                Routes.Add(CreateRoutePath(trids),
                    new NavigationItem(trids.LastOrDefault(),pageType)
                    {
                        Description = title,
                        FontIcon = icon,
                        FontIconFamily = StyleSheetValues.FontFamily,
                        VisibleWhen = visibleType,
                        ViewParameter = viewParameter, 
                        ContractTypes = accountTypes,
                        PropertyType = tariffCodes
                    });
            }
            catch (Exception e)
            {
                // Unlike AddTab, a failed add, such as a duplicate path, is shown to the user
                // rather than logged.
                _popUpService.Alert(e.Message,"Ok");
            }
        }

        /// <summary>
        /// When no enabled page sits at these indices, or the navigation service returns no view,
        /// the content of a new EmptyPage is returned instead. Any exception gives null.
        /// </summary>
        public View GetViewContent(int primaryIndex, int secondaryIndex)
        {
            try
            {
                View content = null;

                var entry=  Routes.Where(route => route.Value.PrimaryTabIndex == primaryIndex &&
                                                 route.Value.SecondaryTabIndex == secondaryIndex &&
                                                 route.Value.ViewType!=null).FirstOrDefault();

                if (entry.Value != null)
                {
                    content = _navigationService.GetViewContent(entry.Value.ViewType, entry.Value.ViewParameter, false);
                    if (content == null)
                    {
                        var emptyPage = new EmptyPage();
                        content = emptyPage.Content;
                        // Detaching the content from the throwaway page frees it to be given a new
                        // parent.
                        emptyPage.Content = null;
                    }
                }
                else
                {
                    var emptyPage = new EmptyPage();
                    content = emptyPage.Content;
                    emptyPage.Content = null;
                }

                return content;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each name is followed by a slash after a leading "//": names A and B give "//A/B/".
        /// </summary>
        private string CreateRoutePath(NavPageNames[] navPageNames)
        {
            var path = "//";

            foreach (var navPageName in navPageNames)
            {
                path += navPageName.ToString() + "/";
            }

            return path;
        }

        /// <summary>
        /// Logged out, only LogoutOnly and Always entries are enabled. Logged in, LoginOnly and
        /// Always entries are enabled when ContractTypes is null or holds the primary property's
        /// contract type, and their property type list passes the check below.
        /// </summary>
        public void FilterBusinessLogic()
        {
            _lastSecondaryTabIndex = -1;
            _lastPrimaryTabIndex = -1;

            foreach (var item in Routes)
            {
                item.Value.IsEnabled = false;

                if (SessionInfo.UserInfo.IsLoggedOut)
                {
                    if (item.Value.VisibleWhen == NavigationItem.VisibleTypEnum.LogoutOnly || item.Value.VisibleWhen == NavigationItem.VisibleTypEnum.Always)
                    {
                            item.Value.IsEnabled = true;
                    }
                }
                else if ( item.Value.VisibleWhen == NavigationItem.VisibleTypEnum.LoginOnly|| item.Value.VisibleWhen == NavigationItem.VisibleTypEnum.Always)    
                {
                    if (item.Value.ContractTypes == null || (SessionInfo.PrimaryPropertyInfo != null && item.Value.ContractTypes.Contains(SessionInfo.PrimaryPropertyInfo.ContractType)))
                    {
                        {
                            if(item.Value.PropertyType!=null)
                            {
                                // An empty property type on the primary property passes any
                                // property type list. Without a primary property the item
                                // stays disabled.
                                if (SessionInfo.PrimaryPropertyInfo != null && (string.IsNullOrEmpty(SessionInfo.PrimaryPropertyInfo.PropertyType) || item.Value.PropertyType.Contains(SessionInfo.PrimaryPropertyInfo.PropertyType)))
                                {
                                    item.Value.IsEnabled = true;
                                }
                            }
                            else
                            {
                                item.Value.IsEnabled = true;
                            }
                        }
                    }
                }
                
                // Take enabled entries in this order: header A, page X, page Y, header B, page Z.
                // They get A(0,0), X(0,0), Y(0,1), B(1,0) and Z(1,0). A header shares its pair
                // with its first page, which is why the lookups filter on ViewType. A page enabled
                // before any header gets primary -1.
                if (item.Value.IsEnabled)
                {
                    if (item.Value.ViewType == null)
                    {
                        _lastSecondaryTabIndex = 0;
                        _lastPrimaryTabIndex++;
                        item.Value.PrimaryTabIndex = _lastPrimaryTabIndex;
                        item.Value.SecondaryTabIndex = 0; //Fake item for page navigation
                    }
                    else
                    {
                        item.Value.PrimaryTabIndex = _lastPrimaryTabIndex;
                        item.Value.SecondaryTabIndex = _lastSecondaryTabIndex;
                        _lastSecondaryTabIndex++;
                    }                    
                }
                else
                {
                    // Disabled entries get -1, which GetIndex logs as an illegal index.
                    item.Value.PrimaryTabIndex = -1;
                    item.Value.SecondaryTabIndex = -1;
                }
            }
        }
    }
}
