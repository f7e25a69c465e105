/*
 * Tests the data-entry and document type services against the default data source, which
 * OpenEngine opens again for each test. The data-entry tests check the host, user name and
 * password taken from the entry's fields, the clipboard actions offered, and the connection log
 * written by the Touch methods. The document tests check lookup by file extension, file filters,
 * text export, and the read-only file that PrepareDocument writes and that opening in Edit mode
 * makes writable.
 */
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class EntryTypeTests
    {
        private static ConnectionEngine OpenEngine()
        {
            // Reset must run first. The engine is then read from EngineCurrencyManager, where
            // OpenDataSource stores it.
            TestEnvironment.Reset();
            DataSourceManager.OpenDataSource(DataSourceManager.GetDefaultDataSource());
            return EngineCurrencyManager.DataSourceEngine;
        }

        [Fact]
        public void DataEntryGivesItsHostAndCredentials()
        {
            var engine = OpenEngine();
            IDataEntryConnectionTypeService service = new DataEntryConnectionTypeService();

            var site = service.CreateConnection(engine, DataEntryConnectionType.WebSite);
            site.DataEntry.Url = "https://srv01.example.com:8443/login";
            site.DataEntry.UserName = "ann";
            site.DataEntry.Password = "secret";
            // Creates an entry from the Database template. Its name must equal the name of the
            // descriptor that Find returns for that type.
            var fromTemplate = service.CreateConnection(engine, service.Templates.First(t => t.ConnectionType == DataEntryConnectionType.Database));

            Assert.Equal(ConnectionType.DataEntry, site.ConnectionType);
            // Keeps the URL's host and port and drops the scheme and path.
            Assert.Equal("srv01.example.com:8443", service.GetHostWithPort(engine, site));
            Assert.Equal("ann", service.GetHostUserName(engine, site));
            Assert.Equal("secret", service.GetHostPassword(engine, site));
            // Password is offered because the entry has one. Domain is not offered for this entry.
            var actions = service.GetEnabledClipboardCustomAction(engine, site).Select(a => a.Name).ToArray();
            Assert.Contains("Password", actions);
            Assert.DoesNotContain("Domain", actions);
            Assert.Equal(DataEntryConnectionType.Database, fromTemplate.DataEntry.ConnectionTypeInfo.DataEntryConnectionType);
            Assert.Equal(service.Find(engine, DataEntryConnectionType.Database, null).Name, fromTemplate.Name);
        }

        [Fact]
        public void EachTouchLeavesOneRecordWithItsComment()
        {
            var engine = OpenEngine();
            var service = new DataEntryConnectionTypeService();
            var entry = service.CreateConnection(engine, DataEntryConnectionType.Credential);
            // The same comment object is used for every touch that takes one.
            var comment = new OpenSessionComment { Comment = "ticket 42" };

            // The first record's message joins the given text and the comment with " - ".
            service.TouchCopyPassword(engine, entry, comment, "from the list");
            // The rename happens before the custom-data touches, so $NAME$ expands to "router".
            entry.Name = "router";
            service.TouchCopyCustomData(engine, entry, "PIN of $NAME$");
            service.TouchCopyCustomData(engine, entry, "PIN of $NAME$", null);
            // With ConnectionLogMessage.None the message is logged as given, with $NAME$
            // unexpanded. The two calls before it expand the name and log the same action.
            service.TouchCopyCustomData(engine, entry, "PIN of $NAME$", null, ConnectionLogMessage.None);

            var log = engine.DataSource.GetConnectionLog();
            // Four touches give four records, oldest first: log[0] is the password copy.
            Assert.Equal(4, log.Length);
            Assert.Equal("from the list - ticket 42", log[0].Message);
            Assert.Equal(entry.ID, log[0].ConnectionID);
            Assert.Equal("PIN of router", log[1].Message);
            Assert.Equal(log[1].Message, log[2].Message);
            Assert.Equal("PIN of $NAME$", log[3].Message);
            Assert.Equal(log[1].Action, log[2].Action);
        }

        [Fact]
        public void DocumentIsFoundExportedAndPreparedReadOnly()
        {
            var engine = OpenEngine();
            IDocumentTypeService service = new DocumentTypeService();
            var descriptor = service.Find(engine, "notes.md");
            var document = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Document);
            document.Name = "notes";
            document.Document.DocumentType = descriptor.ConnectionType;
            document.Document.Data = Encoding.UTF8.GetBytes("# Notes");

            // Writes Data to a file named from Name and the type's extension, and marks the file
            // read-only.
            var path = service.PrepareDocument(engine, document);

            Assert.Equal(DocumentConnectionType.Markdown, descriptor.ConnectionType);
            Assert.Equal("# Notes", service.ExportDocumentToText(engine, document));
            Assert.Equal("notes.md", Path.GetFileName(path));
            Assert.Equal("# Notes", File.ReadAllText(path));
            Assert.True(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
            // Opening in Edit mode clears the read-only attribute.
            service.SetReadOnlyStateOnOpen(engine, document, path, OpenConnectionMode.Edit);
            Assert.False(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void ExtensionsAndFiltersFollowTheType()
        {
            var service = new DocumentTypeService();

            // An unknown extension has no descriptor, but the type lookup falls back to Text. The
            // extension lookup ignores case, so "INDEX.HTM" gives HTML.
            Assert.Null(service.Find(null, "archive.xyz"));
            Assert.Equal(DocumentConnectionType.Text, service.GetDocumentTypeFromExtension("archive.xyz"));
            Assert.Equal(DocumentConnectionType.HTML, service.GetDocumentTypeFromExtension("INDEX.HTM"));
            // The filter lists every extension of the type, with "*.html" before "*.htm".
            Assert.Equal(new[] { "*.html", "*.htm" }, service.GetFilter(null, DocumentConnectionType.HTML, null));
            Assert.Equal(new[] { "*.pdf" }, service.GetFilter(null, DocumentConnectionType.PDF, null));
        }
    }
}
