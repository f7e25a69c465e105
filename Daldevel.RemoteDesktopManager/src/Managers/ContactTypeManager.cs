/*
 * Describes the contact entry types. One descriptor for each ContactConnectionType value is built
 * once, kept, and searched by lookups. Type IDs instead come from a descriptor built anew on each
 * call.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ContactTypeManager
    {
        /// <summary>
        /// Null until Descriptors is first read; after that it holds the shared array.
        /// </summary>
        private static ContactTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static ContactTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(ContactConnectionType)).Cast<ContactConnectionType>().Select(t => new ContactTypeDescriptor(t)).ToArray());

        public static string GetTypeID(ContactConnectionType connectionType, string connectionSubType)
        {
            return new ContactTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        /// <summary>
        /// The subtype defaults to null, so a caller can look up by type alone.
        /// </summary>
        public static ContactTypeDescriptor GetDescriptor(ContactConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<ContactConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }
    }
}
