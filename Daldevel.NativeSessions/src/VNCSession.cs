/*
 * Runs one VNC or Apple Remote Desktop connection through a native library and mirrors the remote
 * screen into an unmanaged buffer. Connect builds a native context, registers static callbacks for
 * the chosen mode and records the session in a static map keyed by context, so each callback can
 * find its instance. StartUpdateProcess then starts a thread that waits on the context, lets
 * native code process events while writing into the buffer under its lock, and reallocates the
 * buffer on size changes. When that loop ends it unregisters the session, disconnects and frees
 * the buffer. Keyboard, mouse and scroll input is dropped when ViewOnly is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.Utils;
using Daldevel.Vnc;
using Daldevel.Vnc.Native;
using Services.Managers;

namespace Daldevel.NativeSessions
{
	public class VNCSession : IVNCSession
	{
		#region Public Properties

		/// <summary>
		/// Read in Connect and by the input and clipboard methods, so it must be set before
		/// Connect.
		/// </summary>
		public VNCConfiguration Configuration { get; set; }
		public DesktopSizeChanged DesktopSizeChanged { get; set; }
		/// <summary>
		/// Width and Height come from the server after Connect and after each size change.
		/// </summary>
		public int Height { get; private set; }
		/// <summary>
		/// Set true by StartUpdateProcess and false by Disconnect; the update loop runs while it is
		/// true.
		/// </summary>
		public bool IsRunning { get; private set; }
		/// <summary>
		/// Holds Width × Height × 4 bytes, e.g. 1024×768 gives 3,145,728; a resize swaps in a new
		/// buffer and disposes the old one, so a caller holding the previous instance sees it
		/// disposed.
		/// </summary>
		public IMemoryBuffer MemoryBuffer { get; private set; }
		public int Width { get; private set; }

		// int x
		// int y
		// int width
		// int height
		public RegionUpdated RegionUpdated { get; set; }

		// DisplayInfo2 displays
		// int currentDisplayIndex
		public DisplaySelectionDelegate SelectDisplay { get; set; }
		/// <summary>
		/// Not raised when Configuration.DisableClipboard is set; receives text cut to the length
		/// the server reported.
		/// </summary>
		public ServerClipboardChanged ServerClipboardChanged { get; set; }

		// IntPtr data
		// int size
		// IntPtr hostname
		// ushort port
		// uint flags
		public VerifyCertificate VerifyCertificate { get; set; }

		#endregion

		#region Private Properties

		private const byte CONNECTION_MODE_ARD = 0x02;
		private const byte CONNECTION_MODE_VNC = 0x01;

		/// <summary>
		/// Loaded by the static constructor, before any native call made through this class.
		/// </summary>
		private static readonly string NativeLibrary = "libDaldevelVnc.so";

		/// <summary>
		/// Maps each native context to its session so the static callbacks can find the instance.
		/// Entries are added in Connect and removed when the connection fails or the update loop
		/// ends. Callbacks for an unknown context do nothing. The map is concurrent, because each
		/// session connects, runs its callbacks and ends on threads of its own.
		/// </summary>
		private static readonly IDictionary<IntPtr, VNCSession> SessionsByContext = new ConcurrentDictionary<IntPtr, VNCSession>();
		/// <summary>
		/// Native handle from CreateContext; zero before Connect, in which case Cancel does
		/// nothing.
		/// </summary>
		private IntPtr Context { get; set; }
		/// <summary>
		/// The callbacks live in fields so the delegates passed to native code stay reachable, and
		/// are not collected, while the session exists.
		/// </summary>
		private NativeVnc.DisplayInfo2Callback displayInfoCallback;
		private NativeVnc.RegionUpdatedCallback regionUpdatedCallback;
		private NativeVnc.DisplayChangeCallback vncDisplayChangeCallback;
		private NativeVnc.ServerClipboardCallback serverClipboardCallback;
		private NativeVnc.VerifyCertificateCallbackEx verifyCertificateCallback;

		/// <summary>
		/// -1 means no display has been chosen yet; replaced with each SelectDisplay result.
		/// </summary>
		private int currentScreenIndex = -1;
		/// <summary>
		/// Last display list from the ARD callback; numberOfDisplays stays 0 until the first one
		/// arrives.
		/// </summary>
		private DisplayInfo2 displayInfo;
		/// <summary>
		/// Set by OnDisplayInfoCallback when the chosen display's size differs, and cleared by the
		/// update loop when it reallocates the buffer.
		/// </summary>
		private bool resolutionChanged;

		#endregion

		/// <summary>
		/// Runs before the first use of the class, so the native library is loaded before any
		/// session is created.
		/// </summary>
		static VNCSession()
		{
			LibraryManager.Load(NativeLibrary);
		}

		#region Public methods

		public void Cancel()
		{
			if (Context == IntPtr.Zero)
				return;

			NativeVnc.Cancel(Context);
		}

		/// <summary>
		/// Returns 0 after a successful native connect, else -1 with the session unregistered and
		/// the context disconnected; MemoryBuffer exists only after a 0, so StartUpdateProcess must
		/// follow a successful call.
		/// </summary>
		public int Connect()
		{
			Context = NativeVnc.CreateContext(Configuration.Host, Configuration.Port, Configuration.Username, Configuration.Password.FromSecureString());
			regionUpdatedCallback = RegionUpdatedCallback;
			serverClipboardCallback = ServerClipboardCallback;
			verifyCertificateCallback = VerifyCertificateCallback;

			// Region updates are hooked in both modes; the other callbacks depend on
			// IsAppleRemoteDesktop.
			NativeVnc.SetOnRegionUpdated(Context, regionUpdatedCallback);
			NativeVnc.SetAuthenticationType(Context, Configuration.AuthenticationType);
			NativeVnc.SetPreferredEncoding(Context, Configuration.Encoding);

			if (!string.IsNullOrEmpty(Configuration.ProxyHostName))
				NativeVnc.SetProxyHostname(Context, Configuration.ProxyHostName);

			// In ARD mode size changes arrive through the display info callback and clipboard
			// through SetOnServerClipboard; no certificate callback is set.
			if (Configuration.IsAppleRemoteDesktop)
			{
				displayInfoCallback = OnDisplayInfoCallback;

				NativeVnc.SetConnectionMode(Context, VncConnectionMode.AppleRemoteDesktop);
				NativeVnc.SetQualityMode(Context, Configuration.Quality);
				NativeVnc.SetResolutionQualityMode(Context, Configuration.ResolutionQuality);
				NativeVnc.SetOnDisplayInfo(Context, displayInfoCallback);
				NativeVnc.SetOnServerClipboard(Context, serverClipboardCallback);
				NativeVnc.SetSessionSelectRequestType(Context, (uint)Configuration.SessionSelectRequestType);
			}
			else
			{
				// Plain VNC gets size changes via VncDisplayChangeCallback, clipboard via server
				// cut text, and certificate checks via VerifyCertificate.
				vncDisplayChangeCallback = VncDisplayChangeCallback;

				NativeVnc.SetConnectionMode(Context, VncConnectionMode.VncSession);
				NativeVnc.SetOnVncDisplayChange(Context, vncDisplayChangeCallback);
				NativeVnc.SetOnServerCutText(Context, serverClipboardCallback);
				NativeVnc.SetOnVerifyCertificateEx(Context, verifyCertificateCallback);
			}

			// Registered before NativeVnc.Connect so callbacks raised while connecting can find
			// this session.
			SessionsByContext.Add(Context, this);

			if (NativeVnc.Connect(Context) < 0)
			{
				// The entry is removed before the native disconnect, so callbacks raised during it
				// find no session.
				SessionsByContext.Remove(Context);
				NativeVnc.Disconnect(Context);
				return -1;
			}

			Width = (int)NativeVnc.GetServerWidth(Context);
			Height = (int)NativeVnc.GetServerHeight(Context);
			MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);

			return 0;
		}

		/// <summary>
		/// Handlers are cleared even when not running, so no further events reach the caller; the
		/// native disconnect and buffer release happen in UpdateProcess once its loop sees
		/// IsRunning false.
		/// </summary>
		public void Disconnect()
		{
			RegionUpdated = null;
			DesktopSizeChanged = null;
			ServerClipboardChanged = null;

			if (!IsRunning)
				return;

			IsRunning = false;
			if (Context == IntPtr.Zero)
				return;

			NativeVnc.RequestFramebufferUpdate(Context, false);
		}

		public void SetSessionVisibility(bool visible, string message)
		{
			NativeVnc.SetSessionVisibility(Context, visible, message);
		}

		public void StartUpdateProcess()
		{
			// Set before the thread starts so the loop's first check passes.
			IsRunning = true;

			// The context is passed as the thread argument and used to look the session up.
			new Thread(UpdateProcess)
				{
					Priority = ThreadPriority.Highest
				}
				.Start(Context);
		}

		#endregion

		#region Input

		public void SendClipboard(string text)
		{
			// Null text is ignored; the length passed is text.Length, the UTF-16 character count.
			if (text == null)
				return;

			NativeVnc.SendClipboard(Context, text, text.Length);
		}

		public void SendSpecialCommandKeyboardInput((uint sym, bool isdown)[] commandList)
		{
			if (Configuration.ViewOnly)
				return;

			// Keys are sent in array order with their own down flags, so the caller controls the
			// press and release sequence.
			foreach (var (sym, isdown) in commandList)
				NativeVnc.SendKeyboardInput(Context, 0, sym, isdown);
		}

		public void SendKeyboardInput(uint keysym, bool down)
		{
			if (Configuration.ViewOnly)
				return;

			uint newKeyValue;
			// Only the left Alt, Control, Shift and Super keysyms are swapped for the configured
			// replacements, e.g. Control_L down sends CtrlKeyReplacement down; right-hand and
			// other keys pass through unchanged.
			switch (keysym)
			{
				case (uint)Gdk.Key.Alt_L:
					newKeyValue = Configuration.AltKeyReplacement;
					break;
				case (uint)Gdk.Key.Control_L:
					newKeyValue = Configuration.CtrlKeyReplacement;
					break;
				case (uint)Gdk.Key.Shift_L:
					newKeyValue = Configuration.ShiftKeyReplacement;
					break;
				case (uint)Gdk.Key.Super_L:
					newKeyValue = Configuration.WindowsKeyReplacement;
					break;
				default:
					newKeyValue = keysym;
					break;
			}

			NativeVnc.SendKeyboardInput(Context, 0, newKeyValue, down);
		}

		public void SendArdMouseScroll(int deltaX, int deltaY, int deltaZ, uint fixedDeltaX, uint fixedDeltaY, uint fixedDeltaZ, uint pointDeltaX, uint pointDeltaY, uint pointDeltaZ, uint scrollPhase, uint momentumPhase, uint scrollCount, uint flags, ushort x, ushort y)
		{
			if (Configuration.ViewOnly)
				return;

			NativeVnc.SendArdScrollWheelEvent(Context, deltaX, deltaY, deltaZ, fixedDeltaX, fixedDeltaY, fixedDeltaZ, pointDeltaX, pointDeltaY, pointDeltaZ, scrollPhase, momentumPhase, scrollCount, flags, x, y);
		}

		public void SendMouseInput(int mask, int x, int y)
		{
			if (Configuration.ViewOnly)
				return;

			// Only the low 8 bits of mask are kept and the coordinates are cast to 16 bits.
			NativeVnc.SendMouseInput(Context, (byte)mask, (ushort)x, (ushort)y);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Called by native code with a new display list; returns the displayId of the chosen
		/// display, or 0 for an unknown context or a negative choice.
		/// </summary>
		private static uint OnDisplayInfoCallback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2)
		{
			if (!SessionsByContext.ContainsKey(context))
				return 0;

			var session = SessionsByContext[context];
			var newDisplayInfo = Marshal.PtrToStructure<DisplayInfo2>(displayInfo2);
			// Without a SelectDisplay handler the first display, index 0, is used; the index must
			// be negative or below 25, the array length.
			var newIndex = session.SelectDisplay?.Invoke(newDisplayInfo, session.currentScreenIndex) ?? 0;

			if (newIndex > -1)
			{
				// With no earlier list or selection the old size counts as 0×0, so the first
				// choice flags a change for any nonzero size, e.g. index -1 before and a 1920×1080
				// display chosen sets resolutionChanged.
				var hasOldDisplay = session.displayInfo.numberOfDisplays != 0 && session.currentScreenIndex > -1;
				var oldWidth = !hasOldDisplay ? 0 : session.displayInfo.displays[session.currentScreenIndex].Width;
				var oldHeight = !hasOldDisplay ? 0 : session.displayInfo.displays[session.currentScreenIndex].Height;

				var newDisplay = newDisplayInfo.displays[newIndex];
				if (oldWidth != newDisplay.Width || oldHeight != newDisplay.Height)
					session.resolutionChanged = true;
			}

			// Stored even when the choice is negative, which resets currentScreenIndex to that
			// value.
			session.displayInfo = newDisplayInfo;
			session.currentScreenIndex = newIndex;

			return newIndex > -1 ? newDisplayInfo.displays[newIndex].displayId : 0;
		}

		/// <summary>
		/// Forwards to the session's RegionUpdated handler; unknown contexts are ignored.
		/// </summary>
		private static void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height)
		{
			if (!SessionsByContext.ContainsKey(context))
				return;

			SessionsByContext[context].RegionUpdated?.Invoke(x, y, width, height);
		}

		private static void ServerClipboardCallback(IntPtr context, IntPtr ptr, int length)
		{
			if (!SessionsByContext.ContainsKey(context))
				return;

			var session = SessionsByContext[context];
			// Dropped entirely when clipboard sharing is disabled.
			if (session.Configuration.DisableClipboard)
				return;

			// Any exception, including one from the handler, is swallowed so it never propagates
			// back into native code.
			try
			{
				// Reads up to the terminator, then keeps at most length characters, e.g. length 5
				// on "hello world" gives "hello"; a zero pointer yields null and nothing is
				// raised.
				var str = Marshal.PtrToStringAuto(ptr);
				if (str == null)
					return;

				var text = str[..(str.Length > length ? length : str.Length)];
				session.ServerClipboardChanged?.Invoke(text);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Returns -1 when the context is unknown or no VerifyCertificate handler is set; otherwise
		/// the handler's result goes back to native code.
		/// </summary>
		private static int VerifyCertificateCallback(IntPtr context, IntPtr data, int size, IntPtr hostname, ushort port, uint flags)
		{
			if (!SessionsByContext.ContainsKey(context))
				return -1;

			return SessionsByContext[context].VerifyCertificate?.Invoke(data, size, hostname, port, flags) ?? -1;
		}

		/// <summary>
		/// Reallocates the buffer at the new server size, freeing the old one, before notifying, so
		/// handlers see a buffer that matches the size they receive.
		/// </summary>
		private static void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect)
		{
			// Only registered in plain VNC mode; ARD size changes go through resolutionChanged in
			// UpdateProcess.
			if (!SessionsByContext.ContainsKey(context))
				return;

			var session = SessionsByContext[context];
			session.Width = (int)NativeVnc.GetServerWidth(session.Context);
			session.Height = (int)NativeVnc.GetServerHeight(session.Context);
			var oldBuffer = session.MemoryBuffer;
			session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(session.Width * session.Height * 4);
			oldBuffer?.Dispose();

			session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
		}

		/// <summary>
		/// Called on each loop pass under the buffer lock, so native code is pointed at the current
		/// buffer even after a reallocation.
		/// </summary>
		private void SetDisplayBuffer()
		{
			NativeVnc.SetDisplayBuffer(Context, MemoryBuffer.Handle);
		}

		/// <summary>
		/// Runs on the thread from StartUpdateProcess until IsRunning is false or CheckEventHandles
		/// returns a negative value, then tears the session down.
		/// </summary>
		private void UpdateProcess(object param)
		{
			var context = (IntPtr)param;
			if (SessionsByContext == null || SessionsByContext.Count <= 0)
				return;

			var session = SessionsByContext[context];

			while (session.IsRunning)
			{
				// Waits on the native context before each pass; IsRunning is rechecked only after
				// this returns.
				NativeVnc.WaitForSingleObject(session.Context);

				int result;
				// Holding the buffer's lock while native code writes keeps other holders of the
				// same lock from reading the buffer meanwhile.
				lock (session.MemoryBuffer.Lock)
				{
					session.SetDisplayBuffer();
					result = NativeVnc.CheckEventHandles(session.Context);
				}

				// A negative result ends the loop and goes straight to teardown.
				if (result < 0)
					break;

				// Handled after the lock is released, so the old buffer is disposed outside it and
				// the next pass hands native code the new one.
				if (session.resolutionChanged)
				{
					session.resolutionChanged = false;

					session.Width = (int)NativeVnc.GetServerWidth(session.Context);
					session.Height = (int)NativeVnc.GetServerHeight(session.Context);
					var oldBuffer = session.MemoryBuffer;
					session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(session.Width * session.Height * 4);
					oldBuffer.Dispose();

					session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
				}
			}

			// Unregistering before the native disconnect makes any callbacks raised during it do
			// nothing.
			if (SessionsByContext.ContainsKey(Context))
				SessionsByContext.Remove(Context);

			try
			{
				// Exceptions from the native disconnect are ignored so the buffer is still freed.
				NativeVnc.Disconnect(session.Context);
			}
			catch { }

			session.MemoryBuffer?.Dispose();
		}

		#endregion
	}
}
