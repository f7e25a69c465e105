namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a new entry keeps when it is added from a host.
    /// </summary>
    public enum AddEntryMode
    {
        None,
        KeepHostCredentials,
        UseTemplateCredentials
    }
}
