/*
 * Encrypts strings for the app with AES-CBC and PKCS7 padding through PCLCrypto. The key and IV
 * are built once in the static constructor from the device information service, and Encrypt and
 * Decrypt share them. Text therefore decrypts only with the identifiers that encrypted it. Both
 * methods catch any exception and return their input unchanged, so a failed call returns the same
 * string it was given.
 */
using System;
using System.Text;
using Microsoft.AppCenter.Analytics;
using PCLCrypto;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
    public static class CryptoUtil
    {
        static readonly ICryptographicKey Key;
        static readonly byte[] Iv;

        static CryptoUtil()
        {
            // * Key length must be 16 bytes(128 bits).
            // * IV length must be 16 bytes(128 bits).
            var deviceInfo = DependencyService.Get<IAppInfo>();
            var key   = new byte [] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            Iv   = new byte [] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            
            // Up to 16 UTF-8 bytes of DeviceId overwrite the key start. A 10-byte ID fills
            // positions 0 to 9 and leaves the rest at their initial fill, and longer IDs are cut
            // at 16.
            var updatedKeyBytes = Encoding.UTF8.GetBytes (deviceInfo.DeviceId);
            var minLength = Math.Min(updatedKeyBytes.Length, 16);
            for (var i = 0; i < minLength; i++)
            {
                key[i] = updatedKeyBytes[i];
            }
            
            // The IV is filled the same way from EncryptionString, up to 16 bytes.
            var updatedIVBytes = Encoding.UTF8.GetBytes (deviceInfo.EncryptionString);
            minLength = Math.Min(updatedIVBytes.Length, 16);
            for (var j = 0; j < minLength; j++)
            {
                Iv[j] = updatedIVBytes[j];
            }

            var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            Key = provider.CreateSymmetricKey(key);
        }

        public static string Encrypt(string plainText)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                var encryptedBytes = WinRTCrypto.CryptographicEngine.Encrypt(Key, bytes, Iv);
                return Convert.ToBase64String(encryptedBytes);
            }
            catch
            {
                // Any failure, such as null input, returns the argument instead of ciphertext.
                return plainText;
            }
        }

        public static string Decrypt(string encryptedText)
        {
            try
            {
                var encryptedBytes = Convert.FromBase64String(encryptedText);
                var bytes          = WinRTCrypto.CryptographicEngine.Decrypt(Key, encryptedBytes, Iv);                
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            catch
            {
                // Input that is not Base64, or that does not decrypt, comes back unchanged, so
                // text that was never encrypted passes straight through.
                return encryptedText;
            }
        }
    }
}
