// Stands in for PCLCrypto's symmetric-key API (WinRTCrypto, AES-CBC-PKCS7), handed on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// PCLCrypto's enum names many symmetric algorithms; this one names only AES in CBC mode with
    /// PKCS7 padding, and OpenAlgorithm throws NotSupportedException for any other value.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7,
    }

    public interface ICryptographicKey
    {
        /// <summary>The key length in bits.</summary>
        int KeySize { get; }
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);

        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    /// <summary>
    /// PCLCrypto's WinRTCrypto also offers hashing, asymmetric keys, key derivation and random
    /// data; this stub has only the symmetric key provider and the engine.
    /// </summary>
    public static class WinRTCrypto
    {
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();

        public static ICryptographicEngine CryptographicEngine { get; } = new AesCryptographicEngine();
    }

    class SymmetricKeyAlgorithmProviderFactory : ISymmetricKeyAlgorithmProviderFactory
    {
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            if (algorithm != SymmetricAlgorithm.AesCbcPkcs7)
                throw new NotSupportedException(algorithm.ToString());
            return new AesCbcPkcs7Provider();
        }
    }

    class AesCbcPkcs7Provider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            if (keyMaterial == null)
                throw new ArgumentNullException(nameof(keyMaterial));
            if (keyMaterial.Length != 16 && keyMaterial.Length != 24 && keyMaterial.Length != 32)
                throw new ArgumentException("AES keys are 128, 192 or 256 bits long.", nameof(keyMaterial));
            return new AesKey((byte[])keyMaterial.Clone());
        }
    }

    class AesKey : ICryptographicKey
    {
        public AesKey(byte[] material)
        {
            Material = material;
        }

        public byte[] Material { get; }

        public int KeySize => Material.Length * 8;
    }

    class AesCryptographicEngine : ICryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Create(key, iv))
            using (var encryptor = aes.CreateEncryptor())
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Create(key, iv))
            using (var decryptor = aes.CreateDecryptor())
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        static Aes Create(ICryptographicKey key, byte[] iv)
        {
            var aesKey = key as AesKey ?? throw new ArgumentException("Not a key of this provider.", nameof(key));
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = aesKey.Material;
            // Without an IV the CBC chain starts from zeros.
            aes.IV = iv ?? new byte[aes.BlockSize / 8];
            return aes;
        }
    }
}
