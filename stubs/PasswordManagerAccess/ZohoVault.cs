// Stand-in for the third-party PasswordManagerAccess library: the Zoho Vault client. Vault.Open
// checks user, password and passphrase against the account file (see Common.cs), asks the given
// UI for the one-time code when the account has one, keeps the session through ISecureStorage
// when asked to, and exposes the accounts the file holds for that user.

using System;
using System.Linq;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.ZohoVault.Ui;

namespace PasswordManagerAccess.ZohoVault
{
    public class Credentials
    {
        public Credentials(string username, string password, string passphrase)
        {
            Username = username;
            Password = password;
            Passphrase = passphrase;
        }

        public string Username { get; }
        public string Password { get; }
        public string Passphrase { get; }
    }

    public class Settings
    {
        /// <summary>
        /// Keeps the signed-in session in the secure storage, so the next open asks no code.
        /// </summary>
        public bool KeepSession { get; set; }
    }

    public class Account
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Vault
    {
        const string SessionName = "session";
        const string RememberMeName = "remember-me";

        Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(Credentials credentials, Settings settings, IUi ui, ISecureStorage storage)
        {
            var user = AccountFile.Load().Elements("zoho").FirstOrDefault(a =>
                AccountFile.Same(AccountFile.Attr(a, "username"), credentials.Username) &&
                AccountFile.Attr(a, "password") == credentials.Password);
            if (user == null)
                throw new UnauthorizedAccessException("Invalid username or password");

            var code = AccountFile.Attr(user, "code");
            if (code != null)
            {
                var token = AccountFile.Token(credentials.Username.ToLowerInvariant(), code);
                var known = storage.LoadString(RememberMeName) == token ||
                            (settings.KeepSession && storage.LoadString(SessionName) == token);
                if (!known)
                {
                    var passcode = ui.ProvideGoogleAuthPasscode();
                    if (string.IsNullOrEmpty(passcode?.Code))
                        throw new OperationCanceledException("Second factor canceled");
                    if (passcode.Code != code)
                        throw new UnauthorizedAccessException("Invalid one-time code");
                    if (passcode.RememberMe)
                        storage.StoreString(RememberMeName, token);
                }

                if (settings.KeepSession)
                    storage.StoreString(SessionName, token);
            }

            if (AccountFile.Attr(user, "passphrase") != credentials.Passphrase)
                throw new UnauthorizedAccessException("Invalid passphrase");

            return new Vault(user.Elements("account")
                .Select(a => new Account { Id = AccountFile.Attr(a, "id"), Name = AccountFile.Attr(a, "name") })
                .ToArray());
        }
    }
}

namespace PasswordManagerAccess.ZohoVault.Ui
{
    public class Passcode
    {
        public Passcode(string code, bool rememberMe)
        {
            Code = code;
            RememberMe = rememberMe;
        }

        public string Code { get; }
        public bool RememberMe { get; }
    }

    public interface IUi
    {
        Passcode ProvideGoogleAuthPasscode();
    }
}
