using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The working view of one opened data source: its settings, its user and role, and the
    /// shared templates it holds.
    /// </summary>
    public class ConnectionEngine
    {
        public ConnectionEngine(BaseConnectionDataSource dataSource)
        {
            DataSource = dataSource;
            Security = new EngineSecurity(this);
        }

        public BaseConnectionDataSource DataSource { get; }

        public DataSourceContext Context => DataSource.Context;

        public DataSourceSettings DataSourceSettings => Context.DataSourceSettings;

        public Role Role => Context.Role;

        public EngineSecurity Security { get; }

        /// <summary>
        /// The engine of the data source's global vault, where shared templates are kept.
        /// </summary>
        public ConnectionEngine GlobalEngine => this;

        public ConnectionEngine SharedEngine => this;

        public string RepositoryID => DataSource.RepositoryID;

        public bool IsUser => false;

        public bool IsGlobal => true;

        public bool HasTemplates => Templates.Length > 0;

        /// <summary>
        /// The shared templates as last loaded from the data source. The engine's own saves and
        /// deletes load them again on next use; RefreshTemplates reloads them at once.
        /// </summary>
        public Connection[] Templates => templates ?? (templates = DataSource.GetTemplates());

        private Connection[] templates;

        public void RefreshTemplates()
        {
            templates = DataSource.GetTemplates();
        }

        public bool IsCurrentSharedVault()
        {
            return !IsUser;
        }

        /// <summary>
        /// Points the reference at the engine that holds the shared templates.
        /// </summary>
        public void GetTemplateEngine(ref ConnectionEngine engine)
        {
            engine = GlobalEngine;
        }

        public void SaveTemplate(Connection connection)
        {
            connection.SharedTemplate = true;
            connection.LocalTemplate = false;
            DataSource.SaveTemplate(connection);
            templates = null;
        }

        public void DeleteTemplate(Connection connection)
        {
            DataSource.DeleteTemplate(connection);
            templates = null;
        }

        public void LegacyAddTemplate(Connection connection)
        {
            SaveTemplate(connection);
        }
    }

    /// <summary>
    /// Answers what the engine's user may do with an entry.
    /// </summary>
    public class EngineSecurity
    {
        private readonly ConnectionEngine engine;

        public EngineSecurity(ConnectionEngine engine)
        {
            this.engine = engine;
        }

        public SecurityResult CanEdit(Connection connection)
        {
            return new SecurityResult(engine.Context.IsAdministrator || engine.Role.HasAccess(SecurityRoleRight.Edit));
        }
    }

    public class SecurityResult
    {
        public SecurityResult(bool result)
        {
            Result = result;
        }

        public bool Result { get; }
    }
}
