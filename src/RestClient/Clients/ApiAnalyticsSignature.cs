/*
 * Holds the single analytics route segment, used for user feedback.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiAnalyticsSignature
    {
        public const string UserFeedback = "userfeedback";
    }
}
