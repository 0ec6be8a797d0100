/*
 * Outage tips with their categories; each tip's OutageTipCategoryId has the same name and string
 * type as the category's id, and both types carry an Order integer.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncOutageTipsResponse
    {
        public List<OutageTip> OutageTips { get; set; }
        public List<OutageTipCategory> OutageTipCategories { get; set; }

        public class OutageTip
        {
            public int OutageTipId { get; set; }
            /// <summary>
            /// A string id, while OutageTipId above is an int.
            /// </summary>
            public string OutageTipCategoryId { get; set; }
            public string Title { get; set; }
            public string Body { get; set; }
            /// <summary>
            /// Order is a plain int with no range enforced here.
            /// </summary>
            public int Order { get; set; }
        }

        public class OutageTipCategory
        {
            public string OutageTipCategoryId { get; set; }
            public string MainCategoryKey { get; set; }
            public string Name { get; set; }
            public int Order { get; set; }
        }

        public static class CategoryKey
        {
            public const string About = "About";
            public const string Prepare = "Prepare";
            public const string During = "During";
            public const string After = "After";
        }
    }
}
