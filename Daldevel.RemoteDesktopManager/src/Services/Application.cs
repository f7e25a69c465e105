using System.Runtime.InteropServices;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class Application
    {
        [DllImport("libgtk-3.so.0")]
        private static extern uint gtk_main_level();

        /// <summary>
        /// Ends the running GTK main loop. The quit runs on the loop's own thread, so any thread
        /// may call this; with no loop running there is nothing to end.
        /// </summary>
        public static void Shutdown()
        {
            if (gtk_main_level() == 0)
            {
                return;
            }

            GLib.Idle.Add(() =>
            {
                if (gtk_main_level() > 0)
                {
                    Gtk.Application.Quit();
                }
                return false;
            });
        }
    }
}
