namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the user wrote when asked why an entry is used; it goes to the connection log.
    /// </summary>
    public class OpenSessionComment
    {
        public string Comment { get; set; }
    }
}
