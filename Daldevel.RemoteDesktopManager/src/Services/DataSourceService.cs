/*
 * Presents the static DataSourceManager as an instance service. Events, properties and methods
 * forward to the manager, so every instance reads and writes the same process-wide data-source
 * state. Setters such as DisableDataSourceChanged, IsTemporaryDatasource or StayDisconnected
 * therefore change behaviour for all callers, not only the holder of this instance. The one
 * auto-property is the only value kept per instance.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataSourceService : IDataSourceService
    {
        /// <summary>
        /// The custom add and remove accessors attach the handler to the manager's static event. A
        /// static event keeps a reference to each handler, so the handler's target stays reachable
        /// until it is removed with the same delegate, even after this service instance is gone.
        /// </summary>
        public event IDataSourceService.DataSourceChangedEventHandler DataSourceChanged
        {
            add => DataSourceManager.DataSourceChanged += value;
            remove => DataSourceManager.DataSourceChanged -= value;
        }

        /// <summary>
        /// Uses the same forwarding pattern as DataSourceChanged, with the same rule that handlers
        /// stay attached to the manager until they are removed.
        /// </summary>
        public event IDataSourceService.DataSourceChangingEventHandler DataSourceChanging
        {
            add => DataSourceManager.DataSourceChanging += value;
            remove => DataSourceManager.DataSourceChanging -= value;
        }

        public BaseConnectionDataSource CurrentUIDataSource => DataSourceManager.CurrentUIDataSource;

        /// <summary>
        /// Stored on this instance rather than on the manager, so a value set through one
        /// DataSourceService instance is not seen through another.
        /// </summary>
        public bool ChangingDataSourceFromSave_RDMW16784 { get; set; }

        public BaseConnectionDataSource[] DataSources => DataSourceManager.DataSources;
        /// <summary>
        /// The setter passes the given list, or null, to the manager's property. Whatever it
        /// assigns is what every other caller then reads through the getter.
        /// </summary>
        public List<Guid> DatasourceVersionMismatchIdList { get => DataSourceManager.DatasourceVersionMismatchIdList; set => DataSourceManager.DatasourceVersionMismatchIdList = value; }


        /// <summary>
        /// Writes to the manager's shared flag, so setting it here affects DataSourceChanged
        /// handling for all users of the manager.
        /// </summary>
        public bool DisableDataSourceChanged
        {
            get => DataSourceManager.DisableDataSourceChanged;
            set => DataSourceManager.DisableDataSourceChanged = value;
        }

        public BaseConnectionDataSource FirstDataSource => DataSourceManager.FirstDataSource;
        public bool HasDataSources => DataSourceManager.HasDataSources;
        public bool IsAdvancedDataSource => DataSourceManager.IsAdvancedDataSource;
        public bool IsDvls => DataSourceManager.IsDvls;
        public bool IsHub => DataSourceManager.IsHub;
        public bool IsHubPersonal => DataSourceManager.IsHubPersonal;

        public bool IsTemporaryDatasource
        {
            get => DataSourceManager.IsTemporaryDatasource;
            set => DataSourceManager.IsTemporaryDatasource = value;
        }

        /// <summary>
        /// Shared manager flag; a value set here is seen by every caller that reads
        /// StayDisconnected.
        /// </summary>
        public bool StayDisconnected
        {
            get => DataSourceManager.StayDisconnected;
            set => DataSourceManager.StayDisconnected = value;
        }

        public string ServiceName => "DataSourceService";
        public DataSourceUserSettings UserSettings => DataSourceManager.UserSettings;

        public bool ApplyPolicies(ConnectionEngine engine, DataSourceSettings dataSourceSettings,
            bool isLoadDataSourceSettings = false)
        {
            return DataSourceManager.ApplyPolicies(engine, dataSourceSettings, isLoadDataSourceSettings);
        }

        public bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            return DataSourceManager.CanSaveDataSourcePassword(dataSource);
        }

        public DataSourceSettings CreateNewDataSourceSettings()
        {
            return DataSourceManager.CreateNewDataSourceSettings();
        }

        public BaseConnectionDataSource FindDataSource(string id)
        {
            return DataSourceManager.FindDataSource(id);
        }

        /// <summary>
        /// Unlike the string overload, this one supplies a fixed false as the manager's second
        /// argument, so callers of the Guid overload cannot choose that value.
        /// </summary>
        public BaseConnectionDataSource FindDataSource(Guid id)
        {
            return DataSourceManager.FindDataSource(id, false);
        }

        /// <summary>
        /// The three lookups below take different keys: a data source ID, a DBID returning the data
        /// source, and a DBID returning only its ID string.
        /// </summary>
        public BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            return DataSourceManager.FindDataSourceByDataSourceID(dataSourceID);
        }

        public BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceByDBID(dbid);
        }

        public string FindDataSourceIDByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceIDByDBID(dbid);
        }

        public DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return DataSourceManager.FindPowerShellCredentials(dataSourceId);
        }

        public BaseConnectionDataSource GetDefaultDataSource()
        {
            return DataSourceManager.GetDefaultDataSource();
        }

        public void InvokeDataSourceChanged(BaseConnectionDataSource dataSource)
        {
            DataSourceManager.InvokeDataSourceChanged(dataSource);
        }

        /// <summary>
        /// Returns the manager's bool result unchanged.
        /// </summary>
        public bool InvokeDataSourceChanging(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.InvokeDataSourceChanging(currentDataSource, newDataSource);
        }

        public bool IsDataSourceOnline(BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.IsDataSourceOnline(newDataSource);
        }

        public bool IsEnterpriseDataSource(ConnectionEngine engine)
        {
            return DataSourceManager.IsEnterpriseDataSource(engine);
        }

        public void ProcessDataSourceSystemMessage(ConnectionEngine engine)
        {
            DataSourceManager.ProcessDataSourceSystemMessage(engine);
        }

        public void ProcessDataSourceSettingsPolicies(ConnectionEngine engine, bool doMyAccountSettingsMigration)
        {
            DataSourceManager.ProcessDataSourceSettingsPolicies(engine, doMyAccountSettingsMigration);
        }

        public void PromptVersionMismatchMessage(Guid dataSourceId)
        {
            DataSourceManager.PromptVersionMismatchMessage(dataSourceId);
        }

        public void SaveDataSourceSettings(ConnectionEngine engine, DataSourceSettings newDataSourceSettings)
        {
            DataSourceManager.SaveDataSourceSettings(engine, newDataSourceSettings);
        }

        public void SaveUserSettings(ConnectionEngine engine)
        {
            DataSourceManager.SaveUserSettings(engine);
        }

        public void SelectDataSource()
        {
            DataSourceManager.SelectDataSource();
        }

        /// <summary>
        /// Does no scheduling of its own; the manager's Tick runs only when some caller invokes
        /// this method.
        /// </summary>
        public void Tick()
        {
            DataSourceManager.Tick();
        }

        /// <summary>
        /// Returns the manager's bool result for the upgrade unchanged.
        /// </summary>
        public bool UpgradeDatabase(ConnectionEngine engine)
        {
            return DataSourceManager.UpgradeDatabase(engine);
        }
    }
}
