using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of data source the program can open, one instance of each; the local one is
    /// always there.
    /// </summary>
    public static class DataSourceTypeManager
    {
        private static readonly List<BaseConnectionDataSource> dataSourceTypes = new List<BaseConnectionDataSource> { new LocalDataSource() };

        public static BaseConnectionDataSource[] DataSourceTypes => dataSourceTypes.ToArray();

        /// <summary>
        /// Adds the data source's class; a class already registered is kept once.
        /// </summary>
        public static void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSourceTypes.All(t => t.GetType() != dataSource.GetType()))
            {
                dataSourceTypes.Add(dataSource);
            }
        }
    }
}
