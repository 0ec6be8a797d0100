using BralaVik.Helpers;
using SQLite;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// The single stored login session. The two dates are kept as text (DateTimeOffset.ToString).
    /// Between Encrypt and Decrypt every personal or secret field holds ciphertext; the flags and
    /// dates stay plain.
    /// </summary>
    public class UserSession
    {
        public bool IsLoggedOut { get; set; }
        public bool UseSavedLogin { get; set; }
        public string UserLogin { get; set; }
        public string AuthToken { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string PreferredName { get; set; }
        public string Email { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string LoginDateTime { get; set; }
        public string Expiration { get; set; }

        /// <summary>
        /// Converts the fields in place, so calling it twice encrypts already encrypted text.
        /// </summary>
        public void Encrypt()
        {
            UserLogin = CryptoUtil.Encrypt(UserLogin);
            AuthToken = CryptoUtil.Encrypt(AuthToken);
            Password = CryptoUtil.Encrypt(Password);
            Name = CryptoUtil.Encrypt(Name);
            PreferredName = CryptoUtil.Encrypt(PreferredName);
            Email = CryptoUtil.Encrypt(Email);
            HomePhone = CryptoUtil.Encrypt(HomePhone);
            WorkPhone = CryptoUtil.Encrypt(WorkPhone);
            MobilePhone = CryptoUtil.Encrypt(MobilePhone);
        }

        public void Decrypt()
        {
            UserLogin = CryptoUtil.Decrypt(UserLogin);
            AuthToken = CryptoUtil.Decrypt(AuthToken);
            Password = CryptoUtil.Decrypt(Password);
            Name = CryptoUtil.Decrypt(Name);
            PreferredName = CryptoUtil.Decrypt(PreferredName);
            Email = CryptoUtil.Decrypt(Email);
            HomePhone = CryptoUtil.Decrypt(HomePhone);
            WorkPhone = CryptoUtil.Decrypt(WorkPhone);
            MobilePhone = CryptoUtil.Decrypt(MobilePhone);
        }
    }
}
