using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A place where entries, shared templates, settings and the user's own accounts are kept.
    /// </summary>
    public abstract class BaseConnectionDataSource
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string DataSourceID { get; set; }

        public string DBID { get; set; }

        public string RepositoryID { get; set; } = Guid.Empty.ToString();

        public abstract DataSourceType DataSourceType { get; }

        public DataSourceContext Context { get; set; } = new DataSourceContext();

        public bool IsLogged { get; protected set; }

        public bool IsSQLite => DataSourceType == DataSourceType.SQLite;

        public bool IsHubPersonal => DataSourceType == DataSourceType.HubPersonal;

        public virtual bool IsSharedTemplateSupported => true;

        public virtual bool SupportMyCredentialsStoredInDatabase => false;

        public abstract void Logon();

        public abstract void Logoff();

        public abstract Connection[] GetTemplates();

        public abstract void SaveTemplate(Connection connection);

        public abstract void DeleteTemplate(Connection connection);

        public abstract Connection GetMyPersonalCredentials();

        public abstract void SaveMyPersonalCredentials(Connection connection);

        public abstract Connection GetMyPrivilegedAccount();

        public abstract void SaveMyPrivilegedAccount(Connection connection);

        public abstract Connection GetMyPersonalPrivateKey();

        public abstract void SaveMyPersonalPrivateKey(Connection connection);
    }
}
