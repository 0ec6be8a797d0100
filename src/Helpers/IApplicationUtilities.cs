namespace BralaVik.Helpers
{
    /// <summary>
    /// Application-level actions of the platform.
    /// </summary>
    public interface IApplicationUtilities
    {
        void CloseApplication();
    }
}
