using System;
using System.Security.Cryptography;
using System.Text;

namespace EvbeDex.Common
{
	/// <summary>
	/// Reversible encoding of the passwords kept in the config files.
	/// Version 0: AES-256 (CBC), key and IV from the SHA-256 of the key text, UTF-8 text, Base64 result.
	/// </summary>
	public static class CryptographyHelper
	{
		public static string EncodeToBase64(int version, string key, string plainText)
		{
			using (Aes aes = Create(key))
			{
				byte[] data = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		public static string DecodeFromBase64(int version, string key, string cipherText)
		{
			using (Aes aes = Create(key))
			{
				byte[] data = Convert.FromBase64String(cipherText);
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		/// <summary>
		/// Older files were keyed by a number (the site ID).
		/// </summary>
		public static string DecodeFromBase64(int version, int key, string cipherText)
		{
			return DecodeFromBase64(version, key.ToString(), cipherText);
		}

		static Aes Create(string key)
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			Aes aes = Aes.Create();
			aes.Key = hash;
			byte[] iv = new byte[16];
			Array.Copy(hash, 16, iv, 0, 16);
			aes.IV = iv;
			return aes;
		}
	}
}
