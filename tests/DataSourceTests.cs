/*
 * Tests DataSourceService against the static DataSourceManager, ConnectionManager, PolicyManager
 * and TemplateManager: finding the default data source after a reload, change events and refusals,
 * policies forced onto settings, flags by data source type, and password history of templates.
 * xUnit builds a new instance for each test, so the constructor's reset runs before every test;
 * the service is new each time but the managers it works through are shared, which is why handlers
 * are removed in finally blocks.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class DataSourceTests
    {
        private readonly DataSourceService service = new DataSourceService();

        public DataSourceTests()
        {
            TestEnvironment.Reset();
        }

        /// <summary>
        /// Lets a test pick any DataSourceType while keeping the local data source's behavior.
        /// </summary>
        internal class TypedDataSource : LocalDataSource
        {
            public DataSourceType Type { get; set; }

            public override DataSourceType DataSourceType => Type;
        }

        [Fact]
        public void DefaultDataSourceIsFoundByItsIdsAndKeepsItsSettingsAfterReload()
        {
            var dataSource = service.GetDefaultDataSource();
            Assert.True(DataSourceManager.OpenDataSource(dataSource));
            Assert.Same(dataSource, service.CurrentUIDataSource);
            var settings = service.CreateNewDataSourceSettings();
            settings.SystemMessage = "kept";
            // A null data source saves the settings for the current one.
            service.SaveDataSourceSettings(null, settings);

            DataSourceManager.Reload();

            var found = service.FindDataSource(dataSource.ID);
            Assert.NotNull(found);
            // After the reload a new object stands for the same data source; lookups by ID, its
            // string form, DataSourceID and DBID must all return that one instance.
            Assert.NotSame(dataSource, found);
            Assert.Same(found, service.FindDataSource(dataSource.ID.ToString()));
            Assert.Same(found, service.FindDataSourceByDataSourceID(dataSource.DataSourceID));
            Assert.Same(found, service.FindDataSourceByDBID(dataSource.DBID));
            Assert.Same(found, service.GetDefaultDataSource());
            service.SelectDataSource();
            Assert.Same(found, ConnectionManager.DataSource);
            Assert.Equal("kept", ConnectionManager.DataSourceSettings.SystemMessage);
        }

        [Fact]
        public void OpeningAnnouncesTheChangeUnlessDisabled()
        {
            var changing = new List<BaseConnectionDataSource>();
            var changed = new List<BaseConnectionDataSource>();
            // Records current and next for each announced change; returning true allows it.
            IDataSourceService.DataSourceChangingEventHandler onChanging = (current, next) => { changing.Add(current); changing.Add(next); return true; };
            IDataSourceService.DataSourceChangedEventHandler onChanged = changed.Add;
            service.DataSourceChanging += onChanging;
            service.DataSourceChanged += onChanged;
            try
            {
                var first = service.GetDefaultDataSource();
                DataSourceManager.OpenDataSource(first);
                service.DisableDataSourceChanged = true;
                var second = new LocalDataSource { FileName = "Second.xml" };
                Assert.True(DataSourceManager.OpenDataSource(second));

                // Only the first opening is announced, with no current data source; once disabled,
                // the second opening raises neither event yet still becomes current.
                Assert.Equal(new BaseConnectionDataSource[] { null, first }, changing);
                Assert.Equal(new[] { first }, changed);
                Assert.Same(second, ConnectionManager.DataSource);
            }
            finally
            {
                service.DataSourceChanging -= onChanging;
                service.DataSourceChanged -= onChanged;
            }
        }

        [Fact]
        public void RefusedChangeKeepsTheCurrentDataSource()
        {
            var first = service.GetDefaultDataSource();
            DataSourceManager.OpenDataSource(first);
            // Returning false refuses the change: the open reports false, the current data source
            // stays, and the new one is not added to the list.
            IDataSourceService.DataSourceChangingEventHandler refuse = (current, next) => false;
            service.DataSourceChanging += refuse;
            try
            {
                Assert.False(DataSourceManager.OpenDataSource(new LocalDataSource { FileName = "Second.xml" }));
                Assert.Same(first, ConnectionManager.DataSource);
                Assert.Single(service.DataSources);
            }
            finally
            {
                service.DataSourceChanging -= refuse;
            }
        }

        [Fact]
        public void PoliciesAreForcedOntoTheSettings()
        {
            PolicyManager.Policy = new ApplicationPolicy { AutoLockOnClose = DefaultBoolean.True, DisableSharedTemplates = true };
            var settings = new DataSourceSettings();
            // True means the policy changed something; the second call returns false since the
            // settings already conform, and local templates stay allowed.
            Assert.True(service.ApplyPolicies(null, settings));
            Assert.Equal(DefaultBoolean.True, settings.AutoLockOnClose);
            Assert.False(settings.AllowSharedTemplates);
            Assert.True(settings.AllowLocalTemplates);
            Assert.False(service.ApplyPolicies(null, settings));

            DataSourceManager.OpenDataSource(service.GetDefaultDataSource());
            // Opening a data source forces the policy onto its settings too.
            Assert.Equal(DefaultBoolean.True, ConnectionManager.DataSourceSettings.AutoLockOnClose);
            Assert.False(TemplateManager.IsSharedTemplateSupported(null));
        }

        [Theory]
        [InlineData(DataSourceType.Xml, false, false, false)]
        [InlineData(DataSourceType.SQLite, false, false, false)]
        [InlineData(DataSourceType.SQLServer, true, false, true)]
        [InlineData(DataSourceType.DVLS, true, false, true)]
        [InlineData(DataSourceType.HubClient, true, true, false)]
        [InlineData(DataSourceType.HubPersonal, true, true, false)]
        public void FlagsFollowTheDataSourceType(DataSourceType type, bool enterprise, bool hub, bool advanced)
        {
            // A temporary data source is not added to the list, so HasDataSources stays false for
            // every type.
            service.IsTemporaryDatasource = true;
            DataSourceManager.OpenDataSource(new TypedDataSource { Type = type });

            // Per the rows, SQL Server, DVLS and both hub types are enterprise, only the hub types
            // are hubs, and only SQL Server and DVLS are advanced.
            Assert.Equal(enterprise, service.IsEnterpriseDataSource(null));
            Assert.Equal(hub, service.IsHub);
            Assert.Equal(advanced, service.IsAdvancedDataSource);
            Assert.Equal(type == DataSourceType.DVLS, service.IsDvls);
            Assert.Equal(type == DataSourceType.HubPersonal, service.IsHubPersonal);
            Assert.False(service.HasDataSources);
        }

        [Fact]
        public void ChangedPasswordGoesIntoTheHistory()
        {
            DataSourceManager.OpenDataSource(service.GetDefaultDataSource());
            var engine = EngineCurrencyManager.DataSourceEngine;
            var template = new Connection { Name = "t", HostPassword = "old" };
            TemplateManager.SaveTemplate(engine, template);
            // Changing the password records the old one; the third save, with the password
            // unchanged, must add nothing, leaving one entry with "old".
            template.HostPassword = "new";
            TemplateManager.SaveTemplate(engine, template);
            TemplateManager.SaveTemplate(engine, template);

            var history = Assert.Single(ConnectionManager.DataSource.GetTemplates()).MetaInformation.PasswordHistory;
            Assert.Equal("old", Assert.Single(history).Password);
        }
    }
}
