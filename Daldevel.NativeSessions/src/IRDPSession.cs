/*
 * Declares the contract for an RDP session: connection settings, framebuffer size and memory
 * buffer, settable callbacks for authentication, certificate checks, cursors, region and size
 * updates, errors, clipboard and channel data, and methods to connect, disconnect, start updates
 * and send input, clipboard text, channel data and monitor layouts.
 */
using Daldevel.RemoteDesktopManager;
using Gdk;

namespace Daldevel.NativeSessions
{
	public interface IRDPSession
	{
		int Height { get; set; }
		bool IsRunning { get; }
		int Width { get; set; }

		RDPConfiguration Configuration { get; set; }
		IMemoryBuffer MemoryBuffer { get; }
		OnAuthentication OnAuthentication { get; set; }
		OnVerifyRDPX509Certificate OnVerifyRDPX509Certificate { get; set; }
		OnDefaultCursor OnDefaultCursor { get; set; }
		OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }
		DesktopSizeChanged OnDesktopSizeChanged { get; set; }
		OnFreeCursor OnFreeCursor { get; set; }
		ErrorCodeReceived ErrorCodeReceived { get; set; }
		OnNewCursor OnNewCursor { get; set; }
		OnSetCursor OnSetCursor { get; set; }
		RegionUpdated OnRegionUpdated { get; set; }
		/// <summary>
		/// The clipboard and channel callbacks are set-only, so they cannot be read back through
		/// the interface.
		/// </summary>
		ServerClipboardChanged ServerClipboardChanged { set; }
		ChannelDataReceived OnChannelDataReceived { set; }

		void Disconnect();
		void StartUpdateProcess();

		/// <summary>
		/// Keyboard input can be given as a Gdk key with modifier state and keycodes, a scan code
		/// with flags, a virtual-key code, a hardware keycode, or a Unicode character, the last
		/// with or without a down flag.
		/// </summary>
		bool SendFocusInEvent(short toggleStates);
		void SendKeyboardInput(Key key, Gdk.ModifierType state, uint keyValue, ushort hardwareKeycode, bool down);
		void SendKeyboardInput(uint scanCode, int flags);
		void SendKeyboardInput(VirtualKeyCode vkCode, bool down);
		void SendKeyboardInput(uint hardwareKeycode, bool down);
		void SendKeyboardInput(char unicodeChar, bool down);
		void SendKeyboardInput(char unicodeChar);
		void SendMouseInput(int flags, int x, int y);
		void SendClipboard(string text);
		void SendOnVirtualChannel(string channel, string data);
		bool SendMonitorLayout(uint width, uint height);
		bool SendMonitorLayout(uint targetWidth, uint targetHeight, uint desktopScaleFactor, uint deviceScaleFactor);

		RDPConnectionResult Connect();
	}
}
