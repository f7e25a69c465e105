using System;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds the engine of the data source that is open now.
    /// </summary>
    public static class EngineCurrencyManager
    {
        public static ConnectionEngine DataSourceEngine { get; set; }

        /// <summary>
        /// A null engine becomes the current one. When there is none either, throwWhenNone throws,
        /// otherwise the engine stays null.
        /// </summary>
        public static void AssertNotNull(ref ConnectionEngine engine, bool throwWhenNone)
        {
            if (engine == null)
            {
                engine = DataSourceEngine;
            }

            if (engine == null && throwWhenNone)
            {
                throw new InvalidOperationException(MsgResources.NoDataSourceIsOpen);
            }
        }
    }
}
