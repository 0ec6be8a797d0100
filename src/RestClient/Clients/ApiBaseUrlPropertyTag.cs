/*
 * Eight area keys kept as string constants, each value spelled exactly like its identifier, with a
 * leading capital letter.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiBaseUrlPropertyTag
    {
        public const string Billing = "Billing";
        public const string Analytics = "Analytics";
        public const string Prepaid = "Prepaid";
        public const string Usage = "Usage";
        public const string Payment = "Payment";
        public const string Notification = "Notification";
        public const string Network = "Network";
        public const string Outages = "Outages";
    }
}
