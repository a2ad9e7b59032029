using System;
using System.IO;
using System.Security.Cryptography;

namespace LanraRio
{
	public class AesAlgorithm
	{
		private static byte[] Key = new byte[32];

		private static byte[] IV = new byte[16];

		/// <summary>
		/// The result is Base64 of the ciphertext, 4 * ceil(n / 3) characters for n bytes, so 32
		/// cipher bytes give 44 characters.
		/// </summary>
		public static string EncryptStringToBase64String(string plainText)
		{
			// Return a Base64 string of the encrypted bytes
			return Convert.ToBase64String(EncryptStringToBytes(plainText));
		}

		/// <summary>
		/// The text is written as UTF-8 and padded to whole 16-byte blocks by the default PKCS7
		/// padding. 20 bytes of text give 32 bytes, and empty text still gives one 16-byte block.
		/// </summary>
		public static byte[] EncryptStringToBytes(string plainText)
		{
			byte[] encrypted;

			// Create an Aes object
			// with the specified key and IV.
			using (AesManaged aesAlgorithm = new AesManaged())
			{
				aesAlgorithm.Key = Key;
				aesAlgorithm.IV = IV;

				// Create an encryptor to perform the stream transform.
				ICryptoTransform encryptor = aesAlgorithm.CreateEncryptor(aesAlgorithm.Key, aesAlgorithm.IV);

				// Create the streams used for encryption.
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
						{
							//Write all data to the stream.
							streamWriter.Write(plainText);
						}
						// This must stay after the writer's using block. Disposing the writer
						// closes the CryptoStream, which writes the final padded block. ToArray
						// still works on the closed MemoryStream.
						encrypted = memoryStream.ToArray();
					}
				}
			}

			// Return the encrypted bytes from the memory stream.
			return encrypted;
		}

		/// <summary>
		/// Throws FormatException when the input is not valid Base64.
		/// </summary>
		public static string DecryptStringFromBase64String(string cipherText)
		{
			// Decrypt the string from a Base64 string
			return DecryptStringFromBytes(Convert.FromBase64String(cipherText));
		}

		/// <summary>
		/// Input must come from EncryptStringToBytes with the same Key and IV. A length that is not
		/// a multiple of 16 makes ReadToEnd throw CryptographicException.
		/// </summary>
		public static string DecryptStringFromBytes(byte[] cipherText)
		{
			// Declare the string used to hold the decrypted text.
			string plaintext = null;

			// Create an AesManaged object
			// with the specified key and IV.
			using (AesManaged aesAlgorithm = new AesManaged())
			{
				aesAlgorithm.Key = Key;
				aesAlgorithm.IV = IV;

				// Create a decrytor to perform the stream transform.
				ICryptoTransform decryptor = aesAlgorithm.CreateDecryptor(aesAlgorithm.Key, aesAlgorithm.IV);

				// Create the streams used for decryption.
				using (MemoryStream memoryStream = new MemoryStream(cipherText))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader streamReader = new StreamReader(cryptoStream))
						{
							// Read the decrypted bytes from the decrypting stream
							// and place them in a string.
							plaintext = streamReader.ReadToEnd();
						}
					}
				}
			}

			return plaintext;
		}
	}
}
