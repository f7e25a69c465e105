/*
 * Describes a credential entry type; the base class's BuildTypeID builds TypeID from the prefix
 * "Credential", the CredentialResolverConnectionType value and the optional sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialResolverConnectionTypeDescriptor : ConnectionTypeDescriptorBase<CredentialResolverConnectionType>
    {
        public CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("Credential", ConnectionType, SubType);
    }
}
