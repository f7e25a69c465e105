namespace Daldevel.RemoteDesktopManager
{
    public enum ApplicationType
    {
        RemoteDesktopManager,
        Agent,
        HubImporter
    }

    /// <summary>
    /// Which application of the family this process is.
    /// </summary>
    public abstract class ApplicationDescriptor
    {
        public abstract string ApplicationName { get; }

        public abstract ApplicationType ApplicationType { get; }
    }
}
