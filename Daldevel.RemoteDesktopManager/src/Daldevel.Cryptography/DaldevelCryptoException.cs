using System;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Raised when a text cannot be encrypted or decrypted: no key, a wrong key, or a text that is
    /// not in the encrypted format.
    /// </summary>
    public class DaldevelCryptoException : Exception
    {
        public DaldevelCryptoException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
