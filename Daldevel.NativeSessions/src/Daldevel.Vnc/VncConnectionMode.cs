namespace Daldevel.Vnc
{
	/// <summary>
	/// The protocol a native VNC context speaks.
	/// </summary>
	public enum VncConnectionMode : byte
	{
		VncSession = 0x01,
		AppleRemoteDesktop = 0x02,
	}
}
