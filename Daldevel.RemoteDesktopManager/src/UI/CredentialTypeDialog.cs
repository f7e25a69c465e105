using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Offers the credential types of CredentialTypeManager.
    /// </summary>
    public class CredentialTypeDialog : BaseDialog
    {
        public CredentialTypeDialog()
            : base(UIResources.lblCredentialType)
        {
            Types = AddRow(CreateTypeBox(CredentialTypeManager.Descriptors[0].ConnectionType), UIResources.lblCredentialType);
        }

        public Gtk.ComboBoxText Types { get; }

        /// <summary>
        /// A drop-down of the credential types' names, in the order of the descriptors, with the
        /// given type selected.
        /// </summary>
        public static Gtk.ComboBoxText CreateTypeBox(CredentialResolverConnectionType selected)
        {
            var box = new Gtk.ComboBoxText();
            foreach (var descriptor in CredentialTypeManager.Descriptors)
            {
                box.AppendText(descriptor.Name);
            }

            box.Active = Array.FindIndex(CredentialTypeManager.Descriptors, d => d.ConnectionType == selected);
            return box;
        }

        public static CredentialResolverConnectionTypeDescriptor GetSelected(Gtk.ComboBoxText box)
        {
            return box.Active < 0 ? null : CredentialTypeManager.Descriptors[box.Active];
        }
    }
}
