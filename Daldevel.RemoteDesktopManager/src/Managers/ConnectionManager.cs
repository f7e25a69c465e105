using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The current data source as the entries see it, and the making of new entries.
    /// </summary>
    public static class ConnectionManager
    {
        public static BaseConnectionDataSource DataSource => EngineCurrencyManager.DataSourceEngine?.DataSource;

        /// <summary>
        /// The current data source's settings, the defaults when none is open.
        /// </summary>
        public static DataSourceSettings DataSourceSettings => DataSource?.Context.DataSourceSettings ?? new DataSourceSettings();

        /// <summary>
        /// A new entry of the type in the engine's repository. useDefaultTypeTemplate starts it from
        /// the user's default template of the type when one is saved; isNew records who created it
        /// and when.
        /// </summary>
        public static Connection CreateConnectionInstance(ConnectionEngine engine, ConnectionType connectionType, bool useDefaultTypeTemplate = false, bool isNew = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var connection = useDefaultTypeTemplate ? TemplateManager.CreateDefaultTypeTemplate(engine, connectionType, null, true, null) : null;
            connection = connection ?? new Connection { ConnectionType = connectionType };
            connection.RepositoryID = engine.RepositoryID;
            connection.IsPrivate = engine.IsUser;

            if (isNew)
            {
                connection.CreatedBy = engine.Context.User.FormatConnectionLogUser(engine.DataSourceSettings.ConnectionLogUserType);
                connection.CreationDateTime = DateTime.Now;
            }

            return connection;
        }

        /// <summary>
        /// When the entry's password differs from the one stored for it (a local template in the
        /// options, else an entry or template of the data source), the stored password goes into
        /// the entry's password history.
        /// </summary>
        public static void DoSavePasswordHistory(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var stored = connection.LocalTemplate
                ? OptionManager.Options.Templates.FirstOrDefault(t => t.ID == connection.ID)
                : engine.DataSource.GetConnections().Concat(engine.DataSource.GetTemplates()).FirstOrDefault(c => c.ID == connection.ID);
            var oldPassword = stored == null ? null : GetPassword(stored);
            if (string.IsNullOrEmpty(oldPassword) || oldPassword == GetPassword(connection))
            {
                return;
            }

            var history = connection.MetaInformation.PasswordHistory?.ToList() ?? new List<PasswordHistory>();
            history.Add(new PasswordHistory
            {
                Password = oldPassword,
                UserName = stored.ConnectionType == ConnectionType.Credentials ? stored.Credentials.UserName : stored.HostUserName,
                ModifiedBy = engine.Context.User.FormatConnectionLogUser(engine.DataSourceSettings.ConnectionLogUserType),
                ModifiedDateTime = DateTime.Now
            });
            connection.MetaInformation.PasswordHistory = history.ToArray();
        }

        private static string GetPassword(Connection connection)
        {
            return connection.ConnectionType == ConnectionType.Credentials ? connection.Credentials.Password : connection.HostPassword;
        }
    }
}
