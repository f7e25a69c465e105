/*
 * Opens a Zoho Vault through the PasswordManagerAccess library and serves its accounts once it is
 * open. InitializeVault gives the library credentials, a two-factor prompt and a storage class.
 * That class keeps named strings in the sensitive options list as "name|identifier|encoded value"
 * entries. The identifier is a hash of the username, so each user's entries stay apart. GetAccount
 * and GetAccounts return nothing until a vault has been opened successfully.
 */
using System;

using PasswordManagerAccess.ZohoVault;
using PasswordManagerAccess.ZohoVault.Ui;
using PasswordManagerAccess.Common;

using Daldevel.RemoteDesktopManager.UI;
using Daldevel.RemoteDesktopManager.Properties;

using Daldevel.Utils;
using PasswordManagerAccess;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ZohoVaultManager
    {
        private static readonly string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Set only by a successful Vault.Open; a failed open leaves the previous vault in place.
        /// </summary>
        static Vault vault;


        public class ZohoVaultSecureStorage : ISecureStorage
        {
            private readonly string identifier;

            public ZohoVaultSecureStorage(string identifier)
            {
                this.identifier = identifier;
            }

            public string LoadString(string name)
            {
                // Entries are matched by the "name|identifier" prefix. Only an entry that splits
                // into exactly three non-empty pieces is decoded with encryptionKey; otherwise the
                // search continues, and null is returned if none fits.
                var key = name + "|" + identifier;
                foreach (var entry in OptionManager.OptionSensitive.ZohoVaultSecureStorageList)
                {
                    if (entry.StartsWith(key, StringComparison.Ordinal))
                    {
                        var parts = entry.Split('|', StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Length == 3)
                        {
                            return ObfuscationUtils.Deobfuscate(parts[2], encryptionKey);
                        }
                    }
                }

                return null;
            }

            public void StoreString(string name, string value)
            {
                // A null or empty value is ignored, leaving any stored entry unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                var key = name + "|" + identifier;
                var list = OptionManager.OptionSensitive.ZohoVaultSecureStorageList;

                // Scans from the end and rewrites the first matching entry found there, saving
                // immediately; with no match, a new entry is appended and saved.
                for(var i=list.Count - 1; i >= 0; i--)
                {
                    if (list[i].StartsWith(key, StringComparison.Ordinal))
                    {
                        list[i] = key + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey);
                        OptionManager.SaveOptionsSensitive();
                        return;
                    }
                }

                list.Add(key + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey));
                OptionManager.SaveOptionsSensitive();
            }
        }

        public class ZohoVaultTwoFactor: IUi
        {
            public ZohoVaultTwoFactor(ConnectionEngine engine)
            {

            }

            public Passcode ProvideGoogleAuthPasscode()
            {
	            // The passcode is whatever text the two-factor dialog returns.
	            return new Passcode(UIService.ShowZohoVaultTwoFactorAuthentification(), false);
            }
        }

        public static bool IsInitialized
        {
            get;
            set;
        }

        public static Account GetAccount(string id)
        {
            if (!IsInitialized || vault == null)
            {
                return null;
            }

            foreach (Account account in vault.Accounts)
            {
                // Ids are compared case-insensitively.
                if (account.Id.ToLowerInvariant() == id.ToLowerInvariant())
                {
                    return account;
                }
            }

            return null;
        }

        public static Account[] GetAccounts()
        {
            if (!IsInitialized || vault == null)
            {
                // Returns an empty array rather than null before initialization.
                return [];
            }

            return vault.Accounts;
        }

        public static bool InitializeVault(ConnectionEngine engine, string username, string password, string passphrase)
        {
            try
            {
                var credentials = new Credentials(username, password, passphrase);
                var settings = new Settings
                {
                    KeepSession = OptionManager.Options.ZohoVaultKeepSessionActive
                };
                // If Open throws, IsInitialized is not set here; the error is logged, its message
                // is shown, and false is returned.
                vault = Vault.Open(credentials, settings, new ZohoVaultTwoFactor(engine), new ZohoVaultSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username)));
                IsInitialized = true;
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(ex.Message, false);
            }

            return false;
        }
    }
}
