/*
 * Names RDP disconnect and failure codes by value, so an integer code can be cast to this enum and
 * compared with a member.
 */
namespace Daldevel.NativeSessions.Enums
{
	/// <see href="https://learn.microsoft.com/en-us/windows/win32/termserv/user-and-disconnectreason-codes"/>
	/// <see href="https://learn.microsoft.com/en-us/windows/win32/api/wtsapi32/nf-wtsapi32-wtsregistersessionnotification"/>
	/// <see href="https://learn.microsoft.com/en-us/windows/win32/api/wtsapi32/ne-wtsapi32-wts_session_state"/>
	/// <see href="https://cloudbase.it/windows-user-session-handling/"/>
	public enum RDPErrorCodes
	{
		RpcInitiatedDisconnect = 0x00000001,
		RpcInitiatedLogoff = 0x00000002,
		IdleTimeout = 0x00000003,
		/// <summary>
		/// Values 0, 4 and 6 to 10 have no member, so casting them yields an unnamed value.
		/// </summary>
		DisconnectedByOtherConnection = 0x00000005,

		RpcInitiatedDisconnectByUser = 0x0000000B,
		LogoffByUser = 0x0000000C,

		ConnectionFailed = 0x00020006,
		ClientTerminated = 0x1B998002,
		TLSConnectionFailed = 0x00020008,
		GraphicsSubsystemFailed = 0x0000112f
	}
}
