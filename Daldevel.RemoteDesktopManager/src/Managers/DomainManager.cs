using System;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// User names with a domain, in the forms DOMAIN\user and user@domain.
    /// </summary>
    public static class DomainManager
    {
        public static bool ContainsDomain(string username)
        {
            return SplitDomainAndUserName(username, out _, out _);
        }

        /// <summary>
        /// The user name as DOMAIN\user, unless it already holds a domain or no domain is given.
        /// </summary>
        public static string EnsureDomain(string userName, string domain)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(domain) || ContainsDomain(userName))
            {
                return userName;
            }

            return domain + "\\" + userName;
        }

        /// <summary>
        /// The domain part of the user name, or an empty string when it has none.
        /// </summary>
        public static string GetDomain(string userName)
        {
            SplitDomainAndUserName(userName, out _, out var domain);
            return domain;
        }

        /// <summary>
        /// The full name this machine's account database gives the user (the first field of its
        /// comment), or the user name when it gives none.
        /// </summary>
        public static string GetUserFullName(string domain, string username)
        {
            var user = TrimDomain(username);
            const string passwordFile = "/etc/passwd";
            if (!string.IsNullOrEmpty(user) && File.Exists(passwordFile))
            {
                var fields = File.ReadLines(passwordFile).Select(l => l.Split(':')).FirstOrDefault(f => f.Length > 4 && string.Equals(f[0], user, StringComparison.OrdinalIgnoreCase));
                var fullName = fields?[4].Split(',')[0];
                if (!string.IsNullOrEmpty(fullName))
                {
                    return fullName;
                }
            }

            return user;
        }

        /// <summary>
        /// Splits DOMAIN\user or user@domain. False, with the whole name as user and an empty
        /// domain, when the name holds no domain.
        /// </summary>
        public static bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            splitUserName = userName;
            splitDomain = string.Empty;
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            var slash = userName.IndexOf('\\');
            if (slash > 0)
            {
                splitDomain = userName.Substring(0, slash);
                splitUserName = userName.Substring(slash + 1);
                return true;
            }

            var at = userName.LastIndexOf('@');
            if (at > 0 && at < userName.Length - 1)
            {
                splitUserName = userName.Substring(0, at);
                splitDomain = userName.Substring(at + 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The user name without its domain.
        /// </summary>
        public static string TrimDomain(string userName)
        {
            SplitDomainAndUserName(userName, out var user, out _);
            return user;
        }
    }
}
