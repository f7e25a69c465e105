using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    public static class UnsafeEncryptionUtils
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 text, as lowercase hex.
        /// </summary>
        public static string CreateSHAHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                // Null hashes as an empty string. The result is always 64 characters: 32 bytes,
                // two hex digits each.
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
