using System.Threading.Tasks;
using Xamarin.Forms;

namespace BralaVik.Services
{
    /// <summary>
    /// Takes screenshots, as PNG bytes; implemented by the platform.
    /// </summary>
    public interface IScreenshotManager
    {
        /// <summary>
        /// The whole screen.
        /// </summary>
        Task<byte[]> CaptureAsync();
        /// <summary>
        /// The area of one view.
        /// </summary>
        Task<byte[]> CaptureAsync(View view);
    }
}
