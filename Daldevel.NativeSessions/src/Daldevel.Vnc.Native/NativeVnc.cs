/*
 * Declares the native VNC library's exported calls and the callback shapes it invokes, all with
 * the C calling convention. Each signature has to match its native counterpart in argument order,
 * width and marshalling, or the values arrive shifted or truncated. Strings, bools, enums and
 * delegates cross the boundary through the default P/Invoke marshalling rules noted below.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.NativeSessions;

namespace Daldevel.Vnc.Native
{
	/// <summary>
	/// The calls of the native VNC client library. A context comes from CreateContext and is passed
	/// back to every call and callback.
	/// </summary>
	public static class NativeVnc
	{
		/// <summary>
		/// Every import below names this one library. The runtime loads it when the first of these
		/// calls runs, so a missing file surfaces then and not when the class is loaded.
		/// </summary>
		private const string Library = "libDaldevelVnc.so";

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint DisplayInfo2Callback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void DisplayChangeCallback(IntPtr context, IntPtr updateRect);

		/// <summary>
		/// SetOnServerClipboard and SetOnServerCutText both use this shape; text comes as a raw
		/// pointer with a separate length, which a handler must use to bound what it reads.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void ServerClipboardCallback(IntPtr context, IntPtr text, int length);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int VerifyCertificateCallbackEx(IntPtr context, IntPtr data, int size, IntPtr hostname, ushort port, uint flags);

		/// <summary>
		/// The three strings are marshalled to temporary native copies that are freed when the call
		/// returns, so the native side must copy any it keeps; the same holds for every string
		/// argument below.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr CreateContext(string host, int port, string username, string password);

		/// <summary>
		/// Returns 0 when connected and a negative value on failure.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int Connect(IntPtr context);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void Cancel(IntPtr context);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void Disconnect(IntPtr context);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint GetServerWidth(IntPtr context);

		/// <summary>
		/// Together with GetServerWidth this sizes the buffer for SetDisplayBuffer: for example
		/// 1920 × 1080 × 4 = 8,294,400 bytes. Because the context keeps that pointer, the buffer
		/// must stay allocated while the context can still write into it.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint GetServerHeight(IntPtr context);

		/// <summary>
		/// Binds a buffer of width * height * 4 bytes that the frame updates are copied into.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetDisplayBuffer(IntPtr context, IntPtr buffer);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int WaitForSingleObject(IntPtr context);

		/// <summary>
		/// Handles the server message that WaitForSingleObject found; negative when the connection failed.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int CheckEventHandles(IntPtr context);

		/// <summary>
		/// bool arguments here and in the other calls are marshalled by default as 4-byte integers,
		/// so the native parameters must be int-sized.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void RequestFramebufferUpdate(IntPtr context, bool incremental);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, bool down);

		/// <summary>
		/// x and y are 16-bit, so callers must bring positions into 0 to 65535 before the cast.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SendMouseInput(IntPtr context, byte mask, ushort x, ushort y);

		/// <summary>
		/// Sixteen arguments including the context are passed in this exact order and width;
		/// adding, dropping or reordering one shifts every later argument on the native side.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SendArdScrollWheelEvent(IntPtr context, int deltaX, int deltaY, int deltaZ, uint fixedDeltaX, uint fixedDeltaY, uint fixedDeltaZ, uint pointDeltaX, uint pointDeltaY, uint pointDeltaZ, uint scrollPhase, uint momentumPhase, uint scrollCount, uint flags, ushort x, ushort y);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SendClipboard(IntPtr context, string text, int length);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetAuthenticationType(IntPtr context, uint authenticationType);

		/// <summary>
		/// Enum arguments pass as their underlying integer type, so Encoding, ARDQuality and the
		/// byte-sized VncConnectionMode must keep the sizes and values the native side expects.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetPreferredEncoding(IntPtr context, Encoding encoding);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetProxyHostname(IntPtr context, string proxyHostname);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetConnectionMode(IntPtr context, VncConnectionMode mode);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetQualityMode(IntPtr context, ARDQuality quality);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetResolutionQualityMode(IntPtr context, ARDQuality quality);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetSessionSelectRequestType(IntPtr context, uint requestType);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetSessionVisibility(IntPtr context, bool visible, string message);

		/// <summary>
		/// The marshaler keeps a delegate alive only for the length of the registering call. The
		/// caller must hold a reference to each callback for as long as the context may invoke it,
		/// or it can be collected while native code still calls it. The same applies to every SetOn
		/// call.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback callback);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback callback);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnServerClipboard(IntPtr context, ServerClipboardCallback callback);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnVncDisplayChange(IntPtr context, DisplayChangeCallback callback);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnServerCutText(IntPtr context, ServerClipboardCallback callback);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetOnVerifyCertificateEx(IntPtr context, VerifyCertificateCallbackEx callback);
	}
}
