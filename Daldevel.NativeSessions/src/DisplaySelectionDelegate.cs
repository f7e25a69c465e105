/*
 * Picks a display index from a display list; VNCSession treats a negative result as no display
 * chosen.
 */
namespace Daldevel.NativeSessions
{
	public delegate int DisplaySelectionDelegate(DisplayInfo2 displays, int currentDisplayIndex);
}
