/*
 * Callback that may fill in credentials by reference and returns a bool.
 */
namespace Daldevel.NativeSessions
{
	public delegate bool OnAuthentication(ref string username, ref string password, ref string domain);
}
