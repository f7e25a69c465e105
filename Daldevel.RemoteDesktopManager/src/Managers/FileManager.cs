/*
 * Every folder path comes from LocalApplicationDirectory, which reads the environment variable on
 * each access and creates the folder each time. TempDirectory and DefaultTypeTemplateDirectory
 * build on it through EnsureDirectory, so each getter returns a folder that exists. Changing the
 * variable while running moves the paths returned afterwards.
 */
using System;
using System.IO;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The application's folders, all under one application folder. The environment variable
    /// DALDEVEL_RDM_APPLICATION_DIRECTORY moves that folder, so tests and the example can use a
    /// temporary one.
    /// </summary>
    public static class FileManager
    {
        public const string ApplicationDirectoryVariable = "DALDEVEL_RDM_APPLICATION_DIRECTORY";

        public static string LocalApplicationDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(ApplicationDirectoryVariable);
                // An empty value counts the same as an unset one.
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Daldevel", "RemoteDesktopManager");
                }

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string TempDirectory => EnsureDirectory("Temp");

        public static string DefaultTypeTemplateDirectory => EnsureDirectory("DefaultTemplates");

        /// <summary>
        /// GetEntryAssembly can be null in some hosts, so the assembly holding this code is used
        /// instead.
        /// </summary>
        public static string ExecutablePath => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;

        private static string EnsureDirectory(string name)
        {
            var path = Path.Combine(LocalApplicationDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
