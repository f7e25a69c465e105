/*
 * Parameterless callback raised when a disconnection has completed.
 */
namespace Daldevel.NativeSessions
{
	public delegate void OnDisconnectionCompleted();
}
