/*
 * Declares an entry's event handling: a risky-event test, a security warning, and three run points
 * that each return a bool, with only one of them taking a prompt.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IEventService : IService
    {
        void CheckEventSecurityWarning(ConnectionEngine engine, Connection connection);
        bool ContainsRiskyEvent(Connection connection);
        bool ExecuteOnAfterConnect(ConnectionEngine engine, Connection connection);
        bool ExecuteOnBeforeConnect(ConnectionEngine engine, Connection connection, OpenSessionComment prompt);
        bool ExecuteOnConnectionInit(ConnectionEngine engine, Connection connection);
    }
}
