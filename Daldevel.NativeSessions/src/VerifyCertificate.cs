/*
 * Certificate check taking a data pointer and size, host pointer, port and flags; VNCSession
 * treats a missing handler as -1.
 */
using System;

namespace Daldevel.NativeSessions
{
	public delegate int VerifyCertificate(IntPtr data, int size, IntPtr hostname, ushort port, uint flags);
}
