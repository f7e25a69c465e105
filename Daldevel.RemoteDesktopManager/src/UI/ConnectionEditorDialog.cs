using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Edits an entry's name, host and credentials. The credential type stays fixed when the
    /// parameters say the type cannot change. A credential entry keeps its user, domain and
    /// password in Credentials, any other entry in its host fields.
    /// </summary>
    public class ConnectionEditorDialog : BaseDialog
    {
        private readonly Connection connection;

        private readonly bool isCredentialEntry;

        public ConnectionEditorDialog(IConnectionEditorParameters parameters)
            : base(UIResources.lblEditEntry)
        {
            connection = parameters.Connection;
            var credentials = connection.Credentials;
            isCredentialEntry = connection.ConnectionType == ConnectionType.Credentials;
            EntryName = AddEntry(UIResources.lblName, connection.Name);
            Host = AddEntry(UIResources.lblHost, connection.Host);
            CredentialType = AddRow(CredentialTypeDialog.CreateTypeBox(credentials.CredentialType), UIResources.lblCredentialType);
            CredentialType.Sensitive = !(parameters is ConnectionEditorParameters p) || p.CanChangeType;
            UserName = AddEntry(UIResources.lblUserName, isCredentialEntry ? credentials.UserName : connection.HostUserName);
            Domain = AddEntry(UIResources.lblDomain, isCredentialEntry ? credentials.Domain : connection.HostDomain);
            Password = AddEntry(UIResources.lblPassword, isCredentialEntry ? credentials.Password : connection.HostPassword, true);
        }

        public Gtk.Entry EntryName { get; }

        public Gtk.Entry Host { get; }

        public Gtk.ComboBoxText CredentialType { get; }

        public Gtk.Entry UserName { get; }

        public Gtk.Entry Domain { get; }

        public Gtk.Entry Password { get; }

        /// <summary>
        /// Writes the fields back into the entry. A new credential type brings its descriptor's
        /// sub-type.
        /// </summary>
        public void Apply()
        {
            var credentials = connection.Credentials;
            connection.Name = EntryName.Text;
            connection.Host = Host.Text;
            if (isCredentialEntry)
            {
                credentials.UserName = UserName.Text;
                credentials.Domain = Domain.Text;
                credentials.Password = Password.Text;
            }
            else
            {
                connection.HostUserName = UserName.Text;
                connection.HostDomain = Domain.Text;
                connection.HostPassword = Password.Text;
            }

            var descriptor = CredentialTypeDialog.GetSelected(CredentialType);
            if (descriptor != null && descriptor.ConnectionType != credentials.CredentialType)
            {
                credentials.CredentialType = descriptor.ConnectionType;
                credentials.ConnectionSubType = descriptor.SubType;
            }
        }
    }
}
