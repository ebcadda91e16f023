/*
 * Encrypts a string with AES and returns Base64 text, and turns such text back into the original
 * string. Both methods use the UTF-8 bytes of the password and iv strings directly as key and IV.
 * Decrypt therefore recovers the text only when it is given the same two strings that Encrypt
 * used.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Clients.EvbeNor.Helpers
{
    public static class Cryptography
    {
        public static string Encrypt(string value, string password, string iv)
        {
            byte[] encrypted;
            using (Aes aesAlg = Aes.Create())
            {
                byte[] plainText = Encoding.UTF8.GetBytes(value);
                // These setters throw unless password gives 16, 24 or 32 UTF-8 bytes and iv gives
                // exactly 16. A non-ASCII character takes two or more bytes, so a 16-character
                // password containing one such character yields 17 bytes and fails.
                aesAlg.Key = Encoding.UTF8.GetBytes(password);
                aesAlg.IV = Encoding.UTF8.GetBytes(iv);

                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(plainText, 0, plainText.Length);
                            // FlushFinalBlock writes the padded last block. It must run before
                            // msEncrypt.ToArray, or the ciphertext would be missing its tail.
                            csEncrypt.FlushFinalBlock();
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
                aesAlg.Clear();
            }
            return System.Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string encrypted, string password, string iv)
        {
            string result;
            // Input that is not valid Base64 throws FormatException here, before any AES work
            // starts.
            byte[] encryptedBytes = System.Convert.FromBase64String(encrypted);
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(password);
                aesAlg.IV = Encoding.UTF8.GetBytes(iv);
                // Create a decrytor to perform the stream transform.
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // StreamReader decodes the plaintext as UTF-8 by default, which
                            // matches Encrypt. A wrong key or iv can surface here as a
                            // CryptographicException when the padding is removed.
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                result = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                aesAlg.Clear();
            }
            return result;
        }
    }
}
