using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an export to an entry file includes and how it is protected.
    /// </summary>
    public class ConnectionExportSettings
    {
        public bool IncludeCredentials { get; set; }

        public bool IncludeAttachments { get; set; }

        public bool IncludeDocumentation { get; set; }

        public bool IncludeRelated { get; set; }

        public bool LogExport { get; set; }

        /// <summary>
        /// The base64 text of the key that encrypts the file; null writes plain XML.
        /// </summary>
        public SecureString MasterKey { get; set; }

        public RDMExportVersion Version { get; set; }
    }

    public enum RDMExportVersion
    {
        V11
    }
}
