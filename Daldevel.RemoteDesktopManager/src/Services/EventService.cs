/*
 * Gives instance access to the connection event hooks in the static EventManager: security-warning
 * checks, risky-event detection, and the init, before-connect and after-connect executions. Each
 * call forwards and returns the manager's result.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class EventService : IEventService
    {
        public string ServiceName => "EventService";

        public void CheckEventSecurityWarning(ConnectionEngine engine, Connection connection)
        {
            EventManager.CheckEventSecurityWarning(engine, connection);
        }

        public bool ContainsRiskyEvent(Connection connection)
        {
            return EventManager.ContainsRiskyEvent(connection);
        }

        public bool ExecuteOnAfterConnect(ConnectionEngine engine, Connection connection)
        {
            return EventManager.ExecuteOnAfterConnect(engine, connection);
        }

        /// <summary>
        /// Only the before-connect hook receives an OpenSessionComment prompt. The init and
        /// after-connect hooks get just the engine and the connection.
        /// </summary>
        public bool ExecuteOnBeforeConnect(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            return EventManager.ExecuteOnBeforeConnect(engine, connection, prompt);
        }

        public bool ExecuteOnConnectionInit(ConnectionEngine engine, Connection connection)
        {
            return EventManager.ExecuteOnConnectionInit(engine, connection);
        }
    }
}
