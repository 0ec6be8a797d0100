namespace BralaVik.Services
{
    /// <summary>
    /// The push notification platform of a device token; sent as its name.
    /// </summary>
    public enum PlatformType
    {
        Android,
        iOS
    }
}
