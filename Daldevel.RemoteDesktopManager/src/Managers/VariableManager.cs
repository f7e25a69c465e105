using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Replaces the variables that entries may hold in their fields: the entry's own values
    /// ($HOST$, $PORT$, ...) and environment variables written as %NAME% or $NAME$.
    /// </summary>
    public static class VariableManager
    {
        public const string HostVariable = "$HOST$";

        public const string HostWithoutDomainVariable = "$HOST_WITHOUT_DOMAIN$";

        public const string RemoteManagementServerHostVariable = "$REMOTE_MANAGEMENT_SERVER_HOST$";

        /// <summary>
        /// How deep values that themselves hold variables are expanded.
        /// </summary>
        private const int MaximumLevel = 10;

        private static readonly Regex DollarVariable = new Regex(@"\$([A-Za-z_][A-Za-z0-9_]*)\$", RegexOptions.Compiled);

        /// <summary>
        /// Replaces the entry's variables with its values, then the environment variables. A value
        /// that holds variables again is expanded once more, up to a fixed depth; level is the depth
        /// the call starts at.
        /// </summary>
        public static string ReplaceVariables(ConnectionEngine engine, string text, Connection connection, int level)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = text;
            if (connection != null)
            {
                foreach (var variable in GetConnectionVariables(connection))
                {
                    result = result.Replace(variable.Key, variable.Value ?? string.Empty);
                }
            }

            result = ExpandVariables(engine, result);

            if (result != text && level < MaximumLevel && DollarVariable.IsMatch(result))
            {
                return ReplaceVariables(engine, result, connection, level + 1);
            }

            return result;
        }

        /// <summary>
        /// Expands environment variables written as %NAME% or $NAME$. Unknown names stay as
        /// written.
        /// </summary>
        public static string ExpandVariables(ConnectionEngine engine, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = Environment.ExpandEnvironmentVariables(text);
            return DollarVariable.Replace(result, m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
        }

        /// <summary>
        /// The host name before its first dot ("srv01.corp.local" gives "srv01"). An IP address is
        /// returned whole.
        /// </summary>
        public static string GetHostWithoutDomain(string host)
        {
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out _))
            {
                return host;
            }

            var index = host.IndexOf('.');
            return index > 0 ? host.Substring(0, index) : host;
        }

        private static Dictionary<string, string> GetConnectionVariables(Connection connection)
        {
            var host = connection.ConnectionType == ConnectionType.HostEntry ? connection.HostFull : connection.Host;
            Uri.TryCreate(connection.MetaInformation?.ServerRemoteManagementUrl, UriKind.Absolute, out Uri managementUrl);

            return new Dictionary<string, string>
            {
                { HostWithoutDomainVariable, GetHostWithoutDomain(host) },
                { RemoteManagementServerHostVariable, managementUrl?.Host ?? string.Empty },
                { HostVariable, host },
                { "$PORT$", connection.HostPort.ToString() },
                { "$NAME$", connection.Name },
                { "$USERNAME$", connection.HostUserName },
                { "$DOMAIN$", connection.HostDomain },
                { "$GROUP$", connection.Group }
            };
        }
    }
}
