/*
 * Reads and writes text files under Application.persistentDataPath, either plain or as AES-CBC
 * ciphertext stored as Base64.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// The game's files on the device, kept under Application.persistentDataPath (plain or encrypted).
public static class CFileWriter
{
	/// <summary>
	/// A SHA-256 hash is 32 bytes, so Aes takes it as a 256-bit key.
	/// </summary>
	static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("Bridafen.CFileWriter"));

	static string FullPath(string name)
	{
		// Leading slashes are trimmed because Path.Combine returns a rooted second path on its
		// own, which would leave persistentDataPath.
		return Path.Combine(Application.persistentDataPath, name.TrimStart('/'));
	}

	public static bool FileExists(string name)
	{
		return File.Exists(FullPath(name));
	}

	public static void SaveText(string name, string text)
	{
		string path = FullPath(name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}

	public static string LoadText(string name)
	{
		return File.ReadAllText(FullPath(name));
	}

	public static bool FileExistsEncrypted(string name)
	{
		// Encrypted text is stored under the same name, so the plain existence check answers for
		// it.
		return FileExists(name);
	}

	public static void SaveTextEncrypted(string name, string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = s_key;
			// Decrypting needs the same IV passed here; EncryptCbc pads with PKCS7 by default.
			byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), new byte[16]);
			SaveText(name, Convert.ToBase64String(data));
		}
	}

	public static string LoadTextEncrypted(string name)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = s_key;
			return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(LoadText(name)), new byte[16]));
		}
	}
}
