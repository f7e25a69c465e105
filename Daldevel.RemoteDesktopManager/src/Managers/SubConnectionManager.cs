namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Sub-connections are entries kept under a parent entry.
    /// </summary>
    public static class SubConnectionManager
    {
        /// <summary>
        /// Sub-connections travel with their parent entry, so every opened data source keeps them;
        /// an engine without a data source has nowhere to keep them.
        /// </summary>
        public static bool IsSupported(ConnectionEngine engine)
        {
            return engine?.DataSource != null;
        }
    }
}
