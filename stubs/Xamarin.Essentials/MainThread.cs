// Stands in for Xamarin.Essentials.MainThread: the main thread is the one Xamarin.Forms dispatches to.
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;
    }
}
