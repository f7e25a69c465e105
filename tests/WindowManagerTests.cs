using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class WindowManagerTests
    {
        [Fact]
        public void FindsFocusesAndTypesIntoAWindow()
        {
            // The ready file sits in the folder returned by TestEnvironment.Reset, and openbox
            // creates it through its startup command once it is running.
            var ready = Path.Combine(TestEnvironment.Reset(), "openbox-ready");

            // windowactivate needs a window manager beside Xvfb.
            using var openbox = Process.Start(new ProcessStartInfo("openbox", $"--sm-disable --startup \"touch {ready}\"") { UseShellExecute = false });
            try
            {
                Gtk.Application.Init();
                // The quote characters and a fresh GUID give a title that no other window has and
                // that contains quotes.
                var title = "Entry \"quoted\" " + Guid.NewGuid().ToString("N");
                var window = new Gtk.Window(title);
                var entry = new Gtk.Entry();
                var controlReturn = false;
                // ConnectBefore runs this handler before the entry's own key handling, so
                // Ctrl+Return is seen even if the entry consumes it.
                entry.KeyPressEvent += [GLib.ConnectBefore] (o, a) =>
                    controlReturn |= a.Event.Key == Gdk.Key.Return && a.Event.State.HasFlag(Gdk.ModifierType.ControlMask);
                window.Add(entry);
                window.ShowAll();
                Pump(() => File.Exists(ready));

                Assert.True(WindowManager.IsSupported());
                var ids = new int[0];
                // The window may not be mapped yet, so the search is repeated until it returns at
                // least one id.
                Pump(() => (ids = WindowManager.FindWindowsByTitle(title)).Any());
                Assert.DoesNotContain(0, ids);
                // A new GUID matches no window, so the search must return an empty result.
                Assert.Empty(WindowManager.FindWindowsByTitle(Guid.NewGuid().ToString("N")));

                WindowManager.FocusWindow(ids[0]);
                Pump(() => window.HasToplevelFocus);
                Assert.True(window.HasToplevelFocus);

                WindowManager.SendText("Ab \"c\"!");
                Pump(() => entry.Text == "Ab \"c\"!");
                Assert.Equal("Ab \"c\"!", entry.Text);

                WindowManager.SendKey(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.RETURN });
                Pump(() => controlReturn);
                Assert.True(controlReturn);
                window.Destroy();
            }
            finally
            {
                // The window manager is stopped even when an assertion fails, and the test waits
                // for it to exit.
                openbox.Kill();
                openbox.WaitForExit();
            }
        }

        [Fact]
        public void IsNotSupportedWithoutXdotoolOnPath()
        {
            var folder = TestEnvironment.Reset();
            // A file of that name that is not executable is no command.
            File.WriteAllText(Path.Combine(folder, "xdotool"), string.Empty);
            var path = Environment.GetEnvironmentVariable("PATH");
            // With only this folder on PATH, the one xdotool that can be found is the empty file.
            Environment.SetEnvironmentVariable("PATH", folder);
            try
            {
                Assert.False(WindowManager.IsSupported());
            }
            finally
            {
                // The real PATH is restored for the tests that follow.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Runs the GTK events until the condition holds, five seconds at most.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // A timeout does not throw, so each caller asserts its condition afterwards.
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                while (Gtk.Application.EventsPending())
                {
                    Gtk.Application.RunIteration();
                }

                // The 20 ms pause keeps the loop from spinning while X events arrive.
                Thread.Sleep(20);
            }
        }
    }
}
