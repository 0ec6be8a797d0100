/*
 * Sends page-navigation, URL and action events to App Center Analytics, and page and URL events
 * also to Firebase Analytics, filtered by rules cached from app properties. The public static
 * entry points each take _trackerLock, get the lazily created singleton and check a rule before
 * building parameters through CreateCommonParameters. PageNavigate keeps the current page, the
 * previous page and the start time between calls, so each call reports on the page being left.
 * Rules are loaded at construction and again when a TrackerRulesDataSyncService publishes new
 * data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BralaVik.RestClient.HostApiData;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.PageModels;
using Newtonsoft.Json;
using BralaVik.Helpers;
using Microsoft.AppCenter.Analytics;
using BralaVik.Models;
using Plugin.FirebaseAnalytics;

namespace BralaVik.Services
{
    public class DALTAVOTracker
    {
        /// <summary>
        /// Page currently on screen; PageNavigate reports it when the next page arrives.
        /// </summary>
        private BasePageModel _lastViewModel;
        /// <summary>
        /// Page shown before _lastViewModel; its title is sent as the "from" page.
        /// </summary>
        private BasePageModel _fromViewModelNavigated;
        /// <summary>
        /// When _lastViewModel became current; used to measure time spent on it.
        /// </summary>
        private DateTime _lastViewStarted = DateTime.Now;
        /// <summary>
        /// Starts empty, so its rule lists stay unset until LoadTrackerRules runs and both rule
        /// checks return false.
        /// </summary>
        private TrackerRules _trackerRules = new TrackerRules();

        /// <summary>
        /// Shared by all static entry points and rule loading, so rule reloads and the navigation
        /// state fields are never touched by two threads at once.
        /// </summary>
        static object _trackerLock = new object();
        private static DALTAVOTracker _instance;

        /// <summary>
        /// Fallback for the minimum seconds on a page when the Analytics_MinSecondsOnPage setting
        /// is absent; also the bound of the "0-3s" bucket.
        /// </summary>
        private const double MinimumSecondsToAllowTruncationOfPage = 3d;

        private DALTAVOTracker()
        {
            // This runs inside GetInstance, which callers invoke while holding _trackerLock; C#
            // locks are reentrant, so taking the lock again here does not block.
            LoadTrackerRules();

            // Any sync service message reaches GotNewData, which filters it by the sender's type.
            MessagingCenter.Subscribe<ServerDataSyncService, ServerDataSyncService.ServerMessageParameter>(this, "NewServerDataReceivedMessage", GotNewData);
        }

        /// <summary>
        /// Only tracker rule syncs trigger a reload; messages from other services are ignored.
        /// </summary>
        private void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is TrackerRulesDataSyncService)
            {
                LoadTrackerRules();
            }
        }

        /// <summary>
        /// Replaces the cached rules with the JSON stored under the TrackerRules app property, or
        /// with empty rules when that key is absent.
        /// </summary>
        private void LoadTrackerRules()
        {
            lock (_trackerLock)
            {
                if (Application.Current.Properties.ContainsKey(AppDataPersistenceKeys.TrackerRules.ToString()))
                {
                    var savedTrackerRules = Application.Current.Properties[AppDataPersistenceKeys.TrackerRules.ToString()];

                    _trackerRules = JsonConvert.DeserializeObject<TrackerRules>(savedTrackerRules as string);
                }
                else
                {
                    _trackerRules = new TrackerRules();
                }
            }
        }

        /// <summary>
        /// Call on each page change: it may report the page being left, then makes viewModel the
        /// current page and restarts the timer.
        /// </summary>
        public static void PageNavigate(BasePageModel viewModel)
        {
            try
            {
                lock (_trackerLock)
                {
                    var instance = GetInstance();

                    // A configured value overrides the 3 second default; for example a setting of
                    // "5" means only visits longer than 5 seconds are reported.
                    var truncationSecondsConfig = ConfigInfo.LookupHelpMessage("Analytics_MinSecondsOnPage");
                    double minimumSecondsToAllowTruncationOfPage = truncationSecondsConfig != null ? Convert.ToDouble(truncationSecondsConfig) : MinimumSecondsToAllowTruncationOfPage;

                    // The rule is checked against the page being left, not the new one; on the
                    // first call there is no earlier page and nothing is reported.
                    if (instance._lastViewModel != null && instance.CheckPageRule(instance._lastViewModel.Name))
                    {
                        var secondsSpentOnPage = DateTime.Now.Subtract(instance._lastViewStarted).TotalSeconds;
                        // Visits at or under the threshold are dropped, while the state below is
                        // still moved on.
                        if (secondsSpentOnPage > minimumSecondsToAllowTruncationOfPage)
                        {
                            // Going to a new page, done on the old one
                            var commonParameters = instance.CreateCommonParameters(instance._fromViewModelNavigated?.Title ?? "Welcome");

                            // Buckets the visit length; for example 12 seconds fails the first two
                            // tests and lands in "10-30s".
                            string timeSpentRange;
                            if (secondsSpentOnPage < MinimumSecondsToAllowTruncationOfPage)
                                timeSpentRange = "0-3s";
                            else if (secondsSpentOnPage < 10)
                                timeSpentRange = "3-10s";
                            else if (secondsSpentOnPage < 30)
                                timeSpentRange = "10-30s";
                            else if (secondsSpentOnPage < 60)
                                timeSpentRange = "30-60s";
                            else
                                timeSpentRange = "60+s";

                            // Firebase gets PageName and TimeSpent first, then the common keys;
                            // none of the common keys clash with these two, so Add does not throw.
                            Dictionary<string, object> firebaseParms = new Dictionary<string, object>();
                            firebaseParms.Add("PageName", instance._lastViewModel.Title);
                            firebaseParms.Add("TimeSpent", timeSpentRange);
                            foreach (var kvp in commonParameters)
                            {
                                firebaseParms.Add(kvp.Key, kvp.Value);
                            }
                            CrossFirebaseAnalytics.Current.LogEvent("PageNavigation", firebaseParms);
                            Helpers.Logging.GetInstance().Log(Helpers.Logging.Level.Debug, $">>> G4 {instance._lastViewModel.Title}");

                            // App Center gets the same bucket, while the page title goes into the
                            // event name instead of a parameter.
                            commonParameters.Add("TimeSpent", timeSpentRange);

                            Analytics.TrackEvent($"{instance._lastViewModel.Title} (Nav)", commonParameters);

                            // Builds a readable key=value list of the Firebase parameters for the
                            // debug log.
                            string s = string.Empty;
                            foreach (var parm in firebaseParms)
                            {
                                s = s + " \"" + parm.Key + "\"=" + parm.Value?.ToString();
                            }
                            Logging.GetInstance().Log(Logging.Level.Debug, "PageNavigation: " + s);
                        }
                    }

                    // These three assignments shift the history by one page: the old current page
                    // becomes the "from" page and viewModel becomes current.
                    instance._lastViewStarted = DateTime.Now;
                    instance._fromViewModelNavigated = instance._lastViewModel;

                    instance._lastViewModel = viewModel;
                }

            }
            catch (Exception ex)
            {
                Helpers.Logging.GetInstance().Log(Logging.Level.Error, $">>> PageNavigate {ex.Message}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Matches when a rule names this page and its contract type and account number filters are
        /// each empty, equal to the session's values, or unusable because the session has no
        /// primary property; with no rule list, nothing is tracked.
        /// </summary>
        private bool CheckPageRule(NavPageNames viewName)
        {
            var trackerRules = _trackerRules.PageNavigationRules;

            if (trackerRules == null)
                return false;

            return trackerRules.Any(rule => rule.NavPageId == viewName &&
            (string.IsNullOrEmpty(rule.ContractType) || SessionInfo.PrimaryPropertyInfo == null || rule.ContractType == SessionInfo.PrimaryPropertyInfo.ContractType) &&
            (string.IsNullOrEmpty(rule.AccountNumber) || SessionInfo.PrimaryPropertyInfo == null || rule.AccountNumber == SessionInfo.PrimaryAccountNumber)
            );
        }

        /// <summary>
        /// Sends a "{urlKey} (URL)" event to App Center and a UrlNavigation event to Firebase, both
        /// with the common parameters plus page name, URL key and path.
        /// </summary>
        public static void UrlNavigate(string urlKey, string pageTitle, string urlPath)
        {
            lock (_trackerLock)
            {
                var instance = GetInstance();

                if (instance.CheckUrlRule(urlKey))
                {
                    var commonParameters = instance.CreateCommonParameters(pageTitle);               
                    commonParameters.Add("PageName", pageTitle);
                    commonParameters.Add("UrlKey", urlKey);
                    commonParameters.Add("UrlPath", urlPath);
                    Analytics.TrackEvent($"{urlKey} (URL)", commonParameters);

                    Dictionary<string, object> firebaseParms = new Dictionary<string, object>();
                    foreach (var kvp in commonParameters)
                    {
                        firebaseParms.Add(kvp.Key, kvp.Value);
                    }

                    CrossFirebaseAnalytics.Current.LogEvent($"UrlNavigation", firebaseParms);
                    Helpers.Logging.GetInstance().Log(Helpers.Logging.Level.Info, $">>> Url navigation: {urlKey}");

                    string s = string.Empty;
                    foreach (var parm in commonParameters)
                    {
                        s = s + " \"" + parm.Key + "\"=" + parm.Value;
                    }
                    Logging.GetInstance().Log(Logging.Level.Debug, "Url navigation: " + s);
                }
            }
        }

        /// <summary>
        /// Every URL key passes, so each call to UrlNavigate is reported.
        /// </summary>
        private bool CheckUrlRule(string urlKey)
        {
            return true;
        }

        /// <summary>
        /// Sends an "{action} (Action)" event with the common parameters, using the source page's
        /// title as the "from" value.
        /// </summary>
        public static void Action(ActionNames action, BasePageModel viewModelFrom)
        {
            lock (_trackerLock)
            {
                var instance = GetInstance();

                if (instance.CheckActionRule(action))
                {
                    var commonParameters = instance.CreateCommonParameters(viewModelFrom.Title);

                    Analytics.TrackEvent($"{action.ToString()} (Action)", commonParameters);
                }
            }
        }

        /// <summary>
        /// Use this where a value needs to be taken into account with the analytics.  For example, action to switch-user 
        /// would include the account number that the user has asked to switch to.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="properties"></param>
        public static void Action(ActionNames action, Dictionary<string, string> properties)
        {
            lock (_trackerLock)
            {
                var instance = GetInstance();

                if (instance.CheckActionRule(action))
                {
                    // These keys differ from the ones CreateCommonParameters uses; a caller
                    // property with one of the same names makes Add throw ArgumentException, which
                    // this method does not catch.
                    var userInfo = new Dictionary<string, string>
                    {
                        // No need to track the customer ID as we have the account number and that's enough to identify
                        { "Account number", string.IsNullOrEmpty(SessionInfo.PrimaryAccountNumber) ? "Anonymous" : SessionInfo.PrimaryAccountNumber },
                        { "Contract type", SessionInfo.UserInfo == null || SessionInfo.UserInfo.IsLoggedOut || SessionInfo.PrimaryPropertyInfo == null ? "Logged out" : SessionInfo.PrimaryPropertyInfo.ContractType },
                        { "Plan code", SessionInfo.UserInfo == null || SessionInfo.UserInfo.IsLoggedOut || SessionInfo.PrimaryPropertyInfo == null ? "Logged out" : SessionInfo.PrimaryPropertyInfo.PlanCode },
                        { "Property type", SessionInfo.UserInfo == null || SessionInfo.UserInfo.IsLoggedOut || SessionInfo.PrimaryPropertyInfo == null ? "Logged out" : SessionInfo.PrimaryPropertyInfo.PropertyType }
                    };

                    // Append other properties passed in
                    foreach (var prop in properties)
                        userInfo.Add(prop.Key, prop.Value);

                    Analytics.TrackEvent($"{action.ToString()} (Action)", userInfo);
                }
            }
        }

        /// <summary>
        /// Uses the same contract type and account number filters as CheckPageRule, applied to the
        /// action rules.
        /// </summary>
        private bool CheckActionRule(ActionNames action)
        {
            var trackerRules = _trackerRules.ActionRules;

            if (trackerRules == null)
                return false;

            return trackerRules.Any(rule => rule.ActionId == action &&
            (string.IsNullOrEmpty(rule.ContractType) || SessionInfo.PrimaryPropertyInfo == null || rule.ContractType == SessionInfo.PrimaryPropertyInfo.ContractType) &&
            (string.IsNullOrEmpty(rule.AccountNumber) || SessionInfo.PrimaryPropertyInfo == null || rule.AccountNumber == SessionInfo.PrimaryAccountNumber)
            );
        }

        /// <summary>
        /// Builds the base parameters for all events: account number or "Anonymous", a "from"
        /// title, contract details, and device platform and type.
        /// </summary>
        private Dictionary<string, string> CreateCommonParameters(string pageTitle)
        {
            // A null, empty or whitespace title becomes "No title available".
            string navFrom = string.IsNullOrWhiteSpace(pageTitle) ? "No title available" : pageTitle;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "AccountNumber", string.IsNullOrEmpty(SessionInfo.PrimaryAccountNumber) ? "Anonymous" : SessionInfo.PrimaryAccountNumber },
                { "NavigatedFrom", navFrom }
            };

            // Missing user info, a logged-out user or no contract type on the primary property all
            // report "Logged out" for the three contract fields.
            if (SessionInfo.UserInfo == null || SessionInfo.UserInfo.IsLoggedOut || SessionInfo.PrimaryPropertyInfo?.ContractType == null)
            {
                // No contract or property info if we're logged out
                parameters.Add("ContractType", "Logged out");
                parameters.Add("PlanCode", "Logged out");
                parameters.Add("PropertyType", "Logged out");
            }
            else
            {
                parameters.Add("ContractType", SessionInfo.PrimaryPropertyInfo.ContractType);
                parameters.Add("PlanCode", SessionInfo.PrimaryPropertyInfo.PlanCode);
                // Only the code "B" maps to Business; any other value, including null, reports
                // Residential.
                parameters.Add("PropertyType", SessionInfo.PrimaryPropertyInfo.PropertyType == "B" ? "Business" : "Residential");
            }

            parameters.Add("DevicePlatform", DeviceInfo.Platform.ToString());
            parameters.Add("DeviceType", DeviceInfo.DeviceType.ToString());

            return parameters;
        }

        /// <summary>
        /// Creates the tracker on first use; every caller here already holds _trackerLock, which
        /// keeps creation to one instance.
        /// </summary>
        private static DALTAVOTracker GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DALTAVOTracker();
            }

            return _instance;
        }
    }
}
