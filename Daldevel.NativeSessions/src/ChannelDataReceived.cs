/*
 * Callback carrying a channel name and the string data received on it.
 */
namespace Daldevel.NativeSessions
{
	public delegate void ChannelDataReceived(string channelName, string data);
}
