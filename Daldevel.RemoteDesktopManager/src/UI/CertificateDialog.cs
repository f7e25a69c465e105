/*
 * Builds the prompt for a certificate that is not trusted, as selectable text rows above three
 * answer buttons.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Shows an untrusted certificate. Its answers: trust for this session (OK), always (Yes) or
    /// refuse (No).
    /// </summary>
    public class CertificateDialog : BaseDialog
    {
        /// <summary>
        /// Passing false keeps BaseDialog from adding OK and Cancel, so the three buttons below are
        /// the only answers, though closing the window still maps to Cancel.
        /// </summary>
        public CertificateDialog(X509Certificate2 cert, X509Chain chain)
            : base(UIResources.lblCertificate, false)
        {
            AddText(UIResources.lblCertificateNotTrusted);
            AddText(string.Format(UIResources.lblCertificateSubject, cert.Subject));
            AddText(string.Format(UIResources.lblCertificateIssuer, cert.Issuer));
            AddText(string.Format(UIResources.lblCertificateExpires, cert.NotAfter));
            AddText(string.Format(UIResources.lblCertificateThumbprint, cert.Thumbprint));
            // Chain problems are listed only when the chain has status entries; each text is
            // trimmed and they are joined by "; ".
            if (chain != null && chain.ChainStatus.Length > 0)
            {
                AddText(string.Format(UIResources.lblCertificateChainStatus,
                    string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()))));
            }

            AddButton(UIResources.btnRefuse, Gtk.ResponseType.No);
            AddButton(UIResources.btnAlwaysTrust, Gtk.ResponseType.Yes);
            AddButton(UIResources.btnTrustForThisSession, Gtk.ResponseType.Ok);
        }
    }
}
