/*
 * Callback carrying the changed rectangle as x, y, width and height.
 */
namespace Daldevel.NativeSessions
{
	public delegate void RegionUpdated(int x, int y, int width, int height);
}
