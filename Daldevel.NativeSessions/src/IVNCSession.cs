/*
 * Declares what a VNC or ARD session exposes: configuration, framebuffer size and buffer, set-only
 * callbacks for size, region, clipboard and certificate events, and methods to connect, cancel,
 * disconnect, run updates and send keyboard, mouse, scroll and clipboard input.
 */
namespace Daldevel.NativeSessions
{
	public interface IVNCSession
	{
		VNCConfiguration Configuration { get; set; }
		DesktopSizeChanged DesktopSizeChanged { set; }
		int Height { get; }
		bool IsRunning { get; }
		IMemoryBuffer MemoryBuffer { get; }
		RegionUpdated RegionUpdated { set; }
		ServerClipboardChanged ServerClipboardChanged { set; }
		VerifyCertificate VerifyCertificate { set; }
		int Width { get; }

		void Cancel();
		/// <summary>
		/// VNCSession returns 0 on success and -1 on failure.
		/// </summary>
		int Connect();
		void Disconnect();
		void StartUpdateProcess();
		void SendClipboard(string text);
		void SendKeyboardInput(uint keycode, bool down);
		void SendSpecialCommandKeyboardInput((uint sym, bool isdown)[] commandList);
		void SendMouseInput(int flags, int x, int y);
		void SendArdMouseScroll(int deltaX, int deltaY, int deltaZ, uint fixedDeltaX, uint fixedDeltaY, uint fixedDeltaZ, uint pointDeltaX, uint pointDeltaY, uint pointDeltaZ, uint scrollPhase, uint momentumPhase, uint scrollCount, uint flags, ushort x, ushort y);
		void SetSessionVisibility(bool visible, string message);
	}
}
