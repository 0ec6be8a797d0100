namespace BralaVik.Security
{
    /// <summary>
    /// Checks on the device the app runs on; implemented by the platform.
    /// </summary>
    public interface IHardwareSecurity
    {
        bool IsJailBreaked();
        bool IsInEmulator();
    }
}
