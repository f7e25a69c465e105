namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The monitor a window goes to.
    /// </summary>
    public enum DisplayMonitor
    {
        Primary,
        Secondary,
        Current,
        Monitor1,
        Monitor2,
        Monitor3,
        Monitor4
    }
}
