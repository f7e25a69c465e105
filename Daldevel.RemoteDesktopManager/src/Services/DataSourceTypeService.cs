/*
 * Gives instance access to the static DataSourceTypeManager. The type list is read from the
 * manager on each access, and each RegisterDataSource call is passed to it directly.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataSourceTypeService : IDataSourceTypeService
    {
        public BaseConnectionDataSource[] DataSourceTypes => DataSourceTypeManager.DataSourceTypes;
        public string ServiceName => "DataSourceTypeService";

        public void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            DataSourceTypeManager.RegisterDataSource(dataSource);
        }
    }
}
