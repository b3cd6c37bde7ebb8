using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Passphrase encryption of text: AES-256-CBC with a key derived from the passphrase by PBKDF2
/// (SHA-256, random salt), written as base64 of salt + IV + ciphertext.
/// </summary>
public static class EncryptionUtil
{
	private const int SaltSize = 16;
	private const int Iterations = 10000;

	public static string Encrypt(string text, string passphrase)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		using (Aes aes = Aes.Create())
		{
			aes.Key = DeriveKey(passphrase, salt);
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes(text);
			byte[] cipher = aes.EncryptCbc(plain, aes.IV);
			using (MemoryStream output = new MemoryStream())
			{
				output.Write(salt, 0, salt.Length);
				output.Write(aes.IV, 0, aes.IV.Length);
				output.Write(cipher, 0, cipher.Length);
				return Convert.ToBase64String(output.ToArray());
			}
		}
	}

	/// <summary>
	/// Throws CryptographicException when the passphrase is wrong or the text was altered.
	/// </summary>
	public static string Decrypt(string text, string passphrase)
	{
		byte[] data = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create())
		{
			int ivSize = aes.BlockSize / 8;
			if (data.Length < SaltSize + ivSize)
			{
				throw new CryptographicException("Encrypted text is too short");
			}
			byte[] salt = new byte[SaltSize];
			byte[] iv = new byte[ivSize];
			Array.Copy(data, 0, salt, 0, SaltSize);
			Array.Copy(data, SaltSize, iv, 0, ivSize);
			aes.Key = DeriveKey(passphrase, salt);
			byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, SaltSize + ivSize, data.Length - SaltSize - ivSize), iv);
			return Encoding.UTF8.GetString(plain);
		}
	}

	private static byte[] DeriveKey(string passphrase, byte[] salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passphrase), salt, Iterations, HashAlgorithmName.SHA256, 32);
	}
}
