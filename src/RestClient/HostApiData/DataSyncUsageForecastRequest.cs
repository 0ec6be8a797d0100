/*
 * Request naming one account for a usage forecast.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncUsageForecastRequest
    {
        public string AccountNumber { get; set; }
    }
}
