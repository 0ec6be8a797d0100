using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// The base URL of every back-end service and the addresses of the web pages.
    /// </summary>
    public class DataSyncConfigurationResponse
    {
        public List<DataSyncHostApi> Apis { get; set; }
        public List<DataSyncUrl> Urls { get; set; }
    }
}
