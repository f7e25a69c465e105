namespace Daldevel.RemoteDesktopManager.Business
{
    public class OpenSessionComment { }
    public class SearchItemParameters { }
    public enum SearchItemType { }
    public class SearchDescriptor { }
    public class DataEntryTemplate { }
    public class CredentialResolveParameters { }
    public class MandatoryPropertyEntity { }
    public class CyberArkAimPassword { }
    public class CyberArkAimParameter { }
    public class CredentialMyPrivilegedAccountResolver { }
    public class CredentialMyPersonalCredentialResolver { }
    public class ConnectionCustomAction { }
}
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class DataSourceUserSettings { }
    public class DataSourcePowerShellCredentials { }
}
namespace Daldevel.RemoteDesktopManager.Kernel
{
    public class DisplayMonitor { }
    public static class ScreenHelperService { }
}
namespace Daldevel.RemoteDesktopManager.Core
{
    public interface IScreen { }
}
namespace Daldevel.RemoteDesktopManager.UI
{
    public static class ImageResources { }
}
namespace Daldevel.Cryptography
{
    public static class Managed { }
}
namespace Services.Helpers
{
    public static class TerminalHelper { }
}
namespace Client.RPC
{
    public static class RDMCommunicator { }
}
namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    public static class ImportExportHelper { }
}
