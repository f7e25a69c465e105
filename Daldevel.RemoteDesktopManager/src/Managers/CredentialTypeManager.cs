/*
 * Describes the credential resolver types. Descriptors for every CredentialResolverConnectionType
 * value are built on first use and cached, and GetDescriptor searches that cached set. GetTypeID
 * reads the ID from a newly made descriptor instead.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CredentialTypeManager
    {
        /// <summary>
        /// Filled once through Descriptors; nothing in this class clears it.
        /// </summary>
        private static CredentialResolverConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(CredentialResolverConnectionType)).Cast<CredentialResolverConnectionType>().Select(t => new CredentialResolverConnectionTypeDescriptor(t)).ToArray());

        /// <summary>
        /// Builds its own descriptor for the type and subtype, so it does not need Descriptors to
        /// have been read.
        /// </summary>
        public static string GetTypeID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return new CredentialResolverConnectionTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static CredentialResolverConnectionTypeDescriptor GetDescriptor(CredentialResolverConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<CredentialResolverConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }
    }
}
