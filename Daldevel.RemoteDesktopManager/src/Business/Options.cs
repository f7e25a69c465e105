using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user's options, with the local templates.
    /// </summary>
    [Serializable]
    public class Options
    {
        public bool ApplicationPasswordEncrypt { get; set; }

        public bool CheckForServerCertificateRevocation { get; set; } = true;

        public bool IgnoreApplicationCertificateErrors { get; set; }

        public DebugLevel DebugLevel { get; set; }

        public bool ZohoVaultKeepSessionActive { get; set; }

        public List<Connection> Templates { get; set; } = new List<Connection>();

        public List<SearchItemParameters> SavedSearches { get; set; } = new List<SearchItemParameters>();

        [XmlIgnore]
        public Connection[] TemplateArray => Templates.ToArray();

        /// <summary>
        /// True when the options log at this level or a more detailed one.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            return DebugLevel >= level;
        }
    }
}
