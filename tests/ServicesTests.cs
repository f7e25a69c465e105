/*
 * Exercises services that are registered into ServiceContainer and resolved back by interface.
 * They cover domain and user-name parsing, exception-chain inspection, connection event programs,
 * saved searches, per-add-on encryption and an account lookup against a local test server. The
 * field initializer gives each test a fresh application folder. Tests that need a data source open
 * the default one through OpenEngine, which leaves its engine in
 * EngineCurrencyManager.DataSourceEngine until Dispose clears it. The event test runs /bin/sh, so
 * it needs a Unix shell.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using CyberArkAim;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this initializer gives every test its own
        /// empty folder and freshly reloaded options and data sources.
        /// </summary>
        private readonly string folder = TestEnvironment.Reset();

        public void Dispose()
        {
            // Clears the static engine that OpenEngine leaves open, so the next test cannot pick
            // up this test's data source.
            EngineCurrencyManager.DataSourceEngine = null;
        }

        /// <summary>
        /// Opens the default data source and fails the test if that fails. It then saves the given
        /// entries into it and returns the engine that opening made current; with no arguments it
        /// returns an opened, empty engine.
        /// </summary>
        private static ConnectionEngine OpenEngine(params Connection[] connections)
        {
            var dataSource = new DataSourceService().GetDefaultDataSource();
            Assert.True(DataSourceManager.OpenDataSource(dataSource));
            foreach (var connection in connections)
            {
                dataSource.SaveConnection(connection);
            }

            return EngineCurrencyManager.DataSourceEngine;
        }

        /// <summary>
        /// Lets the tests build a DbException with a chosen error code, which ErrorService matches
        /// by number.
        /// </summary>
        private class TestDbException : DbException
        {
            public TestDbException(string message, int code) : base(message, code)
            {
            }
        }

        [Fact]
        public void DomainServiceSplitsBothUserNameForms()
        {
            ServiceContainer.Register<IDomainService>(new DomainService());
            var service = ServiceContainer.Resolve<IDomainService>();

            // A backslash form yields the domain before the separator and the user after it; an
            // "@" form yields the user before and the domain after.
            Assert.True(service.SplitDomainAndUserName(@"CORP\ann", out var user, out var domain));
            Assert.Equal(("ann", "CORP"), (user, domain));
            Assert.True(service.SplitDomainAndUserName("bob@corp.local", out user, out domain));
            Assert.Equal(("bob", "corp.local"), (user, domain));
            // With no separator the split reports false and returns the whole text as the user
            // with an empty domain.
            Assert.False(service.SplitDomainAndUserName("carl", out user, out domain));
            Assert.Equal(("carl", ""), (user, domain));

            // EnsureDomain adds the backslash prefix only when the name has no domain; a name
            // already in "@" form comes back unchanged.
            Assert.Equal(@"CORP\carl", service.EnsureDomain("carl", "CORP"));
            Assert.Equal("bob@corp.local", service.EnsureDomain("bob@corp.local", "CORP"));
            Assert.Equal("corp.local", service.GetDomain("bob@corp.local"));
            Assert.Equal("ann", service.TrimDomain(@"CORP\ann"));
            Assert.False(service.ContainsDomain("carl"));
            Assert.Equal("Mailing List Manager", service.GetUserFullName("CORP", @"CORP\list"));
        }

        [Fact]
        public void ErrorServiceFindsExceptionsAndSqlErrorsDownTheInnerChain()
        {
            ServiceContainer.Register<IErrorService>(new ErrorService());
            var service = ServiceContainer.Resolve<IErrorService>();
            var deep = new Exception("outer", new InvalidOperationException("middle", new TimeoutException("The wait timed out")));

            // The TimeoutException sits two levels down, so the search walks the InnerException
            // links. The second argument filters by message text, and "refused" matches nothing in
            // the chain.
            Assert.IsType<TimeoutException>(service.AsException<TimeoutException>(deep, "timed out"));
            Assert.False(service.IsException<TimeoutException>(deep, "refused"));
            Assert.False(service.IsException<ArgumentException>(deep));

            var sql = new Exception("save failed", new TestDbException("Login failed", 18456));
            // The DbException is the inner exception, so the lookup by number also walks the
            // chain; 18456 matches its code and 2627 does not.
            Assert.True(service.IsSQLException(sql, 18456));
            Assert.False(service.IsSQLException(sql, 2627));
            // "login failed" matches "Login failed", so the message comparison ignores case.
            Assert.True(service.IsSQLException(sql, "login failed"));
            Assert.True(service.IsSqlConnectionTypeException(sql));
            Assert.False(service.IsSqlConnectionTypeException(new Exception("x", new TestDbException("duplicate key", 2627))));

            var report = service.GetErrorReportContent("It broke", true, "at line 3");
            Assert.Contains("It broke", report);
            Assert.Contains("at line 3", report);
            Assert.Contains(ApplicationManager.Version, report);
        }

        [Fact]
        public void EventServiceRunsTheEntryProgramsAndReportsAFailure()
        {
            ServiceContainer.Register<IEventService>(new EventService());
            var service = ServiceContainer.Resolve<IEventService>();
            var output = Path.Combine(folder, "event.txt");
            var connection = new Connection { Name = "srv", Host = "srv01" };
            var engine = OpenEngine(connection);
            Assert.False(service.ContainsRiskyEvent(connection));

            // $HOST$ is replaced with the entry's host before the shell runs, so the echo writes
            // "srv01". WaitForExit makes the call return only after the file is written.
            connection.Events.AfterConnect = new ConnectionEvent { Program = "/bin/sh", Arguments = $"-c \"echo $HOST$ > '{output}'\"", WaitForExit = true };
            Assert.True(service.ContainsRiskyEvent(connection));
            Assert.True(service.ExecuteOnAfterConnect(engine, connection));
            Assert.Equal("srv01", File.ReadAllText(output).Trim());

            connection.Events.BeforeConnect = new ConnectionEvent { Program = "/bin/sh", Arguments = "-c \"exit 3\"", WaitForExit = true };
            // A nonzero exit makes the call return false, and the session comment passed in still
            // reaches this entry's connection log.
            Assert.False(service.ExecuteOnBeforeConnect(engine, connection, new OpenSessionComment { Comment = "maintenance" }));
            Assert.Contains(engine.DataSource.GetConnectionLog(), e => e.ConnectionID == connection.ID && e.Message == "maintenance");

            connection.Events.ConnectionInit = new ConnectionEvent { Program = Path.Combine(folder, "missing-program") };
            // A program path that does not exist makes the call return false rather than throw.
            Assert.False(service.ExecuteOnConnectionInit(engine, connection));
        }

        [Fact]
        public void AdvancedSearchServiceSavesSearchesAndFindsEntries()
        {
            ServiceContainer.Register<IAdvancedSearchService>(new AdvancedSearchService());
            var service = ServiceContainer.Resolve<IAdvancedSearchService>();
            var web = new Connection { Name = "Web", Host = "web01.corp.local" };
            var db = new Connection { Name = "Database", Host = "db01", Description = "the web's database" };
            var engine = OpenEngine(web, db);

            var byHost = new SearchItemParameters { Text = "WEB", ItemTypes = { SearchItemType.Host } };
            // Restricted to the host field, "WEB" finds only web01.corp.local, so matching ignores
            // case. Without item types, the database entry also matches through its description.
            Assert.Equal(new[] { web.ID }, service.Search(engine, byHost).Select(c => c.ID));
            Assert.Equal(2, service.Search(engine, new SearchItemParameters { Text = "web" }).Length);
            Assert.Empty(service.Search(engine, new SearchItemParameters { Text = "mail" }));

            service.CreateSearchParameters(byHost, "Web hosts", "hosts named web");
            var edited = service.EditSavedSearch(byHost, new SearchItemParameters { Text = "db" }, "Databases", null);
            // After the edit the saved search is named "Databases" with the text "db", and the
            // original name is no longer found.
            Assert.False(service.IsSearchParametersExists("web hosts"));
            var file = Path.Combine(folder, "searches.xml");
            service.ExportSearchParameters(file, new[] { edited });

            // Switching to a new empty folder drops the saved searches, while the exported file
            // stays in the old folder and can still be imported.
            TestEnvironment.Reset();
            Assert.False(service.IsSearchParametersExists("Databases"));
            service.ImportSearchParameters(engine, file);
            OptionManager.Reload();
            Assert.True(service.IsSearchParametersExists("Databases"));
            Assert.Equal("db", OptionManager.Options.SavedSearches.Single().Text);
        }

        [Fact]
        public void AddOnServiceEncryptsPerAddOnAndFindsMissingAddOns()
        {
            ServiceContainer.Register<IAddOnService>(new AddOnService());
            var service = ServiceContainer.Resolve<IAddOnService>();
            const string known = "b87d1714-486a-43b5-bb5a-d5a432e5deb5";
            var unknown = Guid.NewGuid().ToString();
            var engine = OpenEngine();

            // Encryption is keyed by the add-on ID string. Decrypting with the same ID in upper
            // case works, so the ID's case is ignored, while an unknown ID makes decryption throw.
            var encrypted = service.Encrypt("secret", known);
            Assert.NotEqual("secret", encrypted);
            Assert.Equal("secret", service.Decrypt(encrypted, known.ToUpperInvariant()));
            Assert.Throws<DaldevelCryptoException>(() => service.Decrypt(encrypted, unknown));

            Assert.NotNull(service.AddOnName(known));
            Assert.Null(service.AddOnName(unknown));
            // An add-on entry counts as missing when its sub-type is an ID that AddOnName does not
            // know.
            Assert.False(service.IsMissingAddOn(engine, new Connection { ConnectionType = ConnectionType.AddOn, ConnectionSubType = known }));
            Assert.True(service.IsMissingAddOn(engine, new Connection { ConnectionType = ConnectionType.AddOn, ConnectionSubType = unknown }));
        }

        [Fact]
        public void CyberArkAimServiceGetsTheAccountAndReportsAnUnknownObject()
        {
            ServiceContainer.Register<ICyberArkAimService>(new CyberArkAimService());
            var service = ServiceContainer.Resolve<ICyberArkAimService>();
            var accounts = Path.Combine(folder, "aim.xml");
            // The file is XML, so "&amp;" in the content attribute reaches the service as a single
            // "&", which the password assertion expects.
            File.WriteAllText(accounts, "<accounts><account appId=\"RDM\" safe=\"Servers\" folder=\"Root\" object=\"srv 01\" userName=\"admin\" address=\"srv01\" content=\"p&amp;ss\" /></accounts>");
            var engine = OpenEngine();

            using (var server = new AimServer(accounts))
            {
                var parameters = new CyberArkAimParameter { Address = server.Address, AppID = "RDM", Safe = "Servers", Folder = "Root", Object = "srv 01" };
                // The object name contains a space and still matches; the result carries the
                // account's password, user name and address.
                var password = service.GetPassword(engine, parameters);
                Assert.Equal(("p&ss", "admin", "srv01"), (password.Password, password.UserName, password.Address));

                parameters.Object = "srv02";
                // An object name with no account makes GetPassword throw, and the message names
                // the object.
                var error = Assert.Throws<InvalidOperationException>(() => service.GetPassword(engine, parameters));
                Assert.Contains("srv02", error.Message);
            }
        }
    }
}
