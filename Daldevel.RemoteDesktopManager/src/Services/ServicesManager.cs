/*
 * Gives internal code static access to the terminal script service by asking ServiceContainer on
 * each read rather than holding a reference.
 */
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Services
{
    internal static class ServicesManager
    {
        public static ITerminalScriptService TerminalScriptService
        {
            get
            {
                return ServiceContainer.Resolve<ITerminalScriptService>();
            }
        }
    }
}
