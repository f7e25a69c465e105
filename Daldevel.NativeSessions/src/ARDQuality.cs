/*
 * Four ordered ARD quality levels, numbered 1 (Low) to 4 (Full).
 */
namespace Daldevel.NativeSessions
{
	public enum ARDQuality
	{
		Low = 1,
		Medium = 2,
		High = 3,
		Full = 4,
	}
}
