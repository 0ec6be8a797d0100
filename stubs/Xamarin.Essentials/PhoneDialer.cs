// Stands in for Xamarin.Essentials.PhoneDialer: prints the number the phone would dial.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceStandIn.Print($"[dialer] {number}");
        }
    }
}
