using System.Security;

namespace Daldevel.Utils
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The plain text of a SecureString; null for null.
        /// </summary>
        public static string FromSecureString(this SecureString value)
        {
            return StringUtils.SecureStringToString(value);
        }
    }
}
