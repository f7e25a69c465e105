using System.Text;
using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    public static class ImportExportHelper
    {
        /// <summary>
        /// Opens a text protected with a password: the encrypted format of Managed, keyed by the
        /// password's UTF-8 bytes. Null when the text is not protected; a DaldevelCryptoException
        /// when the password does not open it.
        /// </summary>
        public static ImportExportUnprotectResult Unprotect(string text, string password)
        {
            if (!Managed.IsEncrypted(text))
            {
                return null;
            }

            if (password == null)
            {
                throw new DaldevelCryptoException("The text is protected and there is no password.");
            }

            return new ImportExportUnprotectResult { Data = Managed.DecryptWithKeyAsUtf8String(text, Encoding.UTF8.GetBytes(password)) };
        }
    }

    public class ImportExportUnprotectResult
    {
        public string Data { get; set; }
    }
}
