/*
 * Callback carrying an integer error code; RDPErrorCodes names some values.
 */
namespace Daldevel.NativeSessions
{
	public delegate void ErrorCodeReceived(int code);
}
