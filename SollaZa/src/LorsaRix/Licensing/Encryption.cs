/*
 * Encrypts and decrypts strings, memory streams and files with a chosen block cipher (DES, RC2,
 * Rijndael or TripleDES) or a built-in RC4 stream cipher, keyed from the Key and Salt strings.
 * Each public call first rebuilds its cipher state. For the block ciphers, InitializeAlgorithm
 * creates the algorithm, fits and derives the key with GetKey and sets a fixed IV from GetIV; for
 * RC4, InitializeRC4 resets the S-box. Strings come out as Base64 for block ciphers and hex for
 * RC4, and files hold Base64 text. Key, Salt and PaddingMode must match between encryption and
 * decryption.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorsaRix.Licensing
{
	internal class Encryption
	{
		#region "private members"
		/// <summary>
		/// Replaced by InitializeAlgorithm at the start of each block-cipher operation; GetKey and
		/// GetIV read its key sizes and block size.
		/// </summary>
		private SymmetricAlgorithm alg;
		private EncryptionProvider provider;
		/// <summary>
		/// GetKey may shorten or pad this string in place, so the Key property returns the fitted
		/// value after the first block-cipher call.
		/// </summary>
		private string strKey;
		/// <summary>
		/// Source for the IV: GetIV takes the first BlockSize/8 characters, which is 16 for
		/// Rijndael and 8 for the 64-bit-block ciphers.
		/// </summary>
		private char[] ivChars;

		// RC4 state
		private const int _n = 256;
		/// <summary>
		/// Permutation of 0..255, rebuilt from the key by InitializeRC4 and changed by every
		/// character EncryptDecryptRC4 processes.
		/// </summary>
		private int[] _sbox;

		/// <summary>
		/// Copied into the algorithm only in InitializeAlgorithm, so a change takes effect on the
		/// next Encrypt or Decrypt call.
		/// </summary>
		private PaddingMode _paddingMode = PaddingMode.ISO10126;
		/// <summary>
		/// Passed as UTF-8 bytes to PasswordDeriveBytes, so a different salt yields different key
		/// bytes from the same Key.
		/// </summary>
		private string strSalt = "SALTDEFAULT";
		#endregion

		#region "public properties"
		public PaddingMode PaddingMode
		{
			get { return _paddingMode; }
			set { _paddingMode = value; }
		}

		public string Key
		{
			get { return strKey; }
			set { strKey = value; }
		}

		public string Salt
		{
			get { return strSalt; }
			set { strSalt = value; }
		}
		#endregion

		#region "constructor, destructor"
		public Encryption()
		{
			// Every instance uses the same IV characters, so Decrypt rebuilds the IV that Encrypt
			// used without it being stored with the ciphertext.
			ivChars = new char[] { 'A', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };
		}

		public Encryption(string strKey, string strSalt)
			: this()
		{
			this.strKey = strKey;
			this.strSalt = strSalt;
		}
		#endregion

		#region "private methods"
		/// <summary>
		/// Gets the initialization vector for the current algorithm
		/// </summary>
		private byte[] GetIV()
		{
			// Relies on alg already being set, with Rijndael's BlockSize fixed to 128 by
			// InitializeAlgorithm.
			if (provider == EncryptionProvider.Rijndael)
			{
				return Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
			}
			else
			{
				return Encoding.UTF8.GetBytes(ivChars, 0, alg.BlockSize / 8);
			}
		}

		/// <summary>
		/// Fits the key to a legal key size and derives the key bytes
		/// </summary>
		private byte[] GetKey()
		{
			// Only the first legal size range is used. Oversized keys are cut to MaxSize, and
			// shorter ones are padded with '#' up to MinSize or to the next SkipSize step. For
			// Rijndael (128..256, step 64), a 20-character key is 160 bits, so validSize = 160 -
			// 32 + 64 = 192 and the key is padded to 24 characters.
			if (alg.LegalKeySizes.Length != 0)
			{
				int keySize = strKey.Length * 8;
				int minSize = alg.LegalKeySizes[0].MinSize;
				int maxSize = alg.LegalKeySizes[0].MaxSize;
				int skipSize = alg.LegalKeySizes[0].SkipSize;

				if (keySize > maxSize)
				{
					strKey = strKey.Substring(0, maxSize / 8);
				}
				else if (keySize < maxSize)
				{
					// A key already on a step still rounds up a full step: 192 bits gives 192 - 0
					// + 64 = 256, padding to 32 characters. A 5-character key (40 bits) takes
					// minSize, 128, giving 16 characters.
					int validSize = keySize <= minSize ? minSize : keySize - keySize % skipSize + skipSize;
					if (keySize < validSize)
					{
						strKey = strKey.PadRight(validSize / 8, '#');
					}
				}
			}

			// The derived byte count equals the fitted key's character count, so 24 characters
			// give a 192-bit key.
			return new PasswordDeriveBytes(strKey, Encoding.UTF8.GetBytes(strSalt)).GetBytes(strKey.Length);
		}

		private void InitializeAlgorithm(EncryptionProvider encryptionType)
		{
			// GetKey and GetIV must run after this switch because they read the new algorithm's
			// sizes.
			switch (encryptionType)
			{
				case EncryptionProvider.DES:
					alg = new DESCryptoServiceProvider();
					provider = EncryptionProvider.DES;
					break;
				case EncryptionProvider.RC2:
					alg = new RC2CryptoServiceProvider();
					provider = EncryptionProvider.RC2;
					break;
				case EncryptionProvider.Rijndael:
					alg = new RijndaelManaged();
					provider = EncryptionProvider.Rijndael;
					alg.BlockSize = 128;
					break;
				case EncryptionProvider.TripleDES:
					alg = new TripleDESCryptoServiceProvider();
					provider = EncryptionProvider.TripleDES;
					break;
			}

			// Encryption and decryption both come through here, so both sides get identical mode,
			// padding, key and IV.
			alg.Mode = CipherMode.CBC;
			alg.Padding = _paddingMode;
			alg.Key = GetKey();
			alg.IV = GetIV();
		}

		private void InitializeRC4()
		{
			// Rebuilt on every call so each message starts from the key's initial state; otherwise
			// a second call would continue the old keystream and Decrypt would not undo Encrypt.
			_sbox = new int[_n];
			int[] keyStream = new int[_n];
			int keyLength = strKey.Length;

			for (int i = 0; i < _n; i++)
			{
				// Repeats the key across 256 slots. An empty Key divides by zero here, which the
				// string Encrypt and Decrypt catch and turn into an empty result.
				keyStream[i] = strKey[i % keyLength];
				_sbox[i] = i;
			}

			int j = 0;
			for (int i = 0; i < _n; i++)
			{
				// Swaps each slot with one chosen by the running sum of S-box and key values; the
				// mod 256 keeps j in range even for character codes above 255.
				j = (j + _sbox[i] + keyStream[i]) % _n;
				int swap = _sbox[i];
				_sbox[i] = _sbox[j];
				_sbox[j] = swap;
			}
		}

		/// <summary>
		/// Writes each character as at least two uppercase hex digits: 'A' (65) becomes "41".
		/// Characters above U+00FF give more than two digits, which HexStringToString's fixed pairs
		/// would not read back.
		/// </summary>
		private static string StringToHexString(string input)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < input.Length; i++)
			{
				int value = Convert.ToInt32(input[i]);
				sb.Append(string.Format("{0:X2}", value));
			}
			return sb.ToString();
		}

		private static string HexStringToString(string input)
		{
			StringBuilder sb = new StringBuilder();
			// Reads fixed two-digit pairs; an odd-length or non-hex input throws, which Decrypt
			// turns into an empty string.
			for (int i = 0; i < input.Length; i += 2)
			{
				int value = Convert.ToInt32(input.Substring(i, 2), 16);
				sb.Append(Convert.ToChar(value));
			}
			return sb.ToString();
		}

		/// <summary>
		/// XORs each character with the next keystream byte, so the same call both encrypts and
		/// decrypts under the same Key. The keystream byte is 0..255, so only a character's low 8
		/// bits change.
		/// </summary>
		private string EncryptDecryptRC4(string input)
		{
			InitializeRC4();

			int i = 0;
			int j = 0;
			int k = 0;
			StringBuilder sb = new StringBuilder();

			for (int index = 0; index < input.Length; index++)
			{
				i = (i + 1) % _n;
				j = (j + _sbox[i]) % _n;
				int swap = _sbox[i];
				_sbox[i] = _sbox[j];
				_sbox[j] = swap;
				k = _sbox[(_sbox[i] + _sbox[j]) % _n];
				int cipher = input[index] ^ k;
				sb.Append(Convert.ToChar(cipher));
			}

			return sb.ToString();
		}
		#endregion

		#region "public methods"
		/// <summary>
		/// Null or empty input and any failure in key setup or encryption all return an empty
		/// string, so callers cannot tell a failure from empty input. The block ciphers encrypt the
		/// UTF-8 bytes and return Base64.
		/// </summary>
		public string Encrypt(EncryptionProvider encryptionType, string input)
		{
			try
			{
				if (string.IsNullOrEmpty(input))
				{
					return string.Empty;
				}

				if (encryptionType == EncryptionProvider.RC4)
				{
					return StringToHexString(EncryptDecryptRC4(input));
				}

				InitializeAlgorithm(encryptionType);

				byte[] inputBytes = Encoding.UTF8.GetBytes(input);
				byte[] outputBytes;
				using (MemoryStream ms = new MemoryStream())
				{
					CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
					cs.Write(inputBytes, 0, inputBytes.Length);
					// Writes the padded final block; reading ms before this would miss the last
					// block.
					cs.FlushFinalBlock();
					outputBytes = ms.ToArray();
				}

				return Convert.ToBase64String(outputBytes);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Treats the whole buffer as UTF-8 text, since ToArray ignores Position, and returns a new
		/// stream holding the encrypted text as UTF-8. A failed encryption gives an empty stream;
		/// null comes only from an exception here, such as a null memStream.
		/// </summary>
		public MemoryStream Encrypt(EncryptionProvider encryptionType, MemoryStream memStream)
		{
			try
			{
				byte[] bytes = memStream.ToArray();
				string input = Encoding.UTF8.GetString(bytes);
				return new MemoryStream(Encoding.UTF8.GetBytes(Encrypt(encryptionType, input)));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Pipes the file through the encryptor and then ToBase64Transform, so the output is Base64
		/// text that the file Decrypt reads back. RC4 and failures in InitializeAlgorithm throw to
		/// the caller. A missing input file returns false, and a copy error returns false after the
		/// output file is created.
		/// </summary>
		public bool Encrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
		{
			if (encryptionType == EncryptionProvider.RC4)
			{
				throw new NotSupportedException("RC4 is not supported for file encryption.");
			}

			bool result = false;
			InitializeAlgorithm(encryptionType);

			if (File.Exists(inputFile))
			{
				using (FileStream inputStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
				{
					FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);
					try
					{
						ICryptoTransform base64Transform = new ToBase64Transform();
						ICryptoTransform encryptor = alg.CreateEncryptor();
						CryptoStream cs = new CryptoStream(new CryptoStream(outputStream, base64Transform, CryptoStreamMode.Write), encryptor, CryptoStreamMode.Write);

						int bufferSize = 4096;
						byte[] buffer = new byte[bufferSize];
						int bytesRead;
						do
						{
							bytesRead = inputStream.Read(buffer, 0, bufferSize);
							// The last pass writes zero bytes, and the loop ends after it.
							cs.Write(buffer, 0, bytesRead);
						} while (bytesRead != 0);

						// Closing the outer stream flushes the final padded block through the
						// Base64 stage and closes the output file.
						cs.Close();
						return true;
					}
					catch
					{
						return false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Mirrors the string Encrypt: hex input for RC4, otherwise Base64 decoded and decrypted to
		/// UTF-8 text. A wrong key, salt or padding and malformed input all end in an empty string.
		/// </summary>
		public string Decrypt(EncryptionProvider encryptionType, string input)
		{
			try
			{
				if (string.IsNullOrEmpty(input))
				{
					return string.Empty;
				}

				if (encryptionType == EncryptionProvider.RC4)
				{
					return EncryptDecryptRC4(HexStringToString(input));
				}

				InitializeAlgorithm(encryptionType);

				byte[] inputBytes = Convert.FromBase64String(input);
				byte[] outputBytes;
				using (MemoryStream ms = new MemoryStream())
				{
					CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
					cs.Write(inputBytes, 0, inputBytes.Length);
					cs.FlushFinalBlock();
					cs.Close();
					outputBytes = ms.ToArray();
				}

				return Encoding.UTF8.GetString(outputBytes);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Expects the encrypted text as UTF-8 bytes and returns the decrypted text as UTF-8 bytes.
		/// </summary>
		public MemoryStream Decrypt(EncryptionProvider encryptionType, MemoryStream memStream)
		{
			try
			{
				byte[] bytes = memStream.ToArray();
				string input = Encoding.UTF8.GetString(bytes);
				return new MemoryStream(Encoding.UTF8.GetBytes(Decrypt(encryptionType, input)));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Reverses the file Encrypt by reading through FromBase64Transform and then the decryptor.
		/// Input must be Base64 text written with the same Key, Salt and PaddingMode, and it throws
		/// and returns false in the same cases.
		/// </summary>
		public bool Decrypt(EncryptionProvider encryptionType, string inputFile, string outputFile)
		{
			if (encryptionType == EncryptionProvider.RC4)
			{
				throw new NotSupportedException("RC4 is not supported for file decryption.");
			}

			bool result = false;
			InitializeAlgorithm(encryptionType);

			if (File.Exists(inputFile))
			{
				using (FileStream inputStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
				{
					using (FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
					{
						try
						{
							ICryptoTransform base64Transform = new FromBase64Transform();
							ICryptoTransform decryptor = alg.CreateDecryptor();
							CryptoStream cs = new CryptoStream(new CryptoStream(inputStream, base64Transform, CryptoStreamMode.Read), decryptor, CryptoStreamMode.Read);

							int bufferSize = 4096;
							byte[] buffer = new byte[bufferSize];
							int bytesRead;
							do
							{
								// Returns 0 once the final block is decrypted and unpadded, which
								// ends the loop.
								bytesRead = cs.Read(buffer, 0, bufferSize);
								outputStream.Write(buffer, 0, bytesRead);
							} while (bytesRead != 0);

							cs.Close();
							return true;
						}
						catch
						{
							return false;
						}
					}
				}
			}

			return result;
		}
		#endregion
	}
}
