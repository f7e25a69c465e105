/*
 * Describes a contact entry type; the base class's BuildTypeID builds TypeID from "Contact", the
 * enum value and the optional sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeDescriptor : ConnectionTypeDescriptorBase<ContactConnectionType>
    {
        public ContactTypeDescriptor(ContactConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("Contact", ConnectionType, SubType);
    }
}
