/*
 * Declares the service for data entry connection types. It builds entries from a template or a
 * type, finds their descriptors and type IDs, and reads an entry's host, port, user name, domain
 * and password. It also declares the Touch operations on an entry's credentials and data, and each
 * of these takes an engine and an entry.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDataEntryConnectionTypeService : IBaseConnectionTypeService
    {
        DataEntryTemplate[] Templates { get; }
        Connection CreateConnection(ConnectionEngine engine, DataEntryTemplate dataEntryTemplate);
        DataEntryConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType);
        Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType);
        ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode);
        ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection);
        /// <summary>
        /// The defaults differ: GetHost does not resolve unless asked to, while GetHostDomain and
        /// GetHostUserName resolve unless told not to; GetHostPassword defaults to
        /// CredentialResolveMode.WithControlOption.
        /// </summary>
        string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false);
        string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true);
        string GetHostPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolveMode = CredentialResolveMode.WithControlOption);
        int GetHostPort(ConnectionEngine engine, Connection connection);
        string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true);
        string GetHostWithPort(ConnectionEngine engine, Connection connection);
        string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType);
        void SuppliedLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment comment);
        void TouchCopyConnectionString(ConnectionEngine engine, Connection connection, OpenSessionComment prompt);
        /// <summary>
        /// A call with just engine, connection and label binds to the three-parameter overload
        /// below, because C# prefers a candidate that needs no default arguments. This overload
        /// runs only when prompt or logMessage is passed, and its default logMessage combines the
        /// system, user and connection macro flags.
        /// </summary>
        void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel, OpenSessionComment prompt = null, ConnectionLogMessage logMessage = ConnectionLogMessage.IncludeSystemMacro | ConnectionLogMessage.IncludeUserMacro | ConnectionLogMessage.IncludeConnectionMacro);
        void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel);
        void TouchCopyDomain(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description);
        void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description);
        void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description);
        void TouchCredentialUsed(ConnectionEngine engine, Connection credential, Connection connection, CredentialRepositoryDestination destination, string description = "");
        void TouchExecuteTypingMacro(ConnectionEngine engine, Connection connection, OpenSessionComment prompt);
        void TouchLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment prompt);
        void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description = "");
    }
}
