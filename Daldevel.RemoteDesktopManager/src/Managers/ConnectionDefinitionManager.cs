using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Sorts entries into the kinds the program treats apart: groups, sessions and playlists.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        public static bool IsGroupType(Connection connection)
        {
            return connection?.ConnectionType == ConnectionType.Group;
        }

        /// <summary>
        /// Playlists open a list of other entries rather than one session: computer lists, and
        /// template groups when includeTemplateGroup is set.
        /// </summary>
        public static bool IsPlaylistType(Connection connection, bool includeTemplateGroup)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.IsTemplateGroup)
            {
                return includeTemplateGroup;
            }

            return connection.ConnectionType == ConnectionType.DataEntry
                   && connection.DataEntry.ConnectionTypeInfo?.DataEntryConnectionType == DataEntryConnectionType.ComputerList;
        }

        /// <summary>
        /// A session opens a connection to a host. Groups, credentials, data entries, documents,
        /// contacts, vaults and the template markers are not sessions; host entries count only when
        /// includeHostEntry is set.
        /// </summary>
        public static bool IsSessionType(Connection connection, bool includeHostEntry)
        {
            if (connection == null)
            {
                return false;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.HostEntry:
                    return includeHostEntry;
                case ConnectionType.Group:
                case ConnectionType.Credentials:
                case ConnectionType.DataEntry:
                case ConnectionType.Document:
                case ConnectionType.Contact:
                case ConnectionType.ContactAzureADAccount:
                case ConnectionType.Sync:
                case ConnectionType.PrivateKey:
                case ConnectionType.AzureKeyVault:
                case ConnectionType.KeePass:
                case ConnectionType.LastPass:
                case ConnectionType.OnePassword:
                case ConnectionType.OnePasswordConnect:
                case ConnectionType.TemplateGroup:
                case ConnectionType.TemplateNotFound:
                    return false;
                default:
                    return true;
            }
        }
    }
}
