using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Brings entries saved by older versions to the current model.
    /// </summary>
    public static class MigrationConnectionManager
    {
        /// <summary>
        /// Older default-credential files kept the user name, domain and password in the entry's
        /// host fields. They move into Credentials (a stored password account when the type was
        /// still the signed-in user). True when the entry changed.
        /// </summary>
        public static bool MigrateMyPersonnalCredentials(ConnectionEngine engine, Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Credentials
                || (string.IsNullOrEmpty(connection.HostUserName) && string.IsNullOrEmpty(connection.HostPassword))
                || !string.IsNullOrEmpty(connection.Credentials.UserName) || !string.IsNullOrEmpty(connection.Credentials.Password))
            {
                return false;
            }

            connection.Credentials.UserName = connection.HostUserName;
            connection.Credentials.Domain = connection.HostDomain;
            connection.Credentials.Password = connection.HostPassword;
            if (connection.Credentials.CredentialType == CredentialResolverConnectionType.UseWindowsUser)
            {
                connection.Credentials.CredentialType = CredentialResolverConnectionType.Password;
            }

            connection.HostUserName = null;
            connection.HostDomain = null;
            connection.HostPassword = null;
            return true;
        }
    }
}
