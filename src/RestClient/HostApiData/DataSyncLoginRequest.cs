/*
 * Login credentials together with a device id.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncLoginRequest
    {
        public string Password { get; set; }
        public string UserName { get; set; }
        public string DeviceUid { get; set; }
    }
}
