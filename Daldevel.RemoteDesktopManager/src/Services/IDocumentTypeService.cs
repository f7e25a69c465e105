/*
 * Declares the document type service: its descriptors, finding one by file name, by entry or by
 * type, file filters, export of an entry's document as bytes or text, and preparing and opening
 * documents.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDocumentTypeService : IBaseConnectionTypeService
    {
        /// <summary>
        /// The new modifier hides the base Descriptors with a DocumentTypeDescriptor array; code
        /// that holds an IBaseConnectionTypeService still sees the base property, so an
        /// implementation has to answer both.
        /// </summary>
        new DocumentTypeDescriptor[] Descriptors { get; }
        byte[] ExportDocumentToBytes(ConnectionEngine engine, Connection connection);
        string ExportDocumentToText(ConnectionEngine engine, Connection connection);
        string ExportDocumentToString(ConnectionEngine engine, Connection connection);
        DocumentTypeDescriptor Find(ConnectionEngine engine, string fileName);
        DocumentTypeDescriptor Find(ConnectionEngine engine, Connection connection);
        DocumentConnectionType GetDocumentTypeFromExtension(string fileName);
        DocumentTypeDescriptor Find(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType);
        string[] GetFilter(ConnectionEngine engine, DocumentConnectionType documentConnectionType, string connectionSubType);
        string[] GetFilter(ConnectionEngine engine, Connection connection);
        string GetTypeID(DocumentConnectionType connectionType, string connectionSubType);
        bool IsEditor(Connection connection);
        bool IsEmbeddedDataInAttachment(Connection connection);
        /// <summary>
        /// tempDocumentReadOnly defaults to true when it is omitted.
        /// </summary>
        string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly = true);
        void SetReadOnlyStateOnOpen(ConnectionEngine engine, Connection connection, string filename, OpenConnectionMode openConnectionMode);
    }
}
