using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// Pack = 1 removes padding so the layout matches native memory byte for byte. For example,
	/// displayId starts at offset 10 and displays at offset 20.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DisplayInfo2
	{
		public ushort version;
		public ushort globalDisplayWidth;
		public ushort globalDisplayHeight;
		public ushort globalBackingWidth;
		public ushort globalBackingHeight;
		public int displayId;
		public uint displayFlags;
		public ushort numberOfDisplays;

		/// <remarks>
		/// The DisplayInfo2 structure can hold up to 25 displays.
		/// We need fixed size of array in order t get this struct as an IntPtr. The number is hard coded.
		/// </remarks>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
		public Display2[] displays;
	}
}
