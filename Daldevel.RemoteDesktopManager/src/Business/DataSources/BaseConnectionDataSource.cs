using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A place where entries, shared templates, settings and the user's own accounts are kept.
    /// The public read/write properties are the data source's configuration, which
    /// DataSourceManager keeps in its file.
    /// </summary>
    public abstract class BaseConnectionDataSource
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string DataSourceID { get; set; }

        public string DBID { get; set; }

        public string RepositoryID { get; set; } = Guid.Empty.ToString();

        public DataSourcePowerShellCredentials PowerShellCredentials { get; set; }

        public abstract DataSourceType DataSourceType { get; }

        [XmlIgnore]
        public DataSourceContext Context { get; set; } = new DataSourceContext();

        [XmlIgnore]
        public bool IsLogged { get; protected set; }

        public bool IsSQLite => DataSourceType == DataSourceType.SQLite;

        public bool IsHubPersonal => DataSourceType == DataSourceType.HubPersonal;

        public virtual bool IsSharedTemplateSupported => true;

        public virtual bool SupportMyCredentialsStoredInDatabase => false;

        /// <summary>
        /// True when the data source can be reached now.
        /// </summary>
        public abstract bool IsOnline { get; }

        /// <summary>
        /// Opens the data source and loads its settings and the user's settings into Context.
        /// </summary>
        public abstract void Logon();

        public abstract void Logoff();

        /// <summary>
        /// Brings the stored data to the version this application writes. False when the data was
        /// written by a newer version, which this one cannot upgrade.
        /// </summary>
        public abstract bool UpgradeDatabase();

        public abstract void SaveDataSourceSettings(DataSourceSettings dataSourceSettings);

        public abstract void SaveUserSettings(DataSourceUserSettings userSettings);

        public abstract Connection[] GetConnections();

        public abstract void SaveConnection(Connection connection);

        public abstract Connection[] GetTemplates();

        public abstract void SaveTemplate(Connection connection);

        public abstract void DeleteTemplate(Connection connection);

        public abstract Connection GetMyPersonalCredentials();

        public abstract void SaveMyPersonalCredentials(Connection connection);

        public abstract Connection GetMyPrivilegedAccount();

        public abstract void SaveMyPrivilegedAccount(Connection connection);

        public abstract Connection GetMyPersonalPrivateKey();

        public abstract void SaveMyPersonalPrivateKey(Connection connection);

        public abstract void AddConnectionLog(Connection connection, string action, string message);

        public abstract ConnectionLogEntry[] GetConnectionLog();
    }
}
