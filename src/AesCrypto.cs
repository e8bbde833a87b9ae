/*
 * Encrypts text with AES under a key hashed from a string, and decrypts it back. DecryptToString
 * takes the first block-size bytes as the IV that Encrypt wrote ahead of the ciphertext.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App
{
    /// <summary>
    /// AES with a key derived from a key string by SHA-256; a random IV leads the encrypted bytes.
    /// </summary>
    public static class AesCrypto
    {
        public static byte[] Encrypt(string text, string key)
        {
            using (Aes aes = Create(key))
            using (MemoryStream output = new MemoryStream())
            {
                // With the 16-byte block, 5 bytes of text give 16 IV bytes and one padded 16-byte
                // block: 32 bytes in all.
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    crypto.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static string DecryptToString(byte[] data, string key)
        {
            using (Aes aes = Create(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                System.Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, so any key string becomes an AES-256 key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
