/*
 * Encrypt draws a random salt, derives a 256-bit AES key from the pass phrase with PBKDF2-SHA256
 * over 10000 iterations in CreateAes, and puts salt and a fresh IV before the cipher text; Decrypt
 * reads them back in that order to rebuild the same key and IV.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WakeOnLan.Tool.Helpers;

/// <summary>
/// Keeps the credentials in Settings.json encrypted: AES with a key derived from the pass phrase,
/// salt and IV stored before the cipher text, all in Base64. An empty text stays empty.
/// </summary>
public static class StringCipher
{
	private const int SaltSize = 16;
	private const int Iterations = 10000;

	public static string Encrypt(string plainText, string passPhrase)
	{
		if (string.IsNullOrEmpty(plainText))
			return "";

		// A new salt and IV on each call make the same text encrypt differently each time.
		var salt = new byte[SaltSize];
		using (var random = RandomNumberGenerator.Create())
			random.GetBytes(salt);

		using (var aes = CreateAes(passPhrase, salt))
		{
			aes.GenerateIV();
			using (var encryptor = aes.CreateEncryptor())
			{
				var plainBytes = Encoding.UTF8.GetBytes(plainText);
				var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
				return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipherBytes).ToArray());
			}
		}
	}

	public static string Decrypt(string cipherText, string passPhrase)
	{
		if (string.IsNullOrEmpty(cipherText))
			return "";

		var allBytes = Convert.FromBase64String(cipherText);
		var salt = allBytes.Take(SaltSize).ToArray();

		using (var aes = CreateAes(passPhrase, salt))
		{
			// The IV takes BlockSize/8 bytes, 128/8 = 16 for AES, so the cipher text starts at
			// offset 32.
			aes.IV = allBytes.Skip(SaltSize).Take(aes.BlockSize / 8).ToArray();
			var offset = SaltSize + aes.IV.Length;
			using (var decryptor = aes.CreateDecryptor())
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(allBytes, offset, allBytes.Length - offset));
		}
	}

	private static Aes CreateAes(string passPhrase, byte[] salt)
	{
		var aes = Aes.Create();
		using (var key = new Rfc2898DeriveBytes(passPhrase, salt, Iterations, HashAlgorithmName.SHA256))
			aes.Key = key.GetBytes(32);
		return aes;
	}
}
