using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Certificates in the system stores, and the host and certificate pairs the user accepted,
    /// kept in the sensitive options beside the ones ValidateCertificate accepts.
    /// </summary>
    public static class CertificateManager
    {
        public static bool FindCertificateHostPair(string hostname, X509Certificate2 cert)
        {
            return OptionManager.OptionSensitive.ApplicationKnownCertificatesWithHostname.TryGetValue(hostname, out var thumbprint) && thumbprint == cert.Thumbprint;
        }

        /// <summary>
        /// Binds the host to this certificate, replacing the one it had, and saves the options.
        /// </summary>
        public static void AddHostCertificatePair(string hostname, X509Certificate2 cert)
        {
            OptionManager.OptionSensitive.ApplicationKnownCertificatesWithHostname[hostname] = cert.Thumbprint;
            OptionManager.SaveOptionsSensitive();
        }

        /// <summary>
        /// The certificate with this thumbprint in the store, or null.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            using (var store = new X509Store(storeName, storeLocation))
            {
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                }
                catch (CryptographicException)
                {
                    return null;
                }

                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
            }
        }

        public static void InstallCertificate(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            using (var store = new X509Store(storeName, storeLocation))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
        }

        /// <summary>
        /// True when the host is one of the certificate's DNS names or addresses (subject
        /// alternative names, else its common name); a "*." name matches one label.
        /// </summary>
        public static bool MatchesHostname(this X509Certificate2 cert, string hostname)
        {
            if (string.IsNullOrEmpty(hostname))
            {
                return false;
            }

            var names = GetSubjectAlternativeNames(cert);
            if (names.Count == 0)
            {
                names.Add(cert.GetNameInfo(X509NameType.SimpleName, false));
            }

            return names.Any(name => string.Equals(name, hostname, StringComparison.OrdinalIgnoreCase) ||
                (name.StartsWith("*.") && hostname.IndexOf('.') > 0 && string.Equals(name.Substring(1), hostname.Substring(hostname.IndexOf('.')), StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The dNSName ([2]) and iPAddress ([7]) entries of the DER sequence of general names.
        /// </summary>
        private static List<string> GetSubjectAlternativeNames(X509Certificate2 cert)
        {
            var names = new List<string>();
            var data = cert.Extensions["2.5.29.17"]?.RawData;
            if (data == null || data.Length < 2 || data[0] != 0x30)
            {
                return names;
            }

            var position = 1;
            var end = ReadLength(data, ref position) + position;
            while (position < end && position < data.Length)
            {
                var tag = data[position++];
                var length = ReadLength(data, ref position);
                if (tag == 0x82)
                {
                    names.Add(Encoding.ASCII.GetString(data, position, length));
                }
                else if (tag == 0x87 && (length == 4 || length == 16))
                {
                    names.Add(new IPAddress(data.Skip(position).Take(length).ToArray()).ToString());
                }
                position += length;
            }

            return names;
        }

        private static int ReadLength(byte[] data, ref int position)
        {
            int length = data[position++];
            if (length < 0x80)
            {
                return length;
            }

            var count = length & 0x7F;
            length = 0;
            for (var i = 0; i < count; i++)
            {
                length = (length << 8) | data[position++];
            }

            return length;
        }
    }
}
