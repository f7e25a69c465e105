/*
 * Describes the group entry types. Descriptors holds one descriptor for each GroupConnectionType
 * value and is cached in a static field after its first read. GetDescriptor searches that cache
 * through ConnectionTypeDescriptorBase.Find.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionTypeManager
    {
        private static GroupConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static GroupConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(GroupConnectionType)).Cast<GroupConnectionType>().Select(t => new GroupConnectionTypeDescriptor(t)).ToArray());

        /// <summary>
        /// Unlike GetDescriptor, this builds a new descriptor that carries the subtype instead of
        /// searching the cached ones, which are built without a subtype.
        /// </summary>
        public static string GetTypeID(GroupConnectionType connectionType, string connectionSubType)
        {
            return new GroupConnectionTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static GroupConnectionTypeDescriptor GetDescriptor(GroupConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<GroupConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }
    }
}
