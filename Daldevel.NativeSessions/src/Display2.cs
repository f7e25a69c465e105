using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// One display of a DisplayInfo2, byte for byte as native memory holds it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Display2
	{
		public uint displayId;
		public ushort Width;
		public ushort Height;
	}
}
