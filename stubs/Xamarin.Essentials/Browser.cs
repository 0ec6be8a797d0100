// Stands in for Xamarin.Essentials.Browser: prints the page the phone's browser would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) =>
            OpenAsync(new Uri(uri), launchMode);

        /// <summary>
        /// Only prints the address and completes at once; Xamarin.Essentials opens a real browser.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            var where = launchMode == BrowserLaunchMode.External ? "external" : "in app";
            DeviceStandIn.Print($"[browser] ({where}) {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
