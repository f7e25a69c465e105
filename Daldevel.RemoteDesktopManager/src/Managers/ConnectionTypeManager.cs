using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionTypeManager
    {
        private static ConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static ConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(ConnectionType)).Cast<ConnectionType>().Select(t => new ConnectionTypeDescriptor(t)).ToArray());

        public static string GetTypeID(ConnectionType connectionType, string connectionSubType)
        {
            return new ConnectionTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static ConnectionTypeDescriptor GetDescriptor(ConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<ConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }

        public static ConnectionTypeDescriptor GetDescriptor(ConnectionEngine engine, Connection connection)
        {
            return GetDescriptor(connection.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// The descriptor as the engine offers it: null when the type is excluded from the free
        /// edition and the engine's data source is not an enterprise one.
        /// </summary>
        public static ConnectionTypeDescriptor ApplyEngine(ConnectionEngine engine, ConnectionTypeDescriptor descriptor)
        {
            if (descriptor == null || descriptor.IsExcludedFromFree && !DataSourceManager.IsEnterpriseDataSource(engine))
            {
                return null;
            }

            return descriptor;
        }
    }
}
