/*
 * Binds melvelordll.dll through stdcall-decorated names, where @N counts argument bytes. This
 * engine takes the region as four ints instead of POINTs.
 */
using System.Runtime.InteropServices;

namespace MelveLorLib
{
	public class MelveLor
	{
		[DllImport("melvelordll.dll", EntryPoint = "_hordll_init@4")]
		public static extern int hordll_init(string userid);

		[DllImport("melvelordll.dll", EntryPoint = "_hordll_rec@52")]
		public static extern int hordll_rec(
				string		userid,
				short		imgXp,
				short		imgYp,
				short		imgNp,
				byte		moji,
				byte		kasuretogirefp,
				byte		layout,
				int			x1,
				int			y1,
				int			x2,
				int			y2,
				ref byte	ninImage,
				ref byte	rectxt
			);

		[DllImport("melvelordll.dll", EntryPoint = "_hordll_memory_free@0")]
		public static extern int hordll_memory_free();
	}
}
