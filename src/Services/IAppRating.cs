namespace BralaVik.Services
{
    /// <summary>
    /// Opens the store's rating for the app; implemented by the platform.
    /// </summary>
    public interface IAppRating
    {
        void RateApp();
    }
}
