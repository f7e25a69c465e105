using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldevel.RemoteDesktopManager.Tests
{
    /// <summary>
    /// Points the application folder at a new temporary folder and drops the loaded options, so
    /// each test starts from nothing and no run touches the real folder.
    /// </summary>
    public static class TestEnvironment
    {
        public static string Reset()
        {
            var folder = Path.Combine(Path.GetTempPath(), "daldevel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable(FileManager.ApplicationDirectoryVariable, folder);
            OptionManager.Reload();
            PolicyManager.Policy = null;
            DataSourceManager.Reload();
            return folder;
        }
    }
}
