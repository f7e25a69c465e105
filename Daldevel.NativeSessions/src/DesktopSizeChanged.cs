/*
 * Callback carrying the new desktop width and height in pixels.
 */
namespace Daldevel.NativeSessions
{
	public delegate void DesktopSizeChanged(int width, int height);
}
