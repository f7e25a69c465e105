namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// The texts of the user interface.
    /// </summary>
    public static class UIResources
    {
        public const string lblDefaultTemplate = "Default Template";
        public const string lblMB = "MB";
        public const string lblMemoryUsageValue = "{0} {1}";
        public const string lblProceedAndRememberThisDevice = "Proceed and remember this device";
        public const string lblRunningSinceValue = "Running since {0}";
        public const string mnuProceed = "Proceed";
    }
}
