/*
 * Encrypts and decrypts strings with AES in CBC mode under a 32-byte key, hashed once by SHA-256
 * from a fixed text. Encrypt puts the 16-byte IV before the cipher text and Base64-encodes both,
 * and Decrypt splits them apart in the same order.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace com.quararex.Configuration
{
    /// <summary>
    /// AES (CBC, random IV before the cipher text, Base64) for trial.aes, the licence file and encrypted settings
    /// </summary>
    public static class Crypto
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("QuaraRex OSIPI Connector"));

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                // Aes.Create makes a random IV, so equal texts encrypt differently on each call.
                return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)).ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
