/*
 * Request naming one account whose prepaid balance is wanted.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPrepaidBalanceRequest
    {
        public string AccountNumber { get; set; }
    }
}
