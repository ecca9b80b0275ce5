/*
 * Binds a second engine with the same calling shape as AN: init with userid, full-image rec,
 * single-pattern rec with a Difp output, and memory free. It has no rec_print or recUN calls.
 * Which library runs depends only on whether the caller uses the suffixed method.
 */
using System.Runtime.InteropServices;

namespace MelveLorLib
{
    /// <summary>
    /// Declarations for the AN_lower engine. The primary library is AN_lower_melvelordll.dll, and
    /// cer_lpla.dll is the alternate, bound by the "2" suffix.
    /// </summary>
    public class AN_lower_MelveLor
	{
		[DllImport("AN_lower_melvelordll.dll", EntryPoint = "AN_lower_hordll_init")]
		public static extern int AN_lower_hordll_init(string userid);

		[DllImport("AN_lower_melvelordll.dll", EntryPoint = "AN_lower_hordll_rec")]
		public static extern int AN_lower_hordll_rec(
				string		userid,
				short		imgXp,
				short		imgYp,
				short		imgNp,
				byte		wakunoisesyorip,
				byte		keisenignoref,
				byte		anfilestylef,
				byte		ngyof,
				POINT pt1,
				POINT pt2,
				ref byte	ninImage,
				ref byte	rectxt
			);

        /// <summary>
        /// The fifth argument is f510p here where AN has ninaijdfp. Positions and types match, so
        /// marshalling is identical.
        /// </summary>
        [DllImport("AN_lower_melvelordll.dll", EntryPoint = "AN_lower_hordll_1pat_rec")]
        public static extern int
        AN_lower_hordll_1pat_rec(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte f510p,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		/// <summary>
		/// It takes no arguments and so acts only on what this module holds, apart from
		/// cer_lpla.dll's globals.
		/// </summary>
		[DllImport("AN_lower_melvelordll.dll", EntryPoint = "AN_lower_hordll_memory_free")]
		public static extern int AN_lower_hordll_memory_free();

		[DllImport("cer_lpla.dll", EntryPoint = "AN_lower_hordll_init")]
		public static extern int AN_lower_hordll_init2(string userid);

		[DllImport("cer_lpla.dll", EntryPoint = "AN_lower_hordll_rec")]
		public static extern int AN_lower_hordll_rec2(
				string		userid,
				short		imgXp,
				short		imgYp,
				short		imgNp,
				byte		wakunoisesyorip,
				byte		keisenignoref,
				byte		anfilestylef,
				byte		ngyof,
				POINT pt1,
				POINT pt2,
				ref byte	ninImage,
				ref byte	rectxt
			);

        /// <summary>
        /// Argument order must stay identical to the primary binding. Marshalling is positional, so
        /// a swapped short or byte would shift every later argument.
        /// </summary>
        [DllImport("cer_lpla.dll", EntryPoint = "AN_lower_hordll_1pat_rec")]
        public static extern int
        AN_lower_hordll_1pat_rec2(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte f510p,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		[DllImport("cer_lpla.dll", EntryPoint = "AN_lower_hordll_memory_free")]
		public static extern int AN_lower_hordll_memory_free2();

	}
}
