/*
 * Wraps the static DataEntryConnectionTypeManager in an instance service that also fills the
 * generic BaseConnectionTypeService contract for data entries. Every member makes one manager call
 * and returns its result. Descriptors, templates, host details and the Touch* recording calls
 * therefore all work on the manager's state, and nothing is held on this instance. Several
 * overrides accept base-signature parameters that they do not hand on, so their results depend
 * only on the arguments that are forwarded.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataEntryConnectionTypeService : BaseConnectionTypeService<DataEntryConnectionType, DataEntryConnectionTypeDescriptor>, IDataEntryConnectionTypeService
    {
        /// <summary>
        /// Read from the manager on every access; this property adds no caching or copying of its
        /// own.
        /// </summary>
        public override IConnectionTypeDescriptor[] Descriptors => DataEntryConnectionTypeManager.Descriptors;
        public override string ServiceName => "DataEntryConnectionTypeService";
        public DataEntryTemplate[] Templates => DataEntryConnectionTypeManager.Templates;

        /// <summary>
        /// Builds a connection from a template, such as one taken from Templates above. The
        /// overload further down builds one from a bare connection type instead.
        /// </summary>
        public Connection CreateConnection(ConnectionEngine engine, DataEntryTemplate dataEntryTemplate)
        {
            return DataEntryConnectionTypeManager.CreateConnection(engine, dataEntryTemplate);
        }

        /// <summary>
        /// Fills the base class's generic Find with the data-entry enum and descriptor types,
        /// passing the subtype string through untouched.
        /// </summary>
        public override DataEntryConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType connectionType,
            string connectionSubType)
        {
            return DataEntryConnectionTypeManager.Find(engine, connectionType, connectionSubType);
        }

        public Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType)
        {
            return DataEntryConnectionTypeManager.CreateConnection(engine, connectionType);
        }

        public ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            return DataEntryConnectionTypeManager.GetDataEntryDisplayMode(displayMode);
        }

        public ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetEnabledClipboardCustomAction(engine, connection);
        }

        /// <summary>
        /// The resolve flag exists only to match the base signature and is not forwarded, so
        /// GetHost(engine, c, true) and GetHost(engine, c) make the same manager call.
        /// </summary>
        public override string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false)
        {
            return DataEntryConnectionTypeManager.GetHost(engine, connection);
        }

        /// <summary>
        /// Only the connection reaches the manager; engine and resolving are dropped, so the result
        /// is the same for either resolving value.
        /// </summary>
        public override string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            return DataEntryConnectionTypeManager.GetHostDomain(connection);
        }

        /// <summary>
        /// Neither engine nor resolveMode is forwarded, so every CredentialResolveMode value yields
        /// the same manager call on the connection alone.
        /// </summary>
        public override string GetHostPassword(ConnectionEngine engine, Connection connection,
            CredentialResolveMode resolveMode = CredentialResolveMode.WithControlOption)
        {
            return DataEntryConnectionTypeManager.GetHostPassword(connection);
        }

        /// <summary>
        /// The engine is not passed on; the port comes from the manager's reading of the connection
        /// only.
        /// </summary>
        public override int GetHostPort(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetHostPort(connection);
        }

        /// <summary>
        /// As with GetHostDomain, engine and resolving are not forwarded, so the user name depends
        /// on the connection alone.
        /// </summary>
        public override string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            return DataEntryConnectionTypeManager.GetHostUserName(connection);
        }

        /// <summary>
        /// Unlike GetHostPort, this call hands the engine to the manager as well as the connection.
        /// </summary>
        public override string GetHostWithPort(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetHostWithPort(engine, connection);
        }

        public string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public void SuppliedLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment comment)
        {
            DataEntryConnectionTypeManager.SuppliedLoginCredentials(engine, connection, comment);
        }

        public void TouchCopyConnectionString(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchCopyConnectionString(engine, connection, prompt);
        }

        /// <summary>
        /// The default log flags OR three ConnectionLogMessage values together, so system, user and
        /// connection macros are all included unless the caller passes a narrower combination.
        /// </summary>
        public void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel,
            OpenSessionComment prompt = null, ConnectionLogMessage logMessage = ConnectionLogMessage.IncludeSystemMacro | ConnectionLogMessage.IncludeUserMacro | ConnectionLogMessage.IncludeConnectionMacro)
        {
            DataEntryConnectionTypeManager.TouchCopyCustomData(engine, connection, customDataLabel, prompt, logMessage);
        }

        /// <summary>
        /// A call with exactly three arguments binds here, because C# prefers the candidate that
        /// needs no default values. This overload passes null and the same three flags as the
        /// longer overload's defaults, so both routes produce an identical manager call.
        /// </summary>
        public void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel)
        {
            DataEntryConnectionTypeManager.TouchCopyCustomData(engine, connection, customDataLabel, null, ConnectionLogMessage.IncludeSystemMacro | ConnectionLogMessage.IncludeUserMacro | ConnectionLogMessage.IncludeConnectionMacro);
        }

        public void TouchCopyDomain(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyDomain(engine, connection, prompt, description);
        }

        public void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyPassword(engine, connection, prompt, description);
        }

        public void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyUserName(engine, connection, prompt, description);
        }

        /// <summary>
        /// The description parameter is accepted but not forwarded. The manager receives only the
        /// engine, the credential, the connection and the destination.
        /// </summary>
        public void TouchCredentialUsed(ConnectionEngine engine, Connection credential, Connection connection, CredentialRepositoryDestination destination, string description = "")
        {
            DataEntryConnectionTypeManager.TouchCredentialUsed(engine, credential, connection, destination);
        }

        public void TouchExecuteTypingMacro(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchExecuteTypingMacro(engine, connection, prompt);
        }

        public void TouchLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchLoginCredentials(engine, connection, prompt);
        }

        /// <summary>
        /// Unlike TouchCredentialUsed, this method forwards the description, including the
        /// empty-string default.
        /// </summary>
        public void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description = "")
        {
            DataEntryConnectionTypeManager.TouchViewPassword(engine, connection, prompt, description);
        }
    }
}
