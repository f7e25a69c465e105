using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The configured data sources, kept in DataSources.xml in the application folder, and the
    /// opening of one: its engine becomes the current one, announced by DataSourceChanging and
    /// DataSourceChanged unless DisableDataSourceChanged is set.
    /// </summary>
    public static class DataSourceManager
    {
        private static DataSourceConfiguration configuration;

        public static event IDataSourceService.DataSourceChangedEventHandler DataSourceChanged;

        public static event IDataSourceService.DataSourceChangingEventHandler DataSourceChanging;

        public static BaseConnectionDataSource CurrentUIDataSource => ConnectionManager.DataSource;

        public static BaseConnectionDataSource[] DataSources => Configuration.DataSources;

        /// <summary>
        /// The data sources whose version mismatch has been told to the user already.
        /// </summary>
        public static List<Guid> DatasourceVersionMismatchIdList { get; set; } = new List<Guid>();

        public static bool DisableDataSourceChanged { get; set; }

        public static BaseConnectionDataSource FirstDataSource => DataSources.FirstOrDefault();

        public static bool HasDataSources => DataSources.Length > 0;

        public static bool IsAdvancedDataSource => CurrentType == DataSourceType.SQLServer || CurrentType == DataSourceType.DVLS;

        public static bool IsDvls => CurrentType == DataSourceType.DVLS;

        public static bool IsHub => CurrentType == DataSourceType.HubClient || CurrentType == DataSourceType.HubFrontend || CurrentType == DataSourceType.HubPersonal;

        public static bool IsHubPersonal => ConnectionManager.DataSource?.IsHubPersonal == true;

        /// <summary>
        /// A temporary data source is opened without being added to the configured ones or
        /// becoming the default.
        /// </summary>
        public static bool IsTemporaryDatasource { get; set; }

        /// <summary>
        /// Keeps Tick from logging the current data source on again.
        /// </summary>
        public static bool StayDisconnected { get; set; }

        public static DataSourceUserSettings UserSettings => ConnectionManager.DataSource?.Context.UserSettings;

        private static DataSourceType? CurrentType => ConnectionManager.DataSource?.DataSourceType;

        private static string ConfigurationFileName => Path.Combine(FileManager.LocalApplicationDirectory, "DataSources.xml");

        private static XmlSerializer configurationSerializer;
        private static int configurationSerializerTypeCount;

        /// <summary>
        /// Built again only when a data source type was registered since: a serializer made with
        /// extra types is not cached by the framework, and each one generates an assembly.
        /// </summary>
        private static XmlSerializer ConfigurationSerializer
        {
            get
            {
                var types = DataSourceTypeManager.DataSourceTypes;
                if (configurationSerializer == null || configurationSerializerTypeCount != types.Length)
                {
                    configurationSerializer = new XmlSerializer(typeof(DataSourceConfiguration), types.Select(t => t.GetType()).ToArray());
                    configurationSerializerTypeCount = types.Length;
                }

                return configurationSerializer;
            }
        }

        private static DataSourceConfiguration Configuration
        {
            get
            {
                if (configuration == null)
                {
                    if (File.Exists(ConfigurationFileName))
                    {
                        using (var stream = File.OpenRead(ConfigurationFileName))
                        {
                            configuration = (DataSourceConfiguration)ConfigurationSerializer.Deserialize(stream);
                        }
                    }
                    else
                    {
                        configuration = new DataSourceConfiguration();
                    }
                }

                return configuration;
            }
        }

        /// <summary>
        /// Forces the installation's policies onto the settings; true when one changed a value.
        /// With isLoadDataSourceSettings, the settings become the engine's (the current one when
        /// engine is null).
        /// </summary>
        public static bool ApplyPolicies(ConnectionEngine engine, DataSourceSettings dataSourceSettings, bool isLoadDataSourceSettings = false)
        {
            var policy = PolicyManager.Policy;
            var changed = false;

            if (policy.AutoLockOnClose != DefaultBoolean.Default && dataSourceSettings.AutoLockOnClose != policy.AutoLockOnClose)
            {
                dataSourceSettings.AutoLockOnClose = policy.AutoLockOnClose;
                changed = true;
            }

            if (policy.DisableLocalTemplates && dataSourceSettings.AllowLocalTemplates)
            {
                dataSourceSettings.AllowLocalTemplates = false;
                changed = true;
            }

            if (policy.DisableSharedTemplates && dataSourceSettings.AllowSharedTemplates)
            {
                dataSourceSettings.AllowSharedTemplates = false;
                changed = true;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, false);
            if (isLoadDataSourceSettings && engine != null)
            {
                engine.Context.DataSourceSettings = dataSourceSettings;
            }

            return changed;
        }

        public static bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            return dataSource != null && !PolicyManager.Policy.DisableSaveDataSourcePassword;
        }

        public static DataSourceSettings CreateNewDataSourceSettings()
        {
            var settings = new DataSourceSettings();
            ApplyPolicies(null, settings);
            return settings;
        }

        public static BaseConnectionDataSource FindDataSource(string id)
        {
            return Guid.TryParse(id, out var guid) ? FindDataSource(guid, false) : null;
        }

        /// <summary>
        /// With defaultWhenNotFound, an unknown ID gives the default data source instead of null.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(Guid id, bool defaultWhenNotFound)
        {
            return DataSources.FirstOrDefault(d => d.ID == id) ?? (defaultWhenNotFound ? GetDefaultDataSource() : null);
        }

        public static BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            return DataSources.FirstOrDefault(d => !string.IsNullOrEmpty(dataSourceID) && string.Equals(d.DataSourceID, dataSourceID, StringComparison.OrdinalIgnoreCase));
        }

        public static BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            return DataSources.FirstOrDefault(d => !string.IsNullOrEmpty(dbid) && string.Equals(d.DBID, dbid, StringComparison.OrdinalIgnoreCase));
        }

        public static string FindDataSourceIDByDBID(string dbid)
        {
            return FindDataSourceByDBID(dbid)?.DataSourceID;
        }

        /// <summary>
        /// Takes the data source's ID or its DataSourceID.
        /// </summary>
        public static DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return (FindDataSource(dataSourceId) ?? FindDataSourceByDataSourceID(dataSourceId))?.PowerShellCredentials;
        }

        /// <summary>
        /// The data source opened last, else the first configured one; with none configured, a
        /// local data source is created and configured.
        /// </summary>
        public static BaseConnectionDataSource GetDefaultDataSource()
        {
            var dataSource = FindDataSource(Configuration.DefaultDataSourceID, false) ?? FirstDataSource;
            if (dataSource == null)
            {
                dataSource = new LocalDataSource
                {
                    Name = BusinessResources.LocalDataSource,
                    DataSourceID = Guid.NewGuid().ToString(),
                    DBID = Guid.NewGuid().ToString()
                };
                Configuration.DataSources = new[] { dataSource };
                Configuration.DefaultDataSourceID = dataSource.ID;
                SaveConfiguration();
            }

            return dataSource;
        }

        /// <summary>
        /// Logs the data source on and makes its engine the current one, unless a DataSourceChanging
        /// handler refuses. A data source that is not temporary is configured and becomes the
        /// default.
        /// </summary>
        public static bool OpenDataSource(BaseConnectionDataSource dataSource)
        {
            if (!InvokeDataSourceChanging(ConnectionManager.DataSource, dataSource))
            {
                return false;
            }

            if (!dataSource.IsLogged)
            {
                dataSource.Logon();
            }

            var engine = new ConnectionEngine(dataSource);
            ApplyPolicies(engine, engine.DataSourceSettings, true);
            EngineCurrencyManager.DataSourceEngine = engine;

            if (!IsTemporaryDatasource)
            {
                if (!DataSources.Contains(dataSource))
                {
                    Configuration.DataSources = DataSources.Concat(new[] { dataSource }).ToArray();
                }

                Configuration.DefaultDataSourceID = dataSource.ID;
                SaveConfiguration();
            }

            InvokeDataSourceChanged(dataSource);
            return true;
        }

        public static void InvokeDataSourceChanged(BaseConnectionDataSource dataSource)
        {
            if (!DisableDataSourceChanged)
            {
                DataSourceChanged?.Invoke(dataSource);
            }
        }

        /// <summary>
        /// False as soon as one handler refuses the change; true when all accept, when there is
        /// none, or when DisableDataSourceChanged is set.
        /// </summary>
        public static bool InvokeDataSourceChanging(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource)
        {
            if (DisableDataSourceChanged || DataSourceChanging == null)
            {
                return true;
            }

            foreach (IDataSourceService.DataSourceChangingEventHandler handler in DataSourceChanging.GetInvocationList())
            {
                if (!handler(currentDataSource, newDataSource))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsDataSourceOnline(BaseConnectionDataSource newDataSource)
        {
            return newDataSource != null && newDataSource.IsOnline;
        }

        /// <summary>
        /// The local file kinds (XML, SQLite) are the free ones; every other kind is enterprise.
        /// A null engine is the current one.
        /// </summary>
        public static bool IsEnterpriseDataSource(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, false);
            var type = engine?.DataSource?.DataSourceType;
            return type != null && type != DataSourceType.Xml && type != DataSourceType.SQLite;
        }

        public static void ProcessDataSourceSystemMessage(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (!string.IsNullOrEmpty(engine.DataSourceSettings.SystemMessage))
            {
                UIService.ShowMessage(engine.DataSourceSettings.SystemMessage);
            }
        }

        /// <summary>
        /// Applies the policies onto the engine's settings; the migration brings the local files of
        /// the user's own accounts in line with the data source.
        /// </summary>
        public static void ProcessDataSourceSettingsPolicies(ConnectionEngine engine, bool doMyAccountSettingsMigration)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            ApplyPolicies(engine, engine.DataSourceSettings, true);

            if (doMyAccountSettingsMigration)
            {
                TemplateManager.UpdateLocalMyCredentials(engine);
            }
        }

        /// <summary>
        /// Tells the user once per data source that it cannot be used by this version.
        /// </summary>
        public static void PromptVersionMismatchMessage(Guid dataSourceId)
        {
            if (DatasourceVersionMismatchIdList.Contains(dataSourceId))
            {
                return;
            }

            DatasourceVersionMismatchIdList.Add(dataSourceId);
            var name = FindDataSource(dataSourceId, false)?.Name ?? dataSourceId.ToString();
            UIService.ShowMessage(string.Format(MsgResources.DataSourceXWasSavedByANewerVersion, name));
        }

        public static void SaveDataSourceSettings(ConnectionEngine engine, DataSourceSettings newDataSourceSettings)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            ApplyPolicies(engine, newDataSourceSettings, true);
            engine.DataSource.SaveDataSourceSettings(newDataSourceSettings);
        }

        public static void SaveUserSettings(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource.SaveUserSettings(engine.Context.UserSettings);
        }

        /// <summary>
        /// Opens the default data source.
        /// </summary>
        public static void SelectDataSource()
        {
            OpenDataSource(GetDefaultDataSource());
        }

        /// <summary>
        /// Logs the current data source on again when it was logged off and can be reached,
        /// unless StayDisconnected is set.
        /// </summary>
        public static void Tick()
        {
            var dataSource = ConnectionManager.DataSource;
            if (dataSource != null && !dataSource.IsLogged && !StayDisconnected && IsDataSourceOnline(dataSource))
            {
                dataSource.Logon();
            }
        }

        /// <summary>
        /// False, after telling the user, when the data was written by a newer version.
        /// </summary>
        public static bool UpgradeDatabase(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (engine.DataSource.UpgradeDatabase())
            {
                return true;
            }

            PromptVersionMismatchMessage(engine.DataSource.ID);
            return false;
        }

        /// <summary>
        /// Drops the loaded data sources, the current engine and the run-time flags, so the next use
        /// reads the file again.
        /// </summary>
        public static void Reload()
        {
            configuration = null;
            EngineCurrencyManager.DataSourceEngine = null;
            DisableDataSourceChanged = false;
            IsTemporaryDatasource = false;
            StayDisconnected = false;
            DatasourceVersionMismatchIdList = new List<Guid>();
        }

        private static void SaveConfiguration()
        {
            using (var stream = File.Create(ConfigurationFileName))
            {
                ConfigurationSerializer.Serialize(stream, Configuration);
            }
        }
    }
}
