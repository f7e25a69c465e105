namespace Daldevel.NativeSessions
{
	/// <summary>
	/// The settings of an RDP session.
	/// </summary>
	public class RDPConfiguration
	{
	}
}
