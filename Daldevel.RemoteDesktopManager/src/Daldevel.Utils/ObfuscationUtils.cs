using System;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reversible encoding of stored values with a key: the UTF-8 bytes are XORed with a stream
    /// derived from the key and written as base64.
    /// </summary>
    public static class ObfuscationUtils
    {
        public static string Obfuscate(string value, string key)
        {
            if (value == null)
            {
                return null;
            }

            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value), key));
        }

        public static string Deobfuscate(string value, string key)
        {
            if (value == null)
            {
                return null;
            }

            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(value), key));
        }

        /// <summary>
        /// XORs the data with SHA-256(key | block number) blocks.
        /// </summary>
        private static byte[] Xor(byte[] data, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
            var result = new byte[data.Length];

            using (var sha = SHA256.Create())
            {
                byte[] block = null;
                for (var i = 0; i < data.Length; i++)
                {
                    if (i % 32 == 0)
                    {
                        var input = new byte[keyBytes.Length + 4];
                        Buffer.BlockCopy(keyBytes, 0, input, 0, keyBytes.Length);
                        Buffer.BlockCopy(BitConverter.GetBytes(i / 32), 0, input, keyBytes.Length, 4);
                        block = sha.ComputeHash(input);
                    }

                    result[i] = (byte)(data[i] ^ block[i % 32]);
                }
            }

            return result;
        }
    }
}
