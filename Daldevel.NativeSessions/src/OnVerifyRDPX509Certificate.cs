/*
 * Callback given certificate data as a string, host, port and flags; returns a bool.
 */
namespace Daldevel.NativeSessions
{
	public delegate bool OnVerifyRDPX509Certificate(string data, string hostname, short port, uint flags);
}
