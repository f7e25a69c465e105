namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LockManager
    {
        /// <summary>
        /// Logs off the engine's data source (the current one when engine is null).
        /// </summary>
        public static void DisconnectDataSource(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, false);
            if (engine?.DataSource.IsLogged == true)
            {
                engine.DataSource.Logoff();
            }
        }
    }
}
