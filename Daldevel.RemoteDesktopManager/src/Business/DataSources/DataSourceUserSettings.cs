using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The settings that the data source keeps for its user.
    /// </summary>
    [Serializable]
    public class DataSourceUserSettings
    {
    }
}
