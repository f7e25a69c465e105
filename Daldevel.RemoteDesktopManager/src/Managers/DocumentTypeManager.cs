using System;
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The document types, their extensions, and the document data an entry holds.
    /// </summary>
    public static class DocumentTypeManager
    {
        private static DocumentTypeDescriptor[] descriptors;

        public static DocumentTypeDescriptor[] Descriptors => descriptors ?? (descriptors = new[]
        {
            new DocumentTypeDescriptor(DocumentConnectionType.Text, null, true, ".txt"),
            new DocumentTypeDescriptor(DocumentConnectionType.Commands, null, true, ".sh", ".cmd", ".bat"),
            new DocumentTypeDescriptor(DocumentConnectionType.CSharp, null, true, ".cs"),
            new DocumentTypeDescriptor(DocumentConnectionType.CSV, null, true, ".csv"),
            new DocumentTypeDescriptor(DocumentConnectionType.Go, null, true, ".go"),
            new DocumentTypeDescriptor(DocumentConnectionType.HTML, null, true, ".html", ".htm"),
            new DocumentTypeDescriptor(DocumentConnectionType.Image, null, false, ".png", ".jpg", ".jpeg", ".gif", ".bmp"),
            new DocumentTypeDescriptor(DocumentConnectionType.Java, null, true, ".java"),
            new DocumentTypeDescriptor(DocumentConnectionType.JavaScript, null, true, ".js"),
            new DocumentTypeDescriptor(DocumentConnectionType.JSON, null, true, ".json"),
            new DocumentTypeDescriptor(DocumentConnectionType.LOG, null, true, ".log"),
            new DocumentTypeDescriptor(DocumentConnectionType.Markdown, null, true, ".md"),
            new DocumentTypeDescriptor(DocumentConnectionType.PDF, null, false, ".pdf"),
            new DocumentTypeDescriptor(DocumentConnectionType.PortableExecutable, null, false, ".exe", ".dll"),
            new DocumentTypeDescriptor(DocumentConnectionType.Python, null, true, ".py"),
            new DocumentTypeDescriptor(DocumentConnectionType.RichText, null, true, ".rtf"),
            new DocumentTypeDescriptor(DocumentConnectionType.VBScript, null, true, ".vbs"),
            new DocumentTypeDescriptor(DocumentConnectionType.VisualBasic, null, true, ".vb"),
            new DocumentTypeDescriptor(DocumentConnectionType.WebBrowser, null, false, ".url"),
            new DocumentTypeDescriptor(DocumentConnectionType.WordDocument, null, false, ".docx", ".doc"),
            new DocumentTypeDescriptor(DocumentConnectionType.XML, null, true, ".xml")
        });

        public static string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return new DocumentTypeDescriptor(connectionType, connectionSubType).TypeID;
        }

        public static DocumentTypeDescriptor GetDescriptor(DocumentConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeDescriptorBase<DocumentConnectionType>.Find(Descriptors, connectionType, connectionSubType);
        }

        public static byte[] ExportDocumentToBytes(ConnectionEngine engine, Connection connection)
        {
            return connection.Document.Data ?? new byte[0];
        }

        /// <summary>
        /// The document's data read as UTF-8 text.
        /// </summary>
        public static string ExportDocumentToText(ConnectionEngine engine, Connection connection)
        {
            return Encoding.UTF8.GetString(ExportDocumentToBytes(engine, connection));
        }

        /// <summary>
        /// The document's data as a Base64 string, whatever its type.
        /// </summary>
        public static string ExportDocumentToString(ConnectionEngine engine, Connection connection)
        {
            return Convert.ToBase64String(ExportDocumentToBytes(engine, connection));
        }

        /// <summary>
        /// The type of the file's extension, or null for an extension no type has.
        /// </summary>
        public static DocumentTypeDescriptor Find(ConnectionEngine engine, string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty);
            return Descriptors.FirstOrDefault(d => d.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
        }

        public static DocumentTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return Find(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        public static DocumentTypeDescriptor Find(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            return GetDescriptor(connectionType, connectionSubType);
        }

        /// <summary>
        /// An extension no type has gives Text, the type that shows any file.
        /// </summary>
        public static DocumentConnectionType GetDocumentTypeFromExtension(string fileName)
        {
            return Find(null, fileName)?.ConnectionType ?? DocumentConnectionType.Text;
        }

        /// <summary>
        /// The file name patterns of the type, e.g. *.html and *.htm.
        /// </summary>
        public static string[] GetFilter(ConnectionEngine engine, DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            return Find(engine, documentConnectionType, connectionSubType).Extensions.Select(e => "*" + e).ToArray();
        }

        public static string[] GetFilter(ConnectionEngine engine, Connection connection)
        {
            return GetFilter(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        public static bool IsEditor(Connection connection)
        {
            return GetDescriptor(connection.Document.DocumentType, connection.Document.ConnectionSubType).IsEditor;
        }

        /// <summary>
        /// True for a document whose data is a binary file kept as an attachment rather than
        /// text the program edits.
        /// </summary>
        public static bool IsEmbeddedDataInAttachment(Connection connection)
        {
            return connection.Document.Data != null && !IsEditor(connection);
        }

        /// <summary>
        /// Writes the document's data to a file of its own in the temp folder and returns its
        /// path; the file is read-only when asked.
        /// </summary>
        public static string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly)
        {
            var folder = Path.Combine(FileManager.TempDirectory, connection.IDString);
            Directory.CreateDirectory(folder);

            var fileName = connection.Document.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = (string.IsNullOrEmpty(connection.Name) ? connection.IDString : connection.Name) + Find(engine, connection).Extensions[0];
            }

            var path = Path.Combine(folder, Path.GetFileName(fileName));
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }

            File.WriteAllBytes(path, ExportDocumentToBytes(engine, connection));
            SetReadOnly(path, tempDocumentReadOnly);

            return path;
        }

        /// <summary>
        /// Opening to edit makes the file writable; opening to view, or by default a type the
        /// program does not edit, makes it read-only.
        /// </summary>
        public static void SetReadOnlyStateOnOpen(ConnectionEngine engine, Connection connection, string filename, OpenConnectionMode openConnectionMode)
        {
            var readOnly = openConnectionMode == OpenConnectionMode.View || (openConnectionMode == OpenConnectionMode.Default && !IsEditor(connection));
            SetReadOnly(filename, readOnly);
        }

        private static void SetReadOnly(string path, bool readOnly)
        {
            var attributes = File.GetAttributes(path);
            File.SetAttributes(path, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
        }
    }
}
