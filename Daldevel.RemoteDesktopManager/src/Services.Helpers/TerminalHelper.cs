/*
 * Lists the places a command can be run from by scanning the PATH folders for executable files.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Services.Helpers
{
    public static class TerminalHelper
    {
        /// <summary>
        /// The paths of the executable files named <paramref name="command"/> in the PATH folders, in PATH order.
        /// </summary>
        public static string[] GetCommandPaths(string command)
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;

            // Empty entries, as from "a::b" or a trailing separator, are skipped, and Distinct
            // drops a folder listed twice while keeping its first place.
            return path.Split(Path.PathSeparator)
                .Where(folder => folder.Length > 0)
                .Select(folder => Path.Combine(folder, command))
                .Where(IsExecutable)
                .Distinct()
                .ToArray();
        }

        private static bool IsExecutable(string file)
        {
            // File.Exists rules out folders, which access could otherwise pass; access returns 0
            // only when the process may execute the file.
            return File.Exists(file) && access(file, ExecuteAccess) == 0;
        }

        private const int ExecuteAccess = 1;

        [DllImport("libc", SetLastError = true)]
        private static extern int access(string path, int mode);
    }
}
