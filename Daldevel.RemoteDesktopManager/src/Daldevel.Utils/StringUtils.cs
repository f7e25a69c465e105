using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        public static string NullToEmpty(string value)
        {
            return value ?? string.Empty;
        }

        public static string SecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, even when the copy throws; the
                // returned string stays in managed memory.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static SecureString ToSecureString(string value)
        {
            if (value == null)
            {
                return null;
            }

            var secure = new SecureString();
            foreach (var c in value)
            {
                secure.AppendChar(c);
            }

            // Read-only, so the result cannot be appended to later.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
