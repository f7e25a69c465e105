namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ActionManager
    {
        /// <summary>
        /// Reloads the current engine's shared templates from its data source, so the lists show
        /// changes made elsewhere. Nothing happens when no data source is open.
        /// </summary>
        public static void RefreshTemplates()
        {
            EngineCurrencyManager.DataSourceEngine?.RefreshTemplates();
        }
    }
}
