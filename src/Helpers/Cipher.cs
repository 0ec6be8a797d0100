/*
 * Encrypts and decrypts strings with AES-256 in CBC mode under a password, passing ciphertext as
 * Base64. The public methods UTF-8 encode the text, hash the password with SHA-256, and hand both
 * to the private byte methods. Those methods derive key and IV with Rfc2898DeriveBytes over 1000
 * iterations using a salt built into the code. The same password therefore always yields the same
 * key and IV, which is what lets Decrypt reverse Encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BralaVik.Helpers
{
	public class Cipher : ICipher
	{
		public string Encrypt(string plainText, string password)
		{
			// Null text gives null, and a null password is hashed as an empty one rather than
			// throwing.
			if (plainText == null) return null;
			if (password == null) password = string.Empty;

			var bytesToBeEncrypted = Encoding.UTF8.GetBytes(plainText);
			var passwordBytes = Encoding.UTF8.GetBytes(password);
			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			var bytesEncrypted = Encrypt(bytesToBeEncrypted, passwordBytes);
			return Convert.ToBase64String(bytesEncrypted);
		}

		public string Decrypt(string encryptedText, string password)
		{
			if (encryptedText == null) return null;
			if (password == null) password = string.Empty;
			
			// Text that is not valid Base64 makes FromBase64String throw a FormatException, and it
			// is not caught here.
			var bytesToBeDecrypted = Convert.FromBase64String(encryptedText);
			var passwordBytes = Encoding.UTF8.GetBytes(password);
			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			var bytesDecrypted = Decrypt(bytesToBeDecrypted, passwordBytes);
			return Encoding.UTF8.GetString(bytesDecrypted);
		}

		byte[] Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
		{
			byte[] encryptedBytes = null;
			var saltBytes = new byte[] {1, 2, 3, 4, 5, 6, 7, 8};

			using (var ms = new MemoryStream())
			{
				using (var aes = new RijndaelManaged())
				{
					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);

					aes.KeySize = 256;
					aes.BlockSize = 128;
					// The first 32 derived bytes become the key and the next 16 the IV. Decrypt
					// must read them in the same order to reproduce both.
					aes.Key = key.GetBytes(aes.KeySize / 8);
					aes.IV = key.GetBytes(aes.BlockSize / 8);
					aes.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						// Closing flushes the final padded block into the memory stream, so
						// ToArray returns the whole ciphertext.
						cs.Close();
					}

					encryptedBytes = ms.ToArray();
				}
			}

			return encryptedBytes;
		}

		byte[] Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
		{
			byte[] decryptedBytes = null;
			var saltBytes = new byte[] {1, 2, 3, 4, 5, 6, 7, 8};

			using (var ms = new MemoryStream())
			{
				using (var aes = new RijndaelManaged())
				{
					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);

					aes.KeySize = 256;
					aes.BlockSize = 128;
					aes.Key = key.GetBytes(aes.KeySize / 8);
					aes.IV = key.GetBytes(aes.BlockSize / 8);
					aes.Mode = CipherMode.CBC;

					// A wrong password or altered data can fail the padding check, which throws
					// when the stream is closed.
					using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
						cs.Close();
					}

					decryptedBytes = ms.ToArray();
				}
			}

			return decryptedBytes;
		}
	}
}
