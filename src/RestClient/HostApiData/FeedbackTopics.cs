/*
 * Feedback topics form a two-level tree: FeedbackTopics holds Topic entries, each with SubTopic
 * entries, and both levels declare string constants beside their Id and Name. Subtopic values
 * repeat across topics, and Other appears under all four, so a subtopic value is only unambiguous
 * together with its topic.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class FeedbackTopics
    {
        /// <summary>
        /// The property named Topic holds a list of Topic items; inside this class, the name Topic
        /// in the type still means the class.
        /// </summary>
        public List<Topic> Topic { get; set; }
    }

    public class Topic
    {
        public string Id { get; set; }

        /// <summary>
        /// These four values match the names of the nested classes in SubTopic.
        /// </summary>
        public const string SuggestAnImprovement = "SuggestAnImprovement";
        public const string GiveUsACompliment = "GiveUsACompliment";
        public const string ReportAProblem = "ReportAProblem";
        public const string RequestAssistance = "RequestAssistance";

        public string Name { get; set; }

        public List<SubTopic> Subtopic { get; set; }
    }

    public class SubTopic
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Shares its name with the Topic.SuggestAnImprovement constant, so qualify it with
        /// SubTopic.
        /// </summary>
        public class SuggestAnImprovement
        {
            public const string Usage = "Usage";
            public const string ProjectedBill = "ProjectedBill";
            public const string Payments = "Payments";
            public const string BillHistory = "BillHistory";
            public const string Outages = "Outages";
            public const string Other = "Other";
        }

        public class GiveUsACompliment
        {
            public const string EasyToUse = "EasyToUse";
            public const string GreatNavigation = "GreatNavigation";
            public const string FastRegistration = "FastRegistration";
            public const string UsefulFeature = "UsefulFeature";
            public const string Other = "Other";
        }

        /// <summary>
        /// Same six values as SuggestAnImprovement.
        /// </summary>
        public class ReportAProblem
        {
            public const string Usage = "Usage";
            public const string ProjectedBill = "ProjectedBill";
            public const string Payments = "Payments";
            public const string BillHistory = "BillHistory";
            public const string Outages = "Outages";
            public const string Other = "Other";
        }

        public class RequestAssistance
        {
            public const string Registration = "Registration";
            public const string Payments = "Payments";
            public const string UpdateMyDetails = "UpdateMyDetails";
            public const string Account = "Account";
            public const string Other = "Other";
        }
    }
}
