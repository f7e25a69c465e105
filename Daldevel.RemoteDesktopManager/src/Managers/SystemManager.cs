using System;
using System.Diagnostics;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SystemManager
    {
        /// <summary>
        /// The process's working set in megabytes.
        /// </summary>
        public static long CurrentMemoryUsage
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.WorkingSet64 / (1024 * 1024);
                }
            }
        }

        public static Version AssemblyVersion => typeof(SystemManager).Assembly.GetName().Version;

        public static string AssemblyExecutingLocation => Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Set by the DALDEVEL_DEVELOPMENT environment variable.
        /// </summary>
        public static bool IsDevelopmentComputer => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DALDEVEL_DEVELOPMENT"));

        /// <summary>
        /// False when the DALDEVEL_OFFLINE environment variable is set.
        /// </summary>
        public static bool AllowInternetAccess => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DALDEVEL_OFFLINE"));
    }
}
