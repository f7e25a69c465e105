/*
 * Maps a DisplayMonitor choice to a monitor index on GDK's default screen and returns that
 * monitor's geometry and work area as an IScreen. The work area comes from a direct call into the
 * GDK 3 library.
 */
using System.Runtime.InteropServices;
using Daldevel.RemoteDesktopManager.Core;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ScreenHelperService
    {
        [DllImport("libgdk-3.so.0")]
        private static extern void gdk_screen_get_monitor_workarea(System.IntPtr screen, int monitor, out Gdk.Rectangle dest);

        /// <summary>
        /// The monitor of the default screen that the choice names: the secondary is the first
        /// one that is not primary, the current one is under the pointer, and a numbered monitor
        /// that does not exist gives the primary.
        /// </summary>
        public static IScreen GetDestinationScreen(DisplayMonitor displayMonitor)
        {
            var screen = Gdk.Screen.Default;
            var primary = screen.PrimaryMonitor;
            var index = primary;

            switch (displayMonitor)
            {
                case DisplayMonitor.Secondary:
                    // With two or more monitors, primary 0 gives 1 and any other primary gives 0.
                    // With one monitor the primary is kept.
                    index = screen.NMonitors > 1 ? (primary == 0 ? 1 : 0) : primary;
                    break;
                case DisplayMonitor.Current:
                    screen.Display.GetPointer(out int x, out int y);
                    index = screen.GetMonitorAtPoint(x, y);
                    break;
                case DisplayMonitor.Primary:
                    break;
                default:
                    // Monitor1 to Monitor4 become 0 to 3. With two monitors, Monitor3 gives 2,
                    // which is not below 2, so the primary is used.
                    var number = displayMonitor - DisplayMonitor.Monitor1;
                    index = number < screen.NMonitors ? number : primary;
                    break;
            }

            gdk_screen_get_monitor_workarea(screen.Handle, index, out var workArea);
            // Primary is also true when Secondary or Current ended on the primary index.
            return new Screen(index, index == primary, screen.GetMonitorGeometry(index), workArea);
        }

        private sealed class Screen : IScreen
        {
            public Screen(int index, bool primary, Gdk.Rectangle bounds, Gdk.Rectangle workingArea)
            {
                Index = index;
                Primary = primary;
                Bounds = bounds;
                WorkingArea = workingArea;
            }

            public int Index { get; }

            public bool Primary { get; }

            public Gdk.Rectangle Bounds { get; }

            public Gdk.Rectangle WorkingArea { get; }
        }
    }
}
