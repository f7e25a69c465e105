using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// AES-256-CBC with an HMAC-SHA256 over IV and ciphertext. The encrypted text is the base64 of
    /// IV (16 bytes) + ciphertext + HMAC (32 bytes). The AES and HMAC keys are derived from the
    /// given key with HMAC-SHA256, so a key of any length can be used.
    /// </summary>
    public static class Managed
    {
        private const int IvLength = 16;
        private const int MacLength = 32;

        public static string EncryptWithKeyAsBase64String(string text, byte[] key)
        {
            if (text == null)
            {
                throw new DaldevelCryptoException("There is no text to encrypt.");
            }

            // A null or empty key throws here, before any work is done.
            DeriveKeys(key, out var encryptionKey, out var macKey);
            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                // A fresh random IV on each call, so one text and key encrypt differently every
                // time.
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }

                // Layout is IV + ciphertext + HMAC. A 5-byte text pads to one 16-byte block: 16 +
                // 16 + 32 = 64 bytes, 88 base64 characters.
                var body = aes.IV.Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                {
                    // The HMAC covers the IV as well, so changing the IV also fails the check.
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                }
            }
        }

        public static string DecryptWithKeyAsUtf8String(string text, byte[] key)
        {
            DeriveKeys(key, out var encryptionKey, out var macKey);
            var data = Decode(text);
            if (data == null)
            {
                throw new DaldevelCryptoException("The text is not encrypted.");
            }

            // Decode guarantees at least 64 bytes, so the body keeps the IV and at least one
            // block.
            var body = data.Take(data.Length - MacLength).ToArray();
            using (var hmac = new HMACSHA256(macKey))
            {
                // The MAC is checked before decrypting, so a wrong key or altered data fails here
                // and never reaches the padding check.
                if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                {
                    throw new DaldevelCryptoException("The key does not open this text.");
                }
            }

            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = encryptionKey;
                    aes.IV = body.Take(IvLength).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, IvLength, body.Length - IvLength));
                    }
                }
            }
            catch (CryptographicException e)
            {
                // A padding or block error surfaces as DaldevelCryptoException like the other
                // failures.
                throw new DaldevelCryptoException("The text cannot be decrypted.", e);
            }
        }

        /// <summary>
        /// True when the text has the form of an encrypted text, whatever its key.
        /// </summary>
        internal static bool IsEncrypted(string text)
        {
            return Decode(text) != null;
        }

        private static byte[] Decode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                // Surrounding whitespace is allowed.
                var data = Convert.FromBase64String(text.Trim());
                // The minimum is IV, one AES block and the MAC: 16 + 16 + 32 = 64 bytes. Any
                // base64 that long passes, so this checks form only.
                return data.Length >= IvLength + 16 + MacLength ? data : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static void DeriveKeys(byte[] key, out byte[] encryptionKey, out byte[] macKey)
        {
            if (key == null || key.Length == 0)
            {
                throw new DaldevelCryptoException("There is no key.");
            }

            using (var hmac = new HMACSHA256(key))
            {
                // Two labels give two different 32-byte keys from one key; 32 bytes makes the AES
                // key 256 bits.
                encryptionKey = hmac.ComputeHash(Encoding.ASCII.GetBytes("encryption"));
                macKey = hmac.ComputeHash(Encoding.ASCII.GetBytes("authentication"));
            }
        }
    }
}
