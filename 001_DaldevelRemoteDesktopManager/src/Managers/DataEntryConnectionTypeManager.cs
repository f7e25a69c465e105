using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataEntryConnectionTypeManager
    {
        private static DataEntryConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// One descriptor for each type of the family, built on first use.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] Descriptors => descriptors ?? (descriptors = Enum.GetValues(typeof(DataEntryConnectionType)).Cast<DataEntryConnectionType>().Select(t => new DataEntryConnectionTypeDescriptor(t)).ToArray());

        public static string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeDescriptor.BuildTypeID("DataEntry", connectionType, connectionSubType);
        }

        public static DataEntryConnectionTypeDescriptor GetDescriptor(DataEntryConnectionType connectionType, string connectionSubType = null)
        {
            return Descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType) && (string.IsNullOrEmpty(connectionSubType) || d.SubType == connectionSubType))
                ?? Descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType));
        }
    }
}
