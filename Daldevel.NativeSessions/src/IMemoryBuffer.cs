/*
 * Native memory block exposing its pointer, byte size and a lock object to synchronize on.
 */
using System;
using System.Threading;

namespace Daldevel.NativeSessions
{
	public interface IMemoryBuffer
	{
		IntPtr Handle { get; }
		object Lock { get; }
		int Size { get; }

		void Dispose();
	}
}
