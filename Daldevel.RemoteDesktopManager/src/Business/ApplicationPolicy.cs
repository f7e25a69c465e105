using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class ApplicationPolicy
    {
        /// <summary>
        /// -1 keeps the user's option, 1 forces the check on, 2 forces it off.
        /// </summary>
        public int CheckForServerCertificateRevocation { get; set; } = -1;

        public bool DisableMyPersonalCredentials { get; set; }

        public bool DisableMyPersonalPrivateKey { get; set; }

        public bool DisableMyPrivilegedAccount { get; set; }

        public bool IgnoreApplicationCertificateErrors { get; set; }

        /// <summary>
        /// Forced onto the data source settings when not Default.
        /// </summary>
        public DefaultBoolean AutoLockOnClose { get; set; }

        public bool DisableLocalTemplates { get; set; }

        public bool DisableSharedTemplates { get; set; }

        public bool DisableSaveDataSourcePassword { get; set; }
    }
}
