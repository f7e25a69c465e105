// Stand-in for the third-party PasswordManagerAccess library: the 1Password client. LogIn checks
// a user or a service account against the account file (see Common.cs), asks the given UI for
// the second factor the account has, and keeps the remembered device through ISecureStorage;
// ListAllVaults lists the vaults the file holds for the signed-in account.

using System;
using System.Linq;
using System.Xml.Linq;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.Duo;
using PasswordManagerAccess.OnePassword.Ui;

namespace PasswordManagerAccess.OnePassword
{
    /// <summary>
    /// A 1Password server region; the callers name it without importing this namespace, so
    /// ToDomain is a member, not an extension.
    /// </summary>
    public sealed class Region
    {
        public static readonly Region Global = new Region("my.1password.com");
        public static readonly Region Eu = new Region("my.1password.eu");
        public static readonly Region Ca = new Region("my.1password.ca");

        readonly string domain;

        Region(string domain)
        {
            this.domain = domain;
        }

        public string ToDomain() => domain;
    }

    public class AppInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccountKey { get; set; }
        public string DeviceUuid { get; set; }
        public string Domain { get; set; }
    }

    public class ServiceAccount
    {
        public string Token { get; set; }
    }

    public class VaultInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Session
    {
        internal Session(XElement account)
        {
            Account = account;
        }

        internal XElement Account { get; }
    }

    public static class Client
    {
        const string RememberMeName = "remember-me-token";

        /// <summary>
        /// Unlike the library's client, which signs in against the 1Password servers, this stub
        /// checks the credentials against the local account file, and both LogIn overloads ignore
        /// the app info.
        /// </summary>
        public static Session LogIn(Credentials credentials, AppInfo app, IUi ui, ISecureStorage secureStorage)
        {
            var account = AccountFile.Load().Elements("onepassword").FirstOrDefault(a =>
                AccountFile.Same(AccountFile.Attr(a, "username"), credentials.Username) &&
                AccountFile.Same(AccountFile.Attr(a, "domain"), credentials.Domain) &&
                AccountFile.Attr(a, "password") == credentials.Password &&
                AccountFile.Attr(a, "accountKey") == credentials.AccountKey);
            if (account == null)
                throw new UnauthorizedAccessException("Invalid username, password or account key");

            var code = AccountFile.Attr(account, "code");
            var mfa = AccountFile.Attr(account, "mfa") ?? (code == null ? "none" : "totp");
            var token = AccountFile.Token(credentials.Username.ToLowerInvariant(), credentials.Domain.ToLowerInvariant(), credentials.DeviceUuid, mfa, code);

            if (mfa == "none" || secureStorage.LoadString(RememberMeName) == token)
                return new Session(account);

            bool remember;
            switch (mfa)
            {
                case "totp":
                    var passcode = ui.ProvideGoogleAuthPasscode();
                    if (passcode == null || ReferenceEquals(passcode, Passcode.Cancel))
                        throw new OperationCanceledException("Second factor canceled");
                    if (passcode.Code != code)
                        throw new UnauthorizedAccessException("Invalid one-time code");
                    remember = passcode.RememberMe;
                    break;
                case "webauthn":
                    // No security key exists here: proceeding stands for its answer.
                    var answer = ui.ProvideWebAuthnRememberMe();
                    if (answer == null || ReferenceEquals(answer, Passcode.Cancel))
                        throw new OperationCanceledException("Second factor canceled");
                    remember = answer.RememberMe;
                    break;
                case "duo":
                    remember = DuoLogIn(account, code, ui);
                    break;
                default:
                    throw new InvalidOperationException("Unknown second factor: " + mfa);
            }

            if (remember)
                secureStorage.StoreString(RememberMeName, token);

            return new Session(account);
        }

        public static Session LogIn(ServiceAccount credentials, AppInfo app)
        {
            var account = AccountFile.Load().Elements("onepassword-service").FirstOrDefault(a =>
                !string.IsNullOrEmpty(credentials.Token) && AccountFile.Attr(a, "token") == credentials.Token);
            if (account == null)
                throw new UnauthorizedAccessException("Invalid service account token");

            return new Session(account);
        }

        public static VaultInfo[] ListAllVaults(Session session)
        {
            return session.Account.Elements("vault")
                .Select(v => new VaultInfo { Id = AccountFile.Attr(v, "id"), Name = AccountFile.Attr(v, "name") })
                .ToArray();
        }

        static bool DuoLogIn(XElement account, string code, IDuoUi ui)
        {
            var elements = account.Elements("duo").ToArray();
            var devices = elements.Select(d => new DuoDevice(
                AccountFile.Attr(d, "id"),
                AccountFile.Attr(d, "name"),
                (AccountFile.Attr(d, "factors") ?? "")
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(f => (DuoFactor)Enum.Parse(typeof(DuoFactor), f, true))
                    .ToArray())).ToArray();

            var choice = ui.ChooseDuoFactor(devices) ?? throw new OperationCanceledException("Duo canceled");
            var i = Array.FindIndex(devices, d => d.Id == choice.Device?.Id);
            if (i < 0 || !devices[i].Factors.Contains(choice.Factor))
                throw new InvalidOperationException("Unknown Duo device or factor");

            var approved = choice.Factor == DuoFactor.Passcode
                ? code != null && ui.ProvideDuoPasscode(choice.Device) == code
                : (bool?)elements[i].Attribute("approve") == true;

            ui.UpdateDuoStatus(approved ? DuoStatus.Success : DuoStatus.Error, approved ? "Approved" : "Denied");
            if (!approved)
                throw new UnauthorizedAccessException("Duo denied");

            return choice.RememberMe;
        }
    }
}

namespace PasswordManagerAccess.OnePassword.Ui
{
    public class Passcode
    {
        /// <summary>
        /// Answer that cancels the sign-in.
        /// </summary>
        public static readonly Passcode Cancel = new Passcode(null, false);

        public Passcode(string code, bool rememberMe)
        {
            Code = code;
            RememberMe = rememberMe;
        }

        public string Code { get; }
        public bool RememberMe { get; }
    }

    public interface IUi : IDuoUi
    {
        Passcode ProvideGoogleAuthPasscode();
        Passcode ProvideWebAuthnRememberMe();
    }
}
