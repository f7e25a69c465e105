namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry fields an advanced search can look in.
    /// </summary>
    public enum SearchItemType
    {
        Name,
        Group,
        Host,
        UserName,
        Domain,
        Description,
        Keywords,
        ConnectionType
    }
}
