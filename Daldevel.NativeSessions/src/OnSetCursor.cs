/*
 * Callback receiving the id of the cursor to show.
 */
namespace Daldevel.NativeSessions
{
	public delegate void OnSetCursor(long id);
}
