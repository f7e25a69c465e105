/*
 * Declares the data source service: the list of sources and the current one, lookups by several
 * IDs, change events, settings and policy handling, saving, and database upgrade.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDataSourceService : IService
    {
        /// <summary>
        /// These are the handlers of the two events below; the changing handler gets both the
        /// current and the new source and returns a bool.
        /// </summary>
        delegate void DataSourceChangedEventHandler(BaseConnectionDataSource dataSource);

        delegate bool DataSourceChangingEventHandler(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource);

        event DataSourceChangedEventHandler DataSourceChanged;
        event DataSourceChangingEventHandler DataSourceChanging;
        BaseConnectionDataSource CurrentUIDataSource { get; }
        bool ChangingDataSourceFromSave_RDMW16784 { get; set; }
        BaseConnectionDataSource[] DataSources { get; }
        /// <summary>
        /// This is a settable List, so callers may replace it or change it in place.
        /// </summary>
        List<Guid> DatasourceVersionMismatchIdList { get; set; }
        bool DisableDataSourceChanged { get; set; }
        BaseConnectionDataSource FirstDataSource { get; }
        bool HasDataSources { get; }
        bool IsAdvancedDataSource { get; }
        bool IsDvls { get; }
        bool IsHub { get; }
        bool IsHubPersonal { get; }
        bool IsTemporaryDatasource { get; set; }
        bool StayDisconnected { get; set; }
        DataSourceUserSettings UserSettings { get; }
        bool ApplyPolicies(ConnectionEngine engine, DataSourceSettings dataSourceSettings, bool isLoadDataSourceSettings = false);
        bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource);
        DataSourceSettings CreateNewDataSourceSettings();
        /// <summary>
        /// FindDataSource has a string overload and a Guid overload; a null literal binds to the
        /// string one, because Guid cannot be null.
        /// </summary>
        BaseConnectionDataSource FindDataSource(string id);
        BaseConnectionDataSource FindDataSource(Guid id);
        /// <summary>
        /// The ByDataSourceID and ByDBID lookups take their ID as a string; FindDataSourceIDByDBID
        /// returns only the ID, also as a string.
        /// </summary>
        BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID);
        BaseConnectionDataSource FindDataSourceByDBID(string dbid);
        string FindDataSourceIDByDBID(string dbid);
        DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId);
        BaseConnectionDataSource GetDefaultDataSource();
        void InvokeDataSourceChanged(BaseConnectionDataSource dataSource);
        bool InvokeDataSourceChanging(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource);
        bool IsDataSourceOnline(BaseConnectionDataSource newDataSource);
        bool IsEnterpriseDataSource(ConnectionEngine engine);
        void ProcessDataSourceSystemMessage(ConnectionEngine engine);
        void ProcessDataSourceSettingsPolicies(ConnectionEngine engine, bool doMyAccountSettingsMigration);
        void PromptVersionMismatchMessage(Guid dataSourceId);
        void SaveDataSourceSettings(ConnectionEngine engine, DataSourceSettings newDataSourceSettings);
        void SaveUserSettings(ConnectionEngine engine);
        void SelectDataSource();
        void Tick();
        bool UpgradeDatabase(ConnectionEngine engine);
    }
}
