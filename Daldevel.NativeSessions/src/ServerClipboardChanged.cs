/*
 * Callback carrying clipboard text received from the server.
 */
namespace Daldevel.NativeSessions
{
	public delegate void ServerClipboardChanged(string text);
}
