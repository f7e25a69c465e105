using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The settings a data source applies to every user of it.
    /// </summary>
    [Serializable]
    public class DataSourceSettings
    {
        public AddEntryMode AddEntryMode { get; set; }

        public bool AllowLocalTemplates { get; set; } = true;

        public bool AllowSharedTemplates { get; set; } = true;

        public DefaultBoolean AutoLockOnClose { get; set; }

        public ConnectionLogUserType ConnectionLogUserType { get; set; }

        /// <summary>
        /// A message shown to the users when they open the data source; empty shows nothing.
        /// </summary>
        public string SystemMessage { get; set; }
    }
}
