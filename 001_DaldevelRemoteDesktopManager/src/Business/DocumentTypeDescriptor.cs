namespace Daldevel.RemoteDesktopManager.Business
{
    public class DocumentTypeDescriptor : ConnectionTypeDescriptorBase<DocumentConnectionType>
    {
        public DocumentTypeDescriptor(DocumentConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("Document", ConnectionType, SubType);
    }
}
