/*
 * A pair of 32-bit coordinates, eight bytes, passed by value to the native recognition calls.
 */
namespace MelveLorLib
{
	public struct POINT
	{
		public int x;
		public int y;
	}
}
