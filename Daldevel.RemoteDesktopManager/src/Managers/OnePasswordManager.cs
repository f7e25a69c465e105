using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All state here is static, so the passphrase cache and Vaults are shared by every caller in
    /// the process.
    /// </summary>
    public static class OnePasswordManager
    {
        static readonly string encryptionKey = "OBFUSCATION_KEY_PLACEHOLDER";
        /// <summary>
        /// Static for the process lifetime, keyed by the database name exactly as passed in.
        /// Entries are replaced, and a prompted passphrase that does not open the keychain is
        /// removed again.
        /// </summary>
        private static readonly Dictionary<string, System.Security.SecureString> OnePasswordCredentialCache = new Dictionary<string, System.Security.SecureString>();

        /// <summary>
        /// Contains last 1password vaults information after LogIn
        /// </summary>
        public static PasswordManagerAccess.OnePassword.VaultInfo[] Vaults { get; set; }

        /// <summary>
        /// Status of 1Password Desktop application
        /// </summary>
        public enum OnePasswordStatus
        {
            /// <summary>
            /// 1Password is running and accessible
            /// </summary>
            Running,
            /// <summary>
            /// 1Password is not installed
            /// </summary>
            NotInstalled,
            /// <summary>
            /// 1Password is installed but it is not running
            /// </summary>
            NotRunning,
            /// <summary>
            /// User abort the pairing, therefore 1Password is not accessable
            /// </summary>
            UserAbort,
            /// <summary>
            /// 1Password version is not compatible with RDM
            /// </summary>
            WrongVersion,
        }

        /// <summary>
        /// Inserts or overwrites the cached passphrase. The dictionary uses the default ordinal,
        /// case-sensitive string comparer, so "Db" and "db" are separate entries.
        /// </summary>
        public static void AddDatabasePassword(string databaseName, SecureString password)
        {
            if (OnePasswordCredentialCache.ContainsKey(databaseName))
                OnePasswordCredentialCache[databaseName] = password;
            else
                OnePasswordCredentialCache.Add(databaseName, password);
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing, so callers must check the result
        /// before converting it to a plain string.
        /// </summary>
        public static SecureString GetDatabasePassword(string databaseName)
        {
            if (OnePasswordCredentialCache.ContainsKey(databaseName))
                return OnePasswordCredentialCache[databaseName];

            return null;
        }

        /// <summary>
        /// Opens a keychain with an explicit passphrase after expanding variables in the database
        /// name; the cache is neither read nor written. An ArgumentException from the Keychain
        /// constructor is logged and turned into null, while other exceptions reach the caller.
        /// </summary>
        public static OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, string databaseName, string password)
        {
            var db = VariableManager.ExpandVariables(engine, databaseName);
            try
            {
                return new OnePasswordManagement.Keychain(db, password);
            }
            catch (ArgumentException ex)
            {
                LogManager.LogSilentError(ex, true);
            }

            return null;
        }

        /// <summary>
        /// Opens a keychain with the cached passphrase if one exists, otherwise prompts for it. The
        /// name goes to Keychain as given, without variable expansion. On the cached path a failing
        /// passphrase is logged and null is returned, but the cache entry stays, so later calls
        /// keep using it instead of prompting.
        /// </summary>
        public static OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, string databaseName)
        {
            OnePasswordManagement.Keychain keychain = null;

            if (HasDatabasePassword(databaseName))
            {
                try
                {
                    keychain = new OnePasswordManagement.Keychain(
                        databaseName, StringUtils.SecureStringToString(OnePasswordCredentialCache[databaseName]));
                }
                catch (ArgumentException ex)
                {
                    LogManager.LogSilentError(ex, true);
                }
            }
            else
            {
                // The login dialog appears only when nothing is cached. Cancel returns null and
                // leaves the cache untouched.
                var user = UIService.ShowOnePasswordLogin(engine, databaseName);
                if (user.Canceled)
                    return null;

                // The passphrase is cached before the keychain is opened, and dropped again when
                // it does not open it, so the next call prompts anew.
                AddDatabasePassword(databaseName, StringUtils.ToSecureString(user.Passphrase));

                try
                {
                    keychain = new OnePasswordManagement.Keychain(databaseName, user.Passphrase);
                }
                catch (ArgumentException ex)
                {
                    OnePasswordCredentialCache.Remove(databaseName);
                    LogManager.LogSilentError(ex, true);
                }
            }

            return keychain;
        }

        /// <summary>
        /// Chooses how to open the keychain for a credential connection. No database yields null.
        /// The prompt-and-cache path is used when always-prompt is set or no password is stored.
        /// Otherwise the stored password is used directly, with variables expanded in the name. In
        /// that last case exceptions from the Keychain constructor are not caught here;
        /// SelectOnePasswordEntry handles them.
        /// </summary>
        public static OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, CredentialsConnection credentialsConnection)
        {
            if (string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabase))
                return null;

            if (credentialsConnection.OnePasswordAlwaysPromptForPassword || String.IsNullOrEmpty(credentialsConnection.OnePasswordDatabasePassword))
            {
                return GetKeyChain(engine, credentialsConnection.OnePasswordDatabase);
            }

            return new OnePasswordManagement.Keychain(VariableManager.ExpandVariables(engine, credentialsConnection.OnePasswordDatabase), credentialsConnection.OnePasswordDatabasePassword);
        }

        public static bool HasDatabasePassword(string databaseName) => OnePasswordCredentialCache.ContainsKey(databaseName);

        public class OnePasswordSecureStorage : PasswordManagerAccess.Common.ISecureStorage
        {
            private readonly string identifier;

            public OnePasswordSecureStorage(string identifier)
            {
                this.identifier = identifier;
            }

            public string LoadString(string name)
            {
                var list = OptionManager.OptionExtension.OnePasswordWebRememberMeList;

                foreach (var line in list)
                {
                    if (line.StartsWith(identifier))
                    {
                        var parts = line.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                            return ObfuscationUtils.Deobfuscate(parts[1], encryptionKey);
                    }
                }

                return null;
            }

            public void StoreString(string name, string value)
            {
                var list = OptionManager.OptionExtension.OnePasswordWebRememberMeList;

                // Scans from the end, so the last line with this identifier is overwritten in
                // place. The name argument is not written into the line, so one value is kept per
                // identifier. The options are saved right after either the overwrite or the
                // append.
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    var line = list[i];

                    if (line.StartsWith(identifier))
                    {
                        list[i] = $"{identifier}|{ObfuscationUtils.Obfuscate(value, encryptionKey)}";
                        OptionManager.SaveOptionExtension();
                        return;
                    }
                }

                list.Add($"{identifier}|{ObfuscationUtils.Obfuscate(value, encryptionKey)}");
                OptionManager.SaveOptionExtension();
            }
        }

        /// <summary>
        /// Adapts the library's 1Password and Duo prompts to the program's dialogs. The engine is
        /// passed on to the two-factor login dialog.
        /// </summary>
        public class OnePasswordUI : PasswordManagerAccess.OnePassword.Ui.IUi, PasswordManagerAccess.Duo.IDuoUi
        {
            public OnePasswordUI(ConnectionEngine engine)
            {
                this.engine = engine;
            }

            private ConnectionEngine engine;

            public PasswordManagerAccess.OnePassword.Ui.Passcode ProvideGoogleAuthPasscode()
            {
                return ProvideTwoFactor(true, PasswordManagerAccessTwoFactorMode.OneTimePassword);
            }

            public PasswordManagerAccess.OnePassword.Ui.Passcode ProvideWebAuthnRememberMe()
            {
                // Yes maps to an empty passcode without remember, and No to an empty passcode with
                // remember set, following the order of the two captions passed in. Any other
                // result, such as Cancel, becomes Passcode.Cancel.
                var result = UIService.ShowYesNoCancelMessage(UI.ImageResources.GetSvgLargeImage(UI.SvgNames.OnePassword), MsgResources.AuthenticationWillContinueUsingWebAuthnDoYouWantToProceed, UIResources.mnuProceed, UIResources.lblProceedAndRememberThisDevice);

                return result switch
                {
                    System.Windows.Forms.DialogResult.Yes => new PasswordManagerAccess.OnePassword.Ui.Passcode(string.Empty, false),
                    System.Windows.Forms.DialogResult.No => new PasswordManagerAccess.OnePassword.Ui.Passcode(string.Empty, true),
                    _ => PasswordManagerAccess.OnePassword.Ui.Passcode.Cancel,
                };
            }

            public PasswordManagerAccess.Duo.DuoChoice? ChooseDuoFactor(PasswordManagerAccess.Duo.DuoDevice[] devices)
            {
                // The Duo dialog runs in choose-only mode. The returned choice never asks to
                // remember the device, and cancel yields null.
                var duo2FAResult = UIService.ShowPasswordManagerAccessDuo2FA(devices, chooseFactorOnly: true);

                if (duo2FAResult.Canceled)
                {
                    return null;
                }

                return new PasswordManagerAccess.Duo.DuoChoice(duo2FAResult.DuoDevice, duo2FAResult.DuoFactor, false);
            }

            public string ProvideDuoPasscode(PasswordManagerAccess.Duo.DuoDevice device)
            {
                // The remember option is hidden for Duo. A canceled dialog makes ProvideTwoFactor
                // return null, which ?. turns into a null code.
                return ProvideTwoFactor(false, PasswordManagerAccessTwoFactorMode.Duo)?.Code;
            }

            public void UpdateDuoStatus(PasswordManagerAccess.Duo.DuoStatus status, string text)
            { }

            /// <summary>
            /// Shows the two-factor dialog in the given mode and wraps its code and remember choice
            /// in a Passcode; cancel returns null.
            /// </summary>
            private PasswordManagerAccess.OnePassword.Ui.Passcode ProvideTwoFactor(bool rememberMeVisible, PasswordManagerAccessTwoFactorMode mode)
            {
                var result = UIService.ShowPasswordManagementTwoFactorLogin(engine, mode, rememberMeVisible);

                if (result.Canceled)
                    return null;

                return new PasswordManagerAccess.OnePassword.Ui.Passcode(result.Result, result.Remember);
            }
        }

        /// <summary>
        /// Logs in to an account at a custom address, or with a service account token, and stores
        /// the vault list in Vaults. Any exception, including library login failures, is logged at
        /// debug level and turned into null; Vaults keeps its old value when login fails.
        /// </summary>
        public static PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, string url, OnePasswordLoginMethod loginMethod)
        {
            try
            {
                url = Regex.Replace(url, "https://|http://", String.Empty, RegexOptions.IgnoreCase).TrimEnd('/');

                if (String.IsNullOrEmpty(url))
                    return null;

                var appInfo = new PasswordManagerAccess.OnePassword.AppInfo { Name = ApplicationManager.ApplicationName, Version = System.Windows.Forms.Application.ProductVersion };

                PasswordManagerAccess.OnePassword.Session session;

                // User login passes the UI adapter and remembered-device storage. Any other method
                // treats password as a service account token and ignores username, account key and
                // uuid.
                if (loginMethod == OnePasswordLoginMethod.User)
                {
                    session = PasswordManagerAccess.OnePassword.Client.LogIn(
                        credentials: new PasswordManagerAccess.OnePassword.Credentials { Username = username, Password = password, AccountKey = accountKey, DeviceUuid = uuid, Domain = url }, 
                        appInfo, 
                        ui: new OnePasswordUI(engine), 
                        secureStorage: new OnePasswordSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username + url)));
                }
                else
                {
                    session = PasswordManagerAccess.OnePassword.Client.LogIn(credentials: new PasswordManagerAccess.OnePassword.ServiceAccount { Token = password }, appInfo);
                }

                // Vaults is assigned only after both login and vault listing succeed.
                Vaults = PasswordManagerAccess.OnePassword.Client.ListAllVaults(session);
                return session;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, showStack: true);
                return null;
            }
        }

        /// <summary>
        /// Same login flow as the address overload, but the domain comes from a fixed region chosen
        /// by webEndpoint.
        /// </summary>
        public static PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint, OnePasswordLoginMethod loginMethod)
        {
            try
            {
                var region = PasswordManagerAccess.OnePassword.Region.Global;

                // Default and Global map to Global, and a value with no case keeps the Global
                // start value.
                switch (webEndpoint)
                {
                    case OnePasswordWebEndpoint.Default:
                    case OnePasswordWebEndpoint.Global:
                        region = PasswordManagerAccess.OnePassword.Region.Global;
                        break;
                    case OnePasswordWebEndpoint.Eu:
                        region = PasswordManagerAccess.OnePassword.Region.Eu;
                        break;
                    case OnePasswordWebEndpoint.Ca:
                        region = PasswordManagerAccess.OnePassword.Region.Ca;
                        break;
                }

                var domain = region.ToDomain();

                var appInfo = new PasswordManagerAccess.OnePassword.AppInfo { Name = ApplicationManager.ApplicationName, Version = System.Windows.Forms.Application.ProductVersion };

                PasswordManagerAccess.OnePassword.Session session;

                // The remembered-device identifier hashes username plus the region's domain, so
                // the same user in two regions gets two separate lines.
                if (loginMethod == OnePasswordLoginMethod.User)
                {
                    session = PasswordManagerAccess.OnePassword.Client.LogIn(
                        credentials: new PasswordManagerAccess.OnePassword.Credentials { Username = username, Password = password, AccountKey = accountKey, DeviceUuid = uuid, Domain = domain }, 
                        appInfo, 
                        ui: new OnePasswordUI(engine), 
                        secureStorage: new OnePasswordSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username + domain)));
                }
                else
                {
                    session = PasswordManagerAccess.OnePassword.Client.LogIn(credentials: new PasswordManagerAccess.OnePassword.ServiceAccount { Token = password }, appInfo);
                }

                Vaults = PasswordManagerAccess.OnePassword.Client.ListAllVaults(session);
                return session;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, showStack: true);
                return null;
            }
        }

        /// <summary>
        /// Opens the keychain for the connection, lets the user pick an entry, then fetches that
        /// entry by UUID. Each failure path logs and returns null.
        /// </summary>
        public static OnePasswordManagement.KeychainItem SelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialConnection)
        {
            OnePasswordManagement.Keychain keychain = null;

            if (!String.IsNullOrEmpty(credentialConnection.OnePasswordDatabase))
            {
                try
                {
                    keychain = GetKeyChain(engine, credentialConnection);
                }
                catch (ArgumentException ex)
                {
                    // Only a bad folder argument gets a user message. Any other ArgumentException
                    // is absorbed here, leaves keychain null and is reported by the generic log
                    // below.
                    if (ex.ParamName == "folder")
                    {
                        LogManager.LogSilentError(ex, true);
                        UIService.ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex, true);
                    return null;
                }
            }

            // Reached with null when no database is set, when GetKeyChain returned null after a
            // cancel or bad passphrase, or after a non-folder ArgumentException.
            if (keychain == null)
            {
                LogManager.LogSilentError("Unable to get KeyChain", true);
                return null;
            }

            var selectedDatabaseEntry = UIService.ShowSelectOnePasswordEntry(engine, credentialConnection);

            // Canceling the picker returns null without a lookup.
            if (selectedDatabaseEntry.Canceled)
                return null;

            var uuid = selectedDatabaseEntry.UuId;

            // The picker yields only a UUID. If the keychain has no such item, the error is logged
            // with the connection's stored entry name and shown to the user.
            if (!keychain.TryGetItem(uuid, out OnePasswordManagement.KeychainItem passwordDatabaseEntry))
            {
                LogManager.LogSilentError("Unable to find credential in 1Password : " + credentialConnection.OnePasswordName, true);
                UIService.ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);
                return null;
            }


            return passwordDatabaseEntry;
        }
    }
}
