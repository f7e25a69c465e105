/*
 * Plain property bag carrying the options for a connection editor: the connection, its edit,
 * override and credential modes, new or template flags, and display choices.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionEditorParameters : IConnectionEditorParameters
    {
        public bool CanChangeType { get; set; }

        public Connection Connection { get; set; }

        public ConnectionOverrideMode ConnectionOverrideMode { get; set; }

        public ConnectionEditMode ConnectionEditMode { get; set; }

        public ConnectionEditMethod ConnectionEditMethod { get; set; }

        public MyAccountSettingsCredentialMode MyAccountSettingsCredentialMode { get; set; }

        public bool IsMyDefaultPrivateKeyMode { get; set; }

        public bool IsNew { get; set; }

        public bool IsMyDefaultCredentialsMode { get; set; }

        public bool IsMyPrivilegedCredentialsMode { get; set; }

        public bool IsTemplate { get; set; }

        public bool LocalTemplate { get; set; }

        /// <summary>
        /// The general tab and the sidebar both default to true, so they show unless a caller turns
        /// them off.
        /// </summary>
        public bool ShowGeneralTab { get; set; } = true;

        public bool ShowSidebar { get; set; } = true;
    }
}
