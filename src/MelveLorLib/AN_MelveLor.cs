/*
 * Declares P/Invoke bindings that pass a userid, image sizes, flag bytes, two POINT values and two
 * byte references to a native engine, which writes recognised text into caller storage. Each
 * method returns the native int result unchanged. No managed code runs between the caller and the
 * export, so argument order and types must match the export exactly. The unsuffixed and "2"
 * methods load separate modules, and each module keeps its own native globals.
 */
using System.Runtime.InteropServices;

namespace MelveLorLib
{
	/// <summary>
	/// Declarations for the AN engine. Each entry point is bound twice: once in
	/// AN_melvelordll.dll and once, with a "2" suffix, in cer_upla.dll. The two libraries export
	/// the same names.
	/// </summary>
	public class AN_MelveLor
	{
		/// <summary>
		/// No CharSet is set, so userid is marshalled as a null-terminated ANSI string.
		/// </summary>
		[DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_init")]
		public static extern int AN_hordll_init(string userid);

		/// <summary>
		/// The managed name starts with N_, but EntryPoint binds AN_hordll_rec. Calls resolve by
		/// class, so AN_MelveLor.N_hordll_rec and N_MelveLor.N_hordll_rec reach different
		/// libraries.
		/// </summary>
		[DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_rec")]
		public static extern int N_hordll_rec(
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
		/// ref byte passes the address of the byte given. A caller that passes the first element of
		/// an array lets the native side reach the rest of that array. ninImage and rectxt must
		/// therefore be large enough for what the native code reads and writes.
		/// </summary>
		[DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_rec_print")]
		public static extern int AN_hordll_rec_print(
				string		userid,
				byte		katsujininp,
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
		/// Takes the same parameter list as the rec binding; only the export it calls differs.
		/// </summary>
		[DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_recUN")]
		public static extern int AN_hordll_recUN(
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
        /// Difp is passed by reference, so the native code can write an int back into the caller's
        /// variable. This variant has no keisenignoref, anfilestylef or ngyof bytes.
        /// </summary>
        [DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_1pat_rec")]
        public static extern int
        AN_hordll_1pat_rec(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninaijdfp,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		/// <summary>
		/// Releases memory held inside AN_melvelordll.dll only. The cer_upla.dll copy has its own
		/// free, so pair init, recognition and free on the same library.
		/// </summary>
		[DllImport("AN_melvelordll.dll", EntryPoint = "AN_hordll_memory_free")]
		public static extern int AN_hordll_memory_free();

		/// <summary>
		/// A library that fails to load raises DllNotFoundException only when one of its bindings
		/// is first called, not when the class is used.
		/// </summary>
		[DllImport("cer_upla.dll", EntryPoint = "AN_hordll_init")]
		public static extern int AN_hordll_init2(string userid);

		/// <summary>
		/// Uses the same N_ prefix as its primary twin; EntryPoint still selects AN_hordll_rec.
		/// </summary>
		[DllImport("cer_upla.dll", EntryPoint = "AN_hordll_rec")]
		public static extern int N_hordll_rec2(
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

		[DllImport("cer_upla.dll", EntryPoint = "AN_hordll_rec_print")]
		public static extern int AN_hordll_rec_print2(
				string		userid,
				byte		katsujininp,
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

		[DllImport("cer_upla.dll", EntryPoint = "AN_hordll_recUN")]
		public static extern int AN_hordll_recUN2(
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

        [DllImport("cer_upla.dll", EntryPoint = "AN_hordll_1pat_rec")]
        public static extern int
        AN_hordll_1pat_rec2(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninaijdfp,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		[DllImport("cer_upla.dll", EntryPoint = "AN_hordll_memory_free")]
		public static extern int AN_hordll_memory_free2();

	}
}
