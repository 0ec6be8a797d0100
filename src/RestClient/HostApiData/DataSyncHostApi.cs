/*
 * Name and Url pair describing one host API entry.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncHostApi
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
