using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
	/// <summary>
	/// A block of unmanaged memory; Dispose frees it and sets Handle to IntPtr.Zero.
	/// </summary>
	public class UnmanagedMemoryBuffer : IMemoryBuffer
	{
		public IntPtr Handle { get; private set; }
		public object Lock { get; } = new object();
		public int Size { get; }

		private UnmanagedMemoryBuffer(int size)
		{
			Size = size;
			Handle = Marshal.AllocHGlobal(size);
		}

		public static UnmanagedMemoryBuffer NewInstance(int size)
		{
			return new UnmanagedMemoryBuffer(size);
		}

		public void Dispose()
		{
			lock (Lock)
			{
				if (Handle == IntPtr.Zero)
					return;

				Marshal.FreeHGlobal(Handle);
				Handle = IntPtr.Zero;
			}
		}
	}
}
