/*
 * Encrypts a string to Base64 AES ciphertext and decrypts it back. The key is the UTF-8 bytes of
 * the supplied key string, and each method builds the same fixed sixteen-byte IV. Encryption
 * writes the text through a StreamWriter into a CryptoStream over a MemoryStream, and decryption
 * reads it back the same way through a StreamReader. A round trip works only when both calls get
 * the same key string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pegasus.Client.Core.Domain.DataShuffle
{
    public static class EncryptionDecryptionWithAes
    {
        public static string EncryptString(string key, string plainText)
        {
            var iv = new byte[16];

            byte[] encryptedBytes;

            using (Aes aes = Aes.Create())
            {
                // The UTF-8 byte length of the key string must be a valid AES key size (16, 24 or
                // 32 bytes), or setting Key throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(plainText);
                        }

                        // ToArray is read only after the StreamWriter is disposed, because that
                        // flushes the writer and closes the CryptoStream, which writes the final
                        // padded block. ToArray still works on the MemoryStream after it has been
                        // closed.
                        encryptedBytes = ms.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(encryptedBytes);
        }

        public static string DecryptString(string key, string cipherText)
        {
            // if not encrypted
            if (cipherText.StartsWith("idguid"))
            {
                return cipherText;
            }

            var iv = new byte[16];

            // Text with that prefix has already been returned as is. Any other input must be valid
            // Base64, or FromBase64String throws a FormatException.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream(buffer))
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (var sr = new StreamReader(cs))
                        {
                            // Decryption happens while the reader pulls data through the
                            // decryptor, so a wrong key or corrupt input shows up here, usually as
                            // a CryptographicException about padding.
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
