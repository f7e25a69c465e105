using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// Pack = 1 plus three padding bytes gives 16 bytes: 4 bytes, three ushorts (6 bytes), three
	/// shifts, then the padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PixelFormat
	{
		public byte bitsPerPixel;
		public byte depth;
		public byte bigEndian;
		public byte trueColor;

		public ushort redMax;
		public ushort greenMax;
		public ushort blueMax;

		public byte redShift;
		public byte greenShift;
		public byte blueShift;

		/// <summary>
		/// The hard coded value is the number of bytes required to have a good data alignment.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] padding;
	}
}
