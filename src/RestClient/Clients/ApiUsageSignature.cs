/*
 * Usage route segments; the hourly usage tag is just get.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiUsageSignature
    {
        public const string HourlyUsageTag = "get";
        public const string UsageForecastTag = "stats/forecast";
        public const string DownloadMyUsage = "stats/download";
    }
}
