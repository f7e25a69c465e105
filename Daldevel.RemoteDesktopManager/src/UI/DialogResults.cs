using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess.Duo;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// The template dialog's answer: one chosen template, or the checked ones when several may be
    /// chosen.
    /// </summary>
    public class SelectTemplateResult
    {
        public DialogResult Result { get; set; }

        public string TemplateId { get; set; }

        public Guid[] TemplateIds { get; set; }

        public bool UseCredentialsFromTemplate { get; set; }
    }

    public class CredentialTypeResult
    {
        public bool Canceled { get; set; }

        public CredentialResolverConnectionType CredentialType { get; set; }

        public string ConnectionSubType { get; set; }
    }

    public class OnePasswordLoginResult
    {
        public bool Canceled { get; set; }

        public string Passphrase { get; set; }
    }

    public class OnePasswordEntryResult
    {
        public bool Canceled { get; set; }

        public string UuId { get; set; }
    }

    public class Duo2FAResult
    {
        public bool Canceled { get; set; }

        public DuoDevice DuoDevice { get; set; }

        public DuoFactor DuoFactor { get; set; }
    }

    /// <summary>
    /// Result holds the one-time code the user typed.
    /// </summary>
    public class TwoFactorLoginResult
    {
        public bool Canceled { get; set; }

        public string Result { get; set; }

        public bool Remember { get; set; }
    }
}
