// Stand-in for the third-party PasswordManagerAccess library: the secure storage contract the
// clients keep remembered-device and session tokens in, and the local account file that takes
// the place of the sign-in servers.
//
// The account file is named by the environment variable PASSWORD_MANAGER_ACCESS_ACCOUNTS.
// It is plain XML:
//
// <accounts>
//   <!-- 1Password user. mfa is none, totp (the default when code is set), duo or webauthn. -->
//   <onepassword username="ann@example.com" password="secret" accountKey="A3-KEY" domain="my.1password.com" code="123456">
//     <vault id="v1" name="Private" />
//     <!-- mfa="duo" only: the devices offered; approve answers Push and Call, Passcode takes code. -->
//     <duo id="d1" name="Phone" factors="Push Passcode" approve="true" />
//   </onepassword>
//   <!-- 1Password service account. -->
//   <onepassword-service token="ops_token">
//     <vault id="v2" name="Shared" />
//   </onepassword-service>
//   <!-- Zoho Vault user; code is optional. -->
//   <zoho username="bob" password="secret" passphrase="words" code="654321">
//     <account id="1000A" name="Router" />
//   </zoho>
// </accounts>

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// Keeps named strings for a client between sign-ins.
    /// </summary>
    public interface ISecureStorage
    {
        string LoadString(string name);
        void StoreString(string name, string value);
    }

    internal static class AccountFile
    {
        public const string Variable = "PASSWORD_MANAGER_ACCESS_ACCOUNTS";

        public static XElement Load()
        {
            var path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException($"The environment variable {Variable} names no account file");
            if (!File.Exists(path))
                throw new FileNotFoundException("Account file not found", path);

            return XElement.Load(path);
        }

        public static string Attr(XElement element, string name) => (string)element.Attribute(name);

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The token a sign-in hands out to be remembered: a hash of what identifies the account and device.
        /// </summary>
        public static string Token(params string[] parts)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", parts)));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
