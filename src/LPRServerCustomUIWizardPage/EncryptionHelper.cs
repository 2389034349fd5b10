/*
 * Encrypts and decrypts strings with AES-256 in CBC mode and PKCS7 padding, with Base64 text on
 * the encrypted side. Each public method builds a new PBE from the UTF-8 bytes of the stored
 * string, and PBE splits those bytes into IV and key. Both directions derive the same IV and key,
 * so EncryptValue output decrypts with DecryptValue.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LPRServerCustomUIWizardPage
{
    internal static class EncryptionHelper
    {
        /// <summary>
        /// Its UTF-8 bytes supply the IV and key, so it must encode to at least 48 bytes or every
        /// call throws in the PBE constructor.
        /// </summary>
        private static string _check = "ENCRYPTION_KEY_PLACEHOLDER_XXXXXXXXXXXXXXXXXXXXX";

        internal static string EncryptValue(string value)
        {
            PBE pbe = new PBE(Encoding.UTF8.GetBytes(_check));
            return pbe.GetEncryptedValue(value);
        }

        internal static string DecryptValue(string value)
        {
            PBE pbe = new PBE(Encoding.UTF8.GetBytes(_check));
            return pbe.GetDecryptedValue(value);
        }

        private class PBE
        {
            private byte[] IV = new byte[IV_SIZE];
            private static readonly int KEY_SIZE = 32;      // This is for AES256
            private static readonly int IV_SIZE = 16;
            /// <summary>
            /// 48 bytes: the first 16 for the IV, then 32 for the key.
            /// </summary>
            private static readonly int KEYBYTES_SIZE = KEY_SIZE + IV_SIZE;
            private byte[] Key = new byte[KEY_SIZE];

            internal PBE(byte[] keyBytes)
            {
                if (keyBytes.Length < KEYBYTES_SIZE)
                {
                    throw new CryptographicException("Invalid keyBytes size!");
                }
                // Bytes 0–15 become the IV and bytes 16–47 the key; anything past byte 47 is
                // ignored.
                Array.Copy(keyBytes, IV, IV_SIZE);
                Array.Copy(keyBytes, IV_SIZE, Key, 0, KEY_SIZE);
            }

            internal string GetEncryptedValue(string inputValue)
            {
                AesCryptoServiceProvider cryptoProvider = GetCryptoProvider();

                MemoryStream memoryStream = new MemoryStream();

                CryptoStream encryptStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] inputArray = new UTF8Encoding().GetBytes(inputValue);

                encryptStream.Write(inputArray, 0, inputArray.Length);
                // Writes the final padded block. PKCS7 rounds the length up to the next multiple
                // of 16, so 5 UTF-8 bytes give 16 cipher bytes and 16 bytes give 32.
                encryptStream.FlushFinalBlock();

                byte[] encryptedValueArray = memoryStream.ToArray();
                encryptStream.Close();
                memoryStream.Close();

                return Convert.ToBase64String(encryptedValueArray);
            }

            internal string GetDecryptedValue(string inputValue)
            {
                AesCryptoServiceProvider cryptoProvider = GetCryptoProvider();

                // Input that is not valid Base64 throws FormatException here. A wrong key or
                // damaged ciphertext usually fails the padding check in FlushFinalBlock with a
                // CryptographicException.
                byte[] inputArray = Convert.FromBase64String(inputValue);
                MemoryStream memoryStream = new MemoryStream();

                CryptoStream decryptStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Write);

                decryptStream.Write(inputArray, 0, inputArray.Length);
                decryptStream.FlushFinalBlock();
                decryptStream.Close();

                return new UTF8Encoding().GetString(memoryStream.ToArray());
            }

            private AesCryptoServiceProvider GetCryptoProvider()
            {
                AesCryptoServiceProvider cryptoProvider = new AesCryptoServiceProvider();
                cryptoProvider.Padding = PaddingMode.PKCS7;
                cryptoProvider.Mode = CipherMode.CBC;
                // KeySize is in bits, so 8 * 32 = 256. The 32-byte Key assigned below must match
                // it.
                cryptoProvider.KeySize = 8 * KEY_SIZE;
                cryptoProvider.IV = IV;
                cryptoProvider.Key = Key;

                return cryptoProvider;
            }
        }
    }
}
