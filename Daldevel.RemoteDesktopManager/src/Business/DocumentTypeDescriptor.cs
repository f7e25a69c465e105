namespace Daldevel.RemoteDesktopManager.Business
{
    public class DocumentTypeDescriptor : ConnectionTypeDescriptorBase<DocumentConnectionType>
    {
        public DocumentTypeDescriptor(DocumentConnectionType connectionType, string subType = null, bool isEditor = false, params string[] extensions)
            : base(connectionType, subType)
        {
            IsEditor = isEditor;
            Extensions = extensions;
        }

        public override string TypeID => BuildTypeID("Document", ConnectionType, SubType);

        /// <summary>
        /// The file extensions of the type, with their dot, the first one the type's own.
        /// </summary>
        public string[] Extensions { get; }

        /// <summary>
        /// True when the program edits the document's text itself.
        /// </summary>
        public bool IsEditor { get; }
    }
}
