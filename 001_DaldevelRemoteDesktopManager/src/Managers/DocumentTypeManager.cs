using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DocumentTypeManager
    {
        private static DocumentTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static DocumentTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(DocumentConnectionType)).Cast<DocumentConnectionType>().Select(t => new DocumentTypeDescriptor(t)).ToArray());

        public static string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeDescriptor.BuildTypeID("Document", connectionType, connectionSubType);
        }

        public static DocumentTypeDescriptor GetDescriptor(DocumentConnectionType connectionType, string connectionSubType = null)
        {
            return Descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType) && (string.IsNullOrEmpty(connectionSubType) || d.SubType == connectionSubType))
                ?? Descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType));
        }
    }
}
