/*
 * Forwards document-type lookups, exports and open-time preparation to the static
 * DocumentTypeManager. Descriptors are exposed twice: as the typed DocumentTypeDescriptor array
 * for direct callers, and through an explicit interface member as the IConnectionTypeDescriptor
 * array that the base connection-type contract expects. Both read the same manager property.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DocumentTypeService : IDocumentTypeService
    {
        /// <summary>
        /// Array covariance lets the typed array be returned as IConnectionTypeDescriptor[] without
        /// conversion. Storing an element of another IConnectionTypeDescriptor type through this
        /// view would throw ArrayTypeMismatchException at run time.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => Descriptors;
        public DocumentTypeDescriptor[] Descriptors => DocumentTypeManager.Descriptors;
        public string ServiceName => "DocumentTypeService";

        /// <summary>
        /// This method and the two below return the same connection's document in three forms from
        /// the manager: a byte array, text and a string.
        /// </summary>
        public byte[] ExportDocumentToBytes(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToBytes(engine, connection);
        }

        public string ExportDocumentToText(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToText(engine, connection);
        }

        public string ExportDocumentToString(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToString(engine, connection);
        }

        /// <summary>
        /// Find has three overloads, keyed by file name, by connection, and by document type plus
        /// subtype string. Each forwards to the matching manager overload.
        /// </summary>
        public DocumentTypeDescriptor Find(ConnectionEngine engine, string fileName)
        {
            return DocumentTypeManager.Find(engine, fileName);
        }

        public DocumentTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.Find(engine, connection);
        }

        public DocumentConnectionType GetDocumentTypeFromExtension(string fileName)
        {
            return DocumentTypeManager.GetDocumentTypeFromExtension(fileName);
        }

        public DocumentTypeDescriptor Find(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.Find(engine, connectionType, connectionSubType);
        }

        public string[] GetFilter(ConnectionEngine engine, DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetFilter(engine, documentConnectionType, connectionSubType);
        }

        /// <summary>
        /// Gets the filter strings from the connection itself, where the overload above takes an
        /// explicit type and subtype.
        /// </summary>
        public string[] GetFilter(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.GetFilter(engine, connection);
        }

        public string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public bool IsEditor(Connection connection)
        {
            return DocumentTypeManager.IsEditor(connection);
        }

        public bool IsEmbeddedDataInAttachment(Connection connection)
        {
            return DocumentTypeManager.IsEmbeddedDataInAttachment(connection);
        }

        /// <summary>
        /// The temporary document is read-only by default. The returned string is the manager's
        /// result, passed back unchanged.
        /// </summary>
        public string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly = true)
        {
            return DocumentTypeManager.PrepareDocument(engine, connection, tempDocumentReadOnly);
        }

        public void SetReadOnlyStateOnOpen(ConnectionEngine engine, Connection connection, string filename, OpenConnectionMode openConnectionMode)
        {
            DocumentTypeManager.SetReadOnlyStateOnOpen(engine, connection, filename, openConnectionMode);
        }
    }
}
