/*
 * Persists small per-device settings through Xamarin.Essentials Preferences, each stored under its
 * own property name as the key. Unset values read as null, except ServerUrl, which falls back to a
 * built-in address.
 */
using Xamarin.Essentials;

namespace BralaVik
{
    public static class LocalSettings
    {
        public const string CredentialsSalt = "CREDENTIALS_SALT_PLACEHOLDER";

        public static string AccountNumber
        {
            get => Preferences.Get(nameof(AccountNumber), null);
            set => Preferences.Set(nameof(AccountNumber), value);
        }

        public static string ContractType
        {
            get => Preferences.Get(nameof(ContractType), null);
            set => Preferences.Set(nameof(ContractType), value);
        }

        public static string PendingPaymentTransactionId
        {
            get => Preferences.Get(nameof(PendingPaymentTransactionId), null);
            set => Preferences.Set(nameof(PendingPaymentTransactionId), value);
        }

        /// <summary>
        /// The back end that the app initialises from; config/get hands out every other address.
        /// </summary>
        public static string ServerUrl
        {
            // A stored value replaces the initialisation host for all later reads; the default
            // applies only while nothing is stored.
            get => Preferences.Get(nameof(ServerUrl), "https://mobile.sync-host.example/main/");
            set => Preferences.Set(nameof(ServerUrl), value);
        }

        public static string Credentials
        {
            get => Preferences.Get(nameof(Credentials), null);
            set => Preferences.Set(nameof(Credentials), value);
        }

        /// <summary>
        /// True once any Credentials value is stored; it is derived on each read, not kept
        /// separately.
        /// </summary>
        public static bool HasPIN
        {
            get { return Credentials != null; }
        }
    }
}
