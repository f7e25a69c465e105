using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The content of the file where DataSourceManager keeps the configured data sources.
    /// </summary>
    [Serializable]
    public class DataSourceConfiguration
    {
        /// <summary>
        /// The data source opened last, which GetDefaultDataSource gives.
        /// </summary>
        public Guid DefaultDataSourceID { get; set; }

        public BaseConnectionDataSource[] DataSources { get; set; } = new BaseConnectionDataSource[0];
    }
}
