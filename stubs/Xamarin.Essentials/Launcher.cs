// Stands in for Xamarin.Essentials.Launcher: prints the address the phone would hand to another app.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceStandIn.Print($"[launcher] {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
