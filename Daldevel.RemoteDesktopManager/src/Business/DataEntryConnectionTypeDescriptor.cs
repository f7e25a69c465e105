/*
 * Describes a data entry type; TypeID comes from the base class's BuildTypeID with the prefix
 * "DataEntry", the enum value and the optional sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryConnectionTypeDescriptor : ConnectionTypeDescriptorBase<DataEntryConnectionType>
    {
        public DataEntryConnectionTypeDescriptor(DataEntryConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("DataEntry", ConnectionType, SubType);
    }
}
