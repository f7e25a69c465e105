/*
 * Describes a group entry type; TypeID is built by the base class's BuildTypeID from "Group", the
 * enum value and the optional sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupConnectionTypeDescriptor : ConnectionTypeDescriptorBase<GroupConnectionType>
    {
        public GroupConnectionTypeDescriptor(GroupConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("Group", ConnectionType, SubType);
    }
}
