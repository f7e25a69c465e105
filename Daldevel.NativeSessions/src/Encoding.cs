/*
 * Names the framebuffer encodings a session can prefer, by numeric value.
 */
namespace Daldevel.NativeSessions
{
	public enum Encoding
	{
		Raw = 0,
		Hextile = 5,
		ZLib = 6,
		Tight = 7,
		Zrle = 16,
	}
}
