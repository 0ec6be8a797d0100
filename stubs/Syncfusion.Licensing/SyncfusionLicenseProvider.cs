// Stands in for Syncfusion.Licensing (SyncfusionLicenseProvider): licence registration that accepts no key.
namespace Syncfusion.Licensing
{
    /// <summary>
    /// Takes the app's licence key at start-up. No key is valid here: every key is refused and
    /// recorded as refused, so the controls run unlicensed.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        /// <summary>How many keys have been offered and refused.</summary>
        public static int RefusedCount { get; private set; }

        /// <summary>Always false: no key is ever accepted.</summary>
        public static bool IsLicensed => false;

        public static void RegisterLicense(string licenseKey)
        {
            RefusedCount++;
        }
    }
}
