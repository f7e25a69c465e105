using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The account that PowerShell uses to log on a data source, kept with the data source's
    /// configuration.
    /// </summary>
    [Serializable]
    public class DataSourcePowerShellCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
