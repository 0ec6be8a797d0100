/*
 * Starts and stops the app's background synchronisation. Neither call returns a result.
 */
namespace BralaVik.Services
{
    public interface IBackgroundSynchroniseService
    {
        void StartBackgroundSynchronisation();
        void StopBackgroundSynchronisation();
    }
}
