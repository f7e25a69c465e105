using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The data entry types, the host and credentials a data entry gives, and the connection
    /// log records of what the user does with it.
    /// </summary>
    public static class DataEntryConnectionTypeManager
    {
        private static DataEntryConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(DataEntryConnectionType)).Cast<DataEntryConnectionType>().Select(t => new DataEntryConnectionTypeDescriptor(t)).ToArray());

        /// <summary>
        /// A template for each data entry type, named as the type.
        /// </summary>
        public static DataEntryTemplate[] Templates => Descriptors.Select(d => new DataEntryTemplate(d.ConnectionType, d.SubType, d.Name)).ToArray();

        public static string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return new DataEntryConnectionTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static DataEntryConnectionTypeDescriptor GetDescriptor(DataEntryConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<DataEntryConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }

        public static Connection CreateConnection(ConnectionEngine engine, DataEntryTemplate dataEntryTemplate)
        {
            var connection = CreateConnection(engine, dataEntryTemplate.ConnectionType);
            connection.DataEntry.ConnectionTypeInfo.ConnectionSubType = dataEntryTemplate.ConnectionSubType;
            connection.Name = dataEntryTemplate.Name;
            return connection;
        }

        public static Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType)
        {
            var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.DataEntry);
            connection.DataEntry.ConnectionTypes.Clear();
            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(connectionType, null));
            return connection;
        }

        public static DataEntryConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            return GetDescriptor(connectionType, connectionSubType);
        }

        /// <summary>
        /// A data entry has no window of its own, so an external display shows it embedded.
        /// </summary>
        public static ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            return displayMode == ConnectionDisplayMode.External ? ConnectionDisplayMode.Embedded : displayMode;
        }

        /// <summary>
        /// A copy action for each of the entry's fields that holds a value.
        /// </summary>
        public static ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection)
        {
            var fields = new Dictionary<string, string>
            {
                { "Host", GetHost(engine, connection) },
                { "Url", Expand(engine, connection.DataEntry.Url) },
                { "UserName", GetHostUserName(connection) },
                { "Domain", GetHostDomain(connection) },
                { "Password", GetHostPassword(connection) },
                { "ConnectionString", Expand(engine, connection.DataEntry.ConnectionString) }
            };

            return fields.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => new ConnectionCustomAction(f.Key, f.Value)).ToArray();
        }

        /// <summary>
        /// A web site or URL gives the host of its address; the other types their host field.
        /// </summary>
        public static string GetHost(ConnectionEngine engine, Connection connection)
        {
            var dataEntry = connection.DataEntry;
            var type = dataEntry.ConnectionTypeInfo?.DataEntryConnectionType;
            if ((type == DataEntryConnectionType.WebSite || type == DataEntryConnectionType.URL) && !string.IsNullOrEmpty(dataEntry.Url))
            {
                var url = Expand(engine, dataEntry.Url);
                return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
            }

            return Expand(engine, dataEntry.Host);
        }

        public static string GetHostDomain(Connection connection)
        {
            return Expand(null, connection.DataEntry.Domain);
        }

        public static string GetHostPassword(Connection connection)
        {
            return connection.DataEntry.Password;
        }

        /// <summary>
        /// The port field, else the port of a web address.
        /// </summary>
        public static int GetHostPort(Connection connection)
        {
            if (connection.DataEntry.Port > 0)
            {
                return connection.DataEntry.Port;
            }

            return Uri.TryCreate(Expand(null, connection.DataEntry.Url), UriKind.Absolute, out var uri) ? uri.Port : 0;
        }

        public static string GetHostUserName(Connection connection)
        {
            return Expand(null, connection.DataEntry.UserName);
        }

        public static string GetHostWithPort(ConnectionEngine engine, Connection connection)
        {
            var host = GetHost(engine, connection);
            var port = GetHostPort(connection);
            return port > 0 && !string.IsNullOrEmpty(host) ? host + ":" + port : host;
        }

        public static void SuppliedLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment comment)
        {
            Log(engine, connection, "Supplied login credentials", comment, null);
        }

        public static void TouchCopyConnectionString(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            Log(engine, connection, "Copy connection string", prompt, null);
        }

        /// <summary>
        /// The label is recorded with the variables the flags name replaced: the entry's own
        /// values with the connection flag, the environment's with the system or user flag.
        /// </summary>
        public static void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel, OpenSessionComment prompt, ConnectionLogMessage logMessage)
        {
            var label = customDataLabel ?? string.Empty;
            if (logMessage.HasFlag(ConnectionLogMessage.IncludeConnectionMacro))
            {
                label = VariableManager.ReplaceVariables(engine, label, connection, 0);
            }
            else if ((logMessage & (ConnectionLogMessage.IncludeSystemMacro | ConnectionLogMessage.IncludeUserMacro)) != 0)
            {
                label = VariableManager.ExpandVariables(engine, label);
            }

            Log(engine, connection, "Copy custom data", prompt, label);
        }

        public static void TouchCopyDomain(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            Log(engine, connection, "Copy domain", prompt, description);
        }

        public static void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            Log(engine, connection, "Copy password", prompt, description);
        }

        public static void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            Log(engine, connection, "Copy user name", prompt, description);
        }

        /// <summary>
        /// Recorded on the credential, naming the entry that used it and where it went.
        /// </summary>
        public static void TouchCredentialUsed(ConnectionEngine engine, Connection credential, Connection connection, CredentialRepositoryDestination destination)
        {
            Log(engine, credential, "Credential used", null, $"{connection?.Name} ({destination})");
        }

        public static void TouchExecuteTypingMacro(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            Log(engine, connection, "Execute typing macro", prompt, null);
        }

        public static void TouchLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            Log(engine, connection, "Login credentials", prompt, null);
        }

        public static void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            Log(engine, connection, "View password", prompt, description);
        }

        private static string Expand(ConnectionEngine engine, string value)
        {
            return string.IsNullOrEmpty(value) ? value : VariableManager.ExpandVariables(engine, value);
        }

        /// <summary>
        /// One record in the data source's connection log: the description and the user's
        /// comment, each when given.
        /// </summary>
        private static void Log(ConnectionEngine engine, Connection connection, string action, OpenSessionComment comment, string description)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            var message = string.Join(" - ", new[] { description, comment?.Comment }.Where(m => !string.IsNullOrEmpty(m)));
            engine.DataSource.AddConnectionLog(connection, action, message);
        }
    }
}
