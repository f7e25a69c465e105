/*
 * Copies a string into unmanaged memory as NUL-terminated UTF-8 and frees it on Dispose; a null
 * string gives a zero handle, and implicit conversions turn a string into a container and a
 * container, or null, into a pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.NativeSessions
{
	public class Utf8StringContainer : IDisposable
	{
		public IntPtr Handle { get; protected set; }

		public Utf8StringContainer(string str)
		{
			if (str == null)
			{
				Handle = IntPtr.Zero;
				return;
			}

			var bytes = System.Text.Encoding.UTF8.GetBytes(str);
			// One extra byte holds the terminator, e.g. "héllo" is 6 UTF-8 bytes, so 7 are
			// allocated.
			Handle = Marshal.AllocHGlobal(bytes.Length + 1);

			Marshal.Copy(bytes, 0, Handle, bytes.Length);
			Marshal.WriteByte(Handle + bytes.Length, 0);
		}

		public static implicit operator IntPtr(Utf8StringContainer container)
		{
			return container == null ? IntPtr.Zero : container.Handle;
		}

		public static implicit operator Utf8StringContainer(string str)
		{
			return new Utf8StringContainer(str);
		}

		public virtual void Dispose()
		{
			// Repeated Dispose calls do nothing once the handle is zero.
			if (Handle == IntPtr.Zero)
				return;

			Marshal.FreeHGlobal(Handle);
			Handle = IntPtr.Zero;
		}
	}
}
