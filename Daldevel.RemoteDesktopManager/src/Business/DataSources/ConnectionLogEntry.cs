using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// One line of a data source's connection log.
    /// </summary>
    [Serializable]
    public class ConnectionLogEntry
    {
        public Guid ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string Action { get; set; }

        public string Message { get; set; }

        public string UserName { get; set; }

        public DateTime DateTime { get; set; }
    }
}
