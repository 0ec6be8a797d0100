// Stands in for Xamarin.Essentials.DeviceInfo: a physical phone of the platform Xamarin.Forms runs as.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2,
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Create(string devicePlatform)
        {
            if (string.IsNullOrEmpty(devicePlatform))
                throw new ArgumentNullException(nameof(devicePlatform));
            return new DevicePlatform(devicePlatform);
        }

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public override string ToString() => _name ?? string.Empty;
    }

    /// <summary>
    /// Xamarin.Essentials asks the operating system and can report Virtual on an emulator; here the
    /// platform comes from Device.RuntimePlatform and DeviceType is fixed.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>The platform the phone runs, as Xamarin.Forms reports it (Device.RuntimePlatform).</summary>
        public static DevicePlatform Platform => DevicePlatform.Create(Device.RuntimePlatform);

        /// <summary>Never an emulator.</summary>
        public static DeviceType DeviceType => DeviceType.Physical;
    }
}
