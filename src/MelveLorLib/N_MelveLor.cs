/*
 * Declares init, a full-image rec, a single-pattern rec, a pattern-only rec and memory free, each
 * bound against two libraries. The image calls share one shape: userid, three shorts, flag bytes,
 * two POINTs by value, then the image and text buffers by reference. The pattern-only call takes a
 * 64-bit PAT in place of an image. Unlike KKana's pattern call, it keeps userid and adds a Difp
 * output.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveLorLib
{
	/// <summary>
	/// Declarations for the numeric engine. N_melvelordll.dll is the primary library and
	/// cer_mun.dll is the alternate, bound by the "2" suffix.
	/// </summary>
	public class N_MelveLor
	{
		[DllImport("N_melvelordll.dll", EntryPoint = "N_hordll_init")]
		public static extern int N_hordll_init(string userid);

		/// <summary>
		/// AN_MelveLor reuses this managed name for a different export, so qualify it with
		/// N_MelveLor.
		/// </summary>
		[DllImport("N_melvelordll.dll", EntryPoint = "N_hordll_rec")]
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
        /// ninsuji15fp fills the slot that the other engines' 1pat calls give to another flag byte.
        /// Difp comes back through the caller's int.
        /// </summary>
        [DllImport("N_melvelordll.dll", EntryPoint = "N_hordll_1pat_rec")]
        public static extern int
        N_hordll_1pat_rec(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninsuji15fp,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		/// <summary>
		/// As in the other calls, rectxt is caller storage that the native side writes the
		/// recognised text through.
		/// </summary>
		[DllImport("N_melvelordll.dll", EntryPoint = "N_hordll_1pat_rec_another")]
		public static extern int
		N_hordll_1pat_rec_another(
			string    userid,
			byte      dnumfp,
			ref  UInt64 PAT,
			ref  int   Difp,
			ref  byte  rectxt
		   );

		/// <summary>
		/// Releases only N_melvelordll.dll's memory.
		/// </summary>
		[DllImport("N_melvelordll.dll", EntryPoint = "N_hordll_memory_free")]
		public static extern int N_hordll_memory_free();

		/// <summary>
		/// Loads cer_mun.dll on first call. Its globals are separate from those of
		/// N_melvelordll.dll, so an init done in one library is not seen by the other.
		/// </summary>
		[DllImport("cer_mun.dll", EntryPoint = "N_hordll_init")]
		public static extern int N_hordll_init2(string userid);

		[DllImport("cer_mun.dll", EntryPoint = "N_hordll_rec")]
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

        [DllImport("cer_mun.dll", EntryPoint = "N_hordll_1pat_rec")]
        public static extern int
        N_hordll_1pat_rec2(
			string   userid,
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninsuji15fp,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		/// <summary>
		/// The order is userid, dnumfp, PAT, Difp, then rectxt, and it must match
		/// N_hordll_1pat_rec_another exactly.
		/// </summary>
		[DllImport("cer_mun.dll", EntryPoint = "N_hordll_1pat_rec_another")]
		public static extern int
		N_hordll_1pat_rec_another2(
			string userid,
			byte   dnumfp,
			ref  UInt64 PAT,
			ref  int  Difp,
			ref  byte rectxt
		   );

		[DllImport("cer_mun.dll", EntryPoint = "N_hordll_memory_free")]
		public static extern int N_hordll_memory_free2();
	}
}
