/*
 * Holds the user interface texts as constants; the ones with {0} or {1} are format strings filled
 * by string.Format.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// The texts of the user interface.
    /// </summary>
    public static class UIResources
    {
        public const string lblDefaultTemplate = "Default Template";
        public const string lblMB = "MB";
        /// <summary>
        /// Joins a value and a unit with one space; with lblMB as the unit,
        /// string.Format(lblMemoryUsageValue, 512, lblMB) gives "512 MB".
        /// </summary>
        public const string lblMemoryUsageValue = "{0} {1}";
        public const string lblProceedAndRememberThisDevice = "Proceed and remember this device";
        public const string lblRunningSinceValue = "Running since {0}";
        public const string mnuProceed = "Proceed";
        /// <summary>
        /// btnAlwaysTrust, btnRefuse and btnTrustForThisSession are the CertificateDialog buttons,
        /// tied to the Yes, No and Ok responses that BaseDialog.ToDialogResult maps to
        /// DialogResult.Yes, No and OK.
        /// </summary>
        public const string btnAlwaysTrust = "Always trust";
        /// <summary>
        /// BaseDialog adds these two, Cancel first and then OK, when it is built with okCancel, and
        /// it makes OK the default response.
        /// </summary>
        public const string btnCancel = "Cancel";
        public const string btnOK = "OK";
        public const string btnRefuse = "Refuse";
        public const string btnTrustForThisSession = "Trust for this session";
        /// <summary>
        /// lblCertificate is the CertificateDialog title; the certificate lines after it each take
        /// the one value CertificateDialog formats into {0}, and the expiry is the certificate's
        /// NotAfter date.
        /// </summary>
        public const string lblCertificate = "Certificate";
        public const string lblCertificateChainStatus = "Chain: {0}";
        public const string lblCertificateExpires = "Expires: {0}";
        public const string lblCertificateIssuer = "Issuer: {0}";
        public const string lblCertificateNotTrusted = "The certificate of this connection is not trusted.";
        public const string lblCertificateSubject = "Subject: {0}";
        public const string lblCertificateThumbprint = "Thumbprint: {0}";
        public const string lblCredentialType = "Credential type";
        public const string lblDomain = "Domain";
        public const string lblDuoChooseFactor = "Choose a Duo device and method";
        public const string lblDuoPasscode = "Duo passcode";
        public const string lblEditEntry = "Edit entry";
        public const string lblHost = "Host";
        public const string lblName = "Name";
        public const string lblOnePassword = "1Password";
        public const string lblOnePasswordMasterPasswordOfX = "1Password master password of {0}";
        public const string lblOnePasswordSelectEntry = "Select a 1Password entry";
        public const string lblOneTimeCode = "One-time code";
        public const string lblPassword = "Password";
        public const string lblRememberThisDevice = "Remember this device";
        public const string lblSelectTemplate = "Select a template";
        public const string lblSelectTemplates = "Select templates";
        public const string lblTwoFactorAuthentication = "Two-factor authentication";
        public const string lblUseCredentialsFromTemplate = "Use credentials from template";
        public const string lblUserName = "User name";
        public const string lblZohoVaultOneTimeCode = "Zoho Vault one-time code";
    }
}
