using System.Security;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// The settings of a VNC session. The key replacements default to the keys themselves.
	/// </summary>
	public class VNCConfiguration
	{
		public string Host { get; set; }
		public int Port { get; set; } = 5900;
		public string Username { get; set; }
		public SecureString Password { get; set; }
		public string ProxyHostName { get; set; }

		/// <summary>
		/// An RFB security type number (for example 1 None, 2 VNC, 30 Apple Remote Desktop); 0 lets the server choose.
		/// </summary>
		public uint AuthenticationType { get; set; }
		public Encoding Encoding { get; set; } = Encoding.Tight;
		public bool IsAppleRemoteDesktop { get; set; }
		public ARDQuality Quality { get; set; } = ARDQuality.High;
		public ARDQuality ResolutionQuality { get; set; } = ARDQuality.Full;
		public SessionSelectRequestType SessionSelectRequestType { get; set; }
		public bool ViewOnly { get; set; }
		public bool DisableClipboard { get; set; }

		public uint AltKeyReplacement { get; set; } = (uint)Gdk.Key.Alt_L;
		public uint CtrlKeyReplacement { get; set; } = (uint)Gdk.Key.Control_L;
		public uint ShiftKeyReplacement { get; set; } = (uint)Gdk.Key.Shift_L;
		public uint WindowsKeyReplacement { get; set; } = (uint)Gdk.Key.Super_L;
	}
}
