namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Describes the device and app version asking for the configuration.
    /// </summary>
    public class DataSyncConfigurationRequest
    {
        public string AppVersionName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceOSVersion { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceId { get; set; }
    }
}
