/*
 * Holds a raw data pointer, a Gdk cursor and a memory buffer together for one cursor.
 */
using System;
using Gdk;

namespace Daldevel.NativeSessions
{
	public struct RDPCursor
	{
		public IntPtr data;
		public Cursor cursor;
		public IMemoryBuffer buffer;
	}
}
