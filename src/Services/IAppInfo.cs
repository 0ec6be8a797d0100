namespace BralaVik.Services
{
    /// <summary>
    /// Facts about the app and the device it runs on.
    /// </summary>
    public interface IAppInfo
    {
        string DeviceId { get; }
        string PackageName { get; }
        string AppVersionName { get; }
        string DeviceModel { get; }
        string AppInfoString { get; }
        string EncryptionString { get; }
        string OSVersion { get; }
        string DeviceUserName { get; }
        bool CheckSystemVersion(int major, int minor);
    }
}
