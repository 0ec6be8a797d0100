/*
 * Request naming one account whose meters are wanted.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncMetersRequest
    {
        public string AccountNumber { get; set; }
    }
}
