/*
 * Runs VNCSession against a live Xvnc server that XvncServer starts, and reads what the session
 * copies into its memory buffer. The tests cover input, clipboard, view-only mode,
 * IsAppleRemoteDesktop display selection with a resize, and a refused connection. The tests in
 * VncSessionTests share one server as a class fixture; the resize test starts its own so the
 * shared desktop stays at 320 x 240. Server state is read by running X tools against the display,
 * and updates arrive asynchronously, so most checks poll through Wait. Utf8StringContainer's
 * unmanaged UTF-8 copy is tested at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.NativeSessions;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    /// <summary>
    /// Debian's Xvnc on 127.0.0.1 at a free port and display, 320 x 240, no authentication.
    /// </summary>
    public sealed class XvncServer : IDisposable
    {
        private readonly Process xvnc;
        private readonly string display;

        /// <summary>
        /// The port is picked when the object is built, before the constructor body starts Xvnc on
        /// it.
        /// </summary>
        public int Port { get; } = FreePort();

        public XvncServer()
        {
            // Takes the first display number from 50 to 99 that has no X lock file in /tmp; First
            // throws if all of them are taken.
            display = ":" + Enumerable.Range(50, 50).First(n => !File.Exists($"/tmp/.X{n}-lock"));
            xvnc = Process.Start(new ProcessStartInfo("Xvnc", $"{display} -rfbport {Port} -SecurityTypes None -geometry 320x240 -localhost") { UseShellExecute = false, RedirectStandardError = true });
            // Reading standard error asynchronously keeps the redirected pipe drained while Xvnc
            // runs.
            xvnc.BeginErrorReadLine();
            // Retries a TCP connection to the port until one succeeds or Wait gives up, so the
            // tests start only once Xvnc is listening.
            VncSessionTests.Wait(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { return false; } });
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back from the bound
            // endpoint before the listener stops.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public VNCConfiguration Configuration(int? port = null) => new VNCConfiguration { Host = "127.0.0.1", Port = port ?? Port };

        /// <summary>
        /// Runs a shell command against the server's display and returns its output.
        /// </summary>
        public string Run(string command)
        {
            var info = new ProcessStartInfo("sh", $"-c \"{command}\"") { UseShellExecute = false, RedirectStandardOutput = true };
            // DISPLAY points the X tools at this server's display.
            info.EnvironmentVariables["DISPLAY"] = display;
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        public bool CapsLock() => Run("xset q").Contains("Caps Lock:   on");

        /// <summary>
        /// Keeps the first two space-separated fields of xdotool's output, such as "x:123 y:45".
        /// </summary>
        public string Pointer() => string.Join(" ", Run("xdotool getmouselocation").Split(' ').Take(2));

        public void Dispose()
        {
            xvnc.Kill();
            xvnc.WaitForExit();
        }
    }

    public class VncSessionTests : IClassFixture<XvncServer>
    {
        private readonly XvncServer server;

        public VncSessionTests(XvncServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 s, then checks once more, so a condition met at the last
        /// moment still counts.
        /// </summary>
        public static bool Wait(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        private static int Pixel(IVNCSession session, int x, int y)
        {
            lock (session.MemoryBuffer.Lock)
            {
                // The buffer holds four bytes per pixel, row by row; for (5, 5) at width 320 the
                // offset is (5 * 320 + 5) * 4 = 6420. The mask keeps the low 24 bits for
                // comparison with a colour.
                return Marshal.ReadInt32(session.MemoryBuffer.Handle, (y * session.Width + x) * 4) & 0xFFFFFF;
            }
        }

        [Fact]
        public void ConnectsShowsUpdatesTakesInputAndDisconnects()
        {
            server.Run("xsetroot -solid red");
            var session = new VNCSession { Configuration = server.Configuration() };
            // The replacement lets the test observe shift-key events on the server through the
            // Caps Lock state that xset reports.
            session.Configuration.ShiftKeyReplacement = 0xFFE5; // Caps_Lock
            Assert.Equal(0, session.Connect());
            // 320 x 240 pixels at four bytes each gives a buffer of 307200 bytes.
            Assert.Equal((320, 240, 320 * 240 * 4), (session.Width, session.Height, session.MemoryBuffer.Size));

            var regions = 0;
            string clipboard = null;
            session.RegionUpdated = (x, y, width, height) => Interlocked.Increment(ref regions);
            session.ServerClipboardChanged = text => clipboard = text;
            session.StartUpdateProcess();
            // Waits until the region callback has fired and the pixel shows the red set just
            // before.
            Assert.True(Wait(() => regions > 0 && Pixel(session, 5, 5) == 0xFF0000));
            server.Run("xsetroot -solid blue");
            Assert.True(Wait(() => Pixel(session, 5, 5) == 0x0000FF));

            var capsLock = server.CapsLock();
            session.SendKeyboardInput(65505, true); // Shift_L, sent as its replacement
            session.SendKeyboardInput(65505, false);
            session.SendMouseInput(0, 123, 45);
            // A press and release of the replacement key flips Caps Lock, and the mouse event
            // moves the server pointer to 123, 45.
            Assert.True(Wait(() => server.CapsLock() != capsLock && server.Pointer() == "x:123 y:45"));

            server.Run("printf from-server | xclip -selection clipboard >/dev/null 2>&1");
            Assert.True(Wait(() => clipboard == "from-server"));

            session.Disconnect();
            // Disconnect releases the buffer, which shows as its handle returning to zero.
            Assert.True(Wait(() => session.MemoryBuffer.Handle == IntPtr.Zero));
        }

        [Fact]
        public void AppleRemoteDesktopModeAsksForTheDisplayAndFollowsAResize()
        {
            using var ardServer = new XvncServer();
            var session = new VNCSession { Configuration = ardServer.Configuration() };
            session.Configuration.IsAppleRemoteDesktop = true;
            var asked = new DisplayInfo2();
            var size = (0, 0);
            // Records the display list offered on connect and picks index 0.
            session.SelectDisplay = (displays, current) => { asked = displays; return 0; };
            session.DesktopSizeChanged = (width, height) => size = (width, height);
            Assert.Equal(0, session.Connect());
            Assert.Equal((1, 320, 240), (asked.numberOfDisplays, asked.displays[0].Width, asked.displays[0].Height));

            session.StartUpdateProcess();
            ardServer.Run("xrandr --fb 800x600");
            // The size callback reports the new framebuffer size. The buffer then grows to 800 *
            // 600 * 4 bytes, and a pixel at (700, 500), outside the old size, shows the new
            // colour.
            Assert.True(Wait(() => size == (800, 600)));
            ardServer.Run("xsetroot -solid blue");
            Assert.True(Wait(() => Pixel(session, 700, 500) == 0x0000FF));
            Assert.Equal(800 * 600 * 4, session.MemoryBuffer.Size);
            session.Disconnect();
        }

        [Fact]
        public void ConnectFailsWhereNothingListens()
        {
            var session = new VNCSession { Configuration = server.Configuration(XvncServer.FreePort()) };
            // A freshly picked port has no listener, so Connect returns -1 instead of 0.
            Assert.Equal(-1, session.Connect());
        }

        [Fact]
        public void ViewOnlySendsNoInput()
        {
            var session = new VNCSession { Configuration = server.Configuration() };
            session.Configuration.ViewOnly = true;
            Assert.Equal(0, session.Connect());
            // Server state before any input, compared after all the input calls.
            var state = (server.CapsLock(), server.Pointer());

            session.SendKeyboardInput(0xFFE5, true);
            session.SendKeyboardInput(0xFFE5, false);
            session.SendSpecialCommandKeyboardInput(new[] { (0xFFE5u, true), (0xFFE5u, false) });
            session.SendMouseInput(0, 7, 7);
            // Gives any input that was sent time to reach the server before the comparison.
            Thread.Sleep(500);
            Assert.Equal(state, (server.CapsLock(), server.Pointer()));

            session.StartUpdateProcess();
            session.Disconnect();
        }
    }

    public class Utf8StringContainerTests
    {
        [Fact]
        public void HoldsAZeroTerminatedUtf8CopyUntilDisposed()
        {
            var container = new Utf8StringContainer("zü€");
            var bytes = new byte[7];
            Marshal.Copy(container, bytes, 0, bytes.Length);
            // The expected bytes are the string's UTF-8 encoding followed by one zero terminator.
            Assert.Equal(new byte[] { 0x7A, 0xC3, 0xBC, 0xE2, 0x82, 0xAC, 0 }, bytes);

            container.Dispose();
            // Disposing resets the handle to zero, and a null string gives a zero handle from the
            // start.
            Assert.Equal(IntPtr.Zero, (IntPtr)container);
            Assert.Equal(IntPtr.Zero, new Utf8StringContainer(null).Handle);
        }
    }
}
