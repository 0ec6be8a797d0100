/*
 * Tracking rule sets grouped by page navigation, URL navigation and actions. Each rule may carry a
 * contract type and an account number, plus a page, URL or action id.
 */
using System.Collections.Generic;

namespace BralaVik.Models
{
    public class TrackerRules 
    {
        /// <summary>
        /// The three lists start empty rather than null, so rules can be added at once.
        /// </summary>
        public List<NavPageTrackerRule> PageNavigationRules { get; set; } = new List<NavPageTrackerRule>();
        public List<NavUrlTrackerRule>  UrlNavigationRules { get; set; } = new List<NavUrlTrackerRule>();
        public List<ActionTrackerRule>  ActionRules { get; set; } = new List<ActionTrackerRule>();
    }

    public class TrackerRule
    {
        public string ContractType { get; set; }
        public string AccountNumber { get; set; }
    }

    public class NavPageTrackerRule : TrackerRule
    {
        public global::BralaVik.RestClient.HostApiData.NavPageNames NavPageId { get; set; }
    }

    public class ActionTrackerRule : TrackerRule
    {
        public global::BralaVik.RestClient.HostApiData.ActionNames ActionId { get; set; }
    }

    public class NavUrlTrackerRule : TrackerRule
    {
        public string NavUrlId { get; set; }
    }
}
