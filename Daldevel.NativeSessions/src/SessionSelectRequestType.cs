/*
 * Session select modes, passed as uint to the native ARD session select setting.
 */
namespace Daldevel.NativeSessions
{
	public enum SessionSelectRequestType
	{
		AskToShare = 0,
		Share = 1,
		Virtual = 2,
	}
}
