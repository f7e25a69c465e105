namespace Daldevel.RemoteDesktopManager.Core
{
    /// <summary>
    /// A monitor of the display.
    /// </summary>
    public interface IScreen
    {
        int Index { get; }

        bool Primary { get; }

        Gdk.Rectangle Bounds { get; }

        /// <summary>
        /// The bounds less the panels and docks.
        /// </summary>
        Gdk.Rectangle WorkingArea { get; }
    }
}
