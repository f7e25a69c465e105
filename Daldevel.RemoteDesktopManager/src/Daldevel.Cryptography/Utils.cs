using System;

namespace Daldevel.Cryptography
{
    public static class Utils
    {
        /// <summary>
        /// The bytes as base64 text; null for null.
        /// </summary>
        public static string EncodeToBase64String(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }
    }
}
