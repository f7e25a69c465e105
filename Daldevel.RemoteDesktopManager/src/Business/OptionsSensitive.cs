/*
 * Serializable options kept apart as sensitive: known application certificates, the same keyed
 * with host names in a SerializableDictionary, and a Zoho Vault storage list, all starting empty.
 */
using System;
using System.Collections.Generic;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class OptionsSensitive
    {
        public List<string> ApplicationKnownCertificates { get; set; } = new List<string>();

        public SerializableDictionary ApplicationKnownCertificatesWithHostname { get; set; } = new SerializableDictionary();

        public List<string> ZohoVaultSecureStorageList { get; set; } = new List<string>();
    }
}
