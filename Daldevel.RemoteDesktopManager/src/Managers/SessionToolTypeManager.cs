/*
 * Describes the session tool entry types. Descriptors holds one descriptor for each
 * SessionToolConnectionType value and is cached after its first read. GetDescriptor searches it
 * through ConnectionTypeDescriptorBase.Find, with the subtype left null unless given.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SessionToolTypeManager
    {
        private static SessionToolConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static SessionToolConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(SessionToolConnectionType)).Cast<SessionToolConnectionType>().Select(t => new SessionToolConnectionTypeDescriptor(t)).ToArray());

        /// <summary>
        /// Builds a fresh descriptor that carries the subtype, since the cached descriptors are
        /// built from the type alone.
        /// </summary>
        public static string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return new SessionToolConnectionTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static SessionToolConnectionTypeDescriptor GetDescriptor(SessionToolConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<SessionToolConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }
    }
}
