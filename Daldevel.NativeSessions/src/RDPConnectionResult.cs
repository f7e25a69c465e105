namespace Daldevel.NativeSessions
{
	/// <summary>
	/// The outcome of IRDPSession.Connect.
	/// </summary>
	public class RDPConnectionResult
	{
	}
}
