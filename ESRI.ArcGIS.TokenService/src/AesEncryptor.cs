/*
 * Turns token text into Base64 and back, using AES and an HMAC-SHA256 check with keys derived from
 * a shared secret. Encrypt encrypts under a fresh random IV and returns Base64 of the IV, the
 * ciphertext and a 32-byte MAC over the first two. Decrypt splits that layout, checks the MAC, and
 * only then decrypts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ESRI.ArcGIS.TokenService
{
    /// <summary>
    /// Encrypts token text with AES under a key derived from a shared secret, and signs the
    /// result so that a changed token fails to decrypt.
    /// </summary>
    public static class AesEncryptor
    {
        private const int IvLength = 16;
        private const int MacLength = 32;

        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // SHA-256 gives a 32-byte key, so AES runs with a 256-bit key; Aes.Create's
                // default CBC mode with PKCS7 padding applies.
                aes.Key = DeriveKey(key, "enc");
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = new byte[IvLength + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, body, 0, IvLength);
                Buffer.BlockCopy(cipher, 0, body, IvLength, cipher.Length);
                byte[] mac = Sign(body, key);
                byte[] result = new byte[body.Length + MacLength];
                Buffer.BlockCopy(body, 0, result, 0, body.Length);
                Buffer.BlockCopy(mac, 0, result, body.Length, MacLength);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Throws a CryptographicException when the text was not made by Encrypt with this key.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            // The floor is the IV, the MAC and one AES block. Even empty text pads to 16 bytes, so
            // the shortest genuine token is 16+16+32 = 64 bytes.
            if (data.Length < IvLength + MacLength + 16)
                throw new CryptographicException("Token too short");
            int bodyLength = data.Length - MacLength;
            byte[] body = new byte[bodyLength];
            Buffer.BlockCopy(data, 0, body, 0, bodyLength);
            byte[] mac = Sign(body, key);
            int diff = 0;
            // Every MAC byte is compared and the differences are OR-ed together, so the loop does
            // the same work wherever a mismatch lies.
            for (int i = 0; i < MacLength; i++)
                diff |= mac[i] ^ data[bodyLength + i];
            if (diff != 0)
                throw new CryptographicException("Token signature mismatch");
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key, "enc");
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(body, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, IvLength, bodyLength - IvLength));
            }
        }

        private static byte[] Sign(byte[] data, string key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(DeriveKey(key, "mac")))
                return hmac.ComputeHash(data);
        }

        private static byte[] DeriveKey(string key, string purpose)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(purpose + ":" + (key ?? string.Empty)));
        }
    }
}
