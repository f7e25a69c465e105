/*
 * Describes the sync entry types. Descriptors holds one descriptor for each SyncConnectionType
 * value, built and cached on first read. GetDescriptor looks up the matching one through
 * ConnectionTypeDescriptorBase.Find.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SyncTypeManager
    {
        private static SyncTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static SyncTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(SyncConnectionType)).Cast<SyncConnectionType>().Select(t => new SyncTypeDescriptor(t)).ToArray());

        /// <summary>
        /// Rather than searching the cache, this builds a new descriptor with the subtype and reads
        /// its TypeID.
        /// </summary>
        public static string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
        {
            return new SyncTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static SyncTypeDescriptor GetDescriptor(SyncConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<SyncConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }
    }
}
