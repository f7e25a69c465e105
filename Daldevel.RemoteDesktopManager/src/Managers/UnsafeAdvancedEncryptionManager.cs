namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds the master key of the running application; the personal account files are encrypted
    /// with it when one is set.
    /// </summary>
    public static class UnsafeAdvancedEncryptionManager
    {
        public static byte[] Masterkey { get; set; }
    }
}
