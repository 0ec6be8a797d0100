/*
 * Three rule lists, for page, URL and action rules, share TrackerRule, whose static helpers turn
 * names into NavPageNames or ActionNames values.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncTrackerRulesResponse
    {
        public List<TrackerRule> PageNavigationRules { get; set; }
        public List<TrackerRule> UrlNavigationRules { get; set; }
        public List<TrackerRule> ActionRules { get; set; }
    }

    public class TrackerRule
    {
        public string TriggerId { get; set; }
        public string ContractType { get; set; }
        public string AccountNumber { get; set; }

        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric text, so "3" parses even
        /// if no member has that value; null, empty or unknown text yields IllegalNavPageId.
        /// </summary>
        public static NavPageNames NavPageEnumFromString(string navPageName)
        {
            if (!System.Enum.TryParse(navPageName, out NavPageNames enumValue))
            {
                enumValue = NavPageNames.IllegalNavPageId;
            }
            return enumValue;
        }

        /// <summary>
        /// Same pattern for ActionNames, falling back to IllegalActionId.
        /// </summary>
        public static ActionNames ActionEnumFromString(string navPageName)
        {
            if (!System.Enum.TryParse(navPageName, out ActionNames enumValue))
            {
                enumValue = ActionNames.IllegalActionId;
            }
            return enumValue;
        }
    }
}
