using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// Answers the dialogs that open next, in order: each answer fills one and responds. It
        /// gives up when no dialog opens for 5 s.
        /// </summary>
        public static void Answer(params Action<Gtk.Dialog>[] answers)
        {
            var queue = new Queue<Action<Gtk.Dialog>>(answers);
            var idle = 0;
            GLib.Timeout.Add(20, () =>
            {
                var dialog = Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().FirstOrDefault(d => d.Visible);
                if (dialog != null)
                {
                    idle = 0;
                    queue.Dequeue()(dialog);
                }

                return queue.Count > 0 && ++idle < 250;
            });
        }
    }
}
