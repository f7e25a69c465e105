namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Key codes with their Windows virtual-key values.
    /// </summary>
    public enum VirtualKeyCode
    {
        TAB = 0x09,
        RETURN = 0x0D,
        CONTROL = 0x11,
        MENU = 0x12,
        DELETE = 0x2E
    }
}
