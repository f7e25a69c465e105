using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Who is logged on a data source, with which role, and the data source's settings.
    /// </summary>
    public class DataSourceContext
    {
        public User User { get; set; } = new User();

        public Role Role { get; set; } = new Role();

        public bool IsAdministrator { get; set; } = true;

        public string UserInfoID { get; set; }

        public DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();

        public DataSourceUserSettings UserSettings { get; set; } = new DataSourceUserSettings();
    }
}
