/*
 * Forwards a display monitor to ScreenHelperService to get the destination screen.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager
{
	internal static class ScreenHelper
	{
		internal static Core.IScreen GetDestinationScreen(DisplayMonitor displayMonitor)
		{
			return ScreenHelperService.GetDestinationScreen(displayMonitor);
		}
	}
}
