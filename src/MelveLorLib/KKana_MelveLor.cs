/*
 * Binds the KKana engine in KKana_hor_dll.dll and, with the "2" suffix, in cer_nktk.dll. Besides
 * init and free, it has three calls. The full-image rec takes an extra short ikananinN and a
 * direction byte. The single-pattern rec takes the width flag hanzf first. The _another variant
 * works from a 64-bit PAT passed by reference instead of an image buffer. The _another call takes
 * no userid, unlike the N engine's counterpart.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveLorLib
{
	public class KKana_MelveLor
	{
		[DllImport("KKana_hor_dll.dll", EntryPoint = "KKana_hordll_init")]
		public static extern int KKana_hordll_init(string userid);

        /// <summary>
        /// hanzf comes before the image sizes here, unlike the other engines' 1pat calls. Callers
        /// must follow this order because arguments match by position.
        /// </summary>
        [DllImport("KKana_hor_dll.dll", EntryPoint = "KKana_hordll_1pat_rec")]
        public static extern int
        KKana_hordll_1pat_rec(
			string userid,
			byte hanzf,//1byteの幅をもつ文字かどうか
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninkanaatoofp,
			byte wakunoisesyorip,		
			POINT pt1,
			POINT pt2,
			ref byte	ninImage,
			ref int Difp,
			ref byte rectxt
           );

		/// <summary>
		/// This rec has no wakunoisesyorip byte but adds ikananinN and tateyokoflag. The parameter
		/// order must match the export.
		/// </summary>
		[DllImport("KKana_hor_dll.dll", EntryPoint = "KKana_hordll_rec")]
		public static extern int
        KKana_hordll_rec(
				string userid,
				short imgXp,
				short imgYp,
				short imgNp,
				short ikananinN,
				byte keisenignoref,
				byte anfilestylef,		
				byte tateyokoflag,//文字列の方向の指定、0they横書き、1ρtertey縦書き
				byte ngyof,
				POINT pt1,
				POINT pt2,
				ref byte	ninImage,
				ref byte	rectxt
			);

		/// <summary>
		/// PAT is an 8-byte value passed by address, so the native code can read and overwrite the
		/// caller's UInt64.
		/// </summary>
		[DllImport("KKana_hor_dll.dll", EntryPoint = "KKana_hordll_1pat_rec_another")]
		public static extern int
		KKana_hordll_1pat_rec_another(
			byte hanzf,
			ref  UInt64 PAT,
			ref  byte rectxt
		   );

		[DllImport("KKana_hor_dll.dll", EntryPoint = "KKana_hordll_memory_free")]
		public static extern int KKana_hordll_memory_free();

		[DllImport("cer_nktk.dll", EntryPoint = "KKana_hordll_init")]
		public static extern int KKana_hordll_init2(string userid);

		[DllImport("cer_nktk.dll", EntryPoint = "KKana_hordll_1pat_rec")]
		public static extern int
		KKana_hordll_1pat_rec2(
			string userid,
			byte hanzf,//1byteの幅をもつ文字かどうか
			short imgXp,
			short imgYp,
			short imgNp,
			byte ninkanaatoofp,
			byte wakunoisesyorip,
			POINT pt1,
			POINT pt2,
			ref byte   ninImage,
			ref int Difp,
			ref byte rectxt
		   );

		[DllImport("cer_nktk.dll", EntryPoint = "KKana_hordll_rec")]
		public static extern int
		KKana_hordll_rec2(
		string userid,
		short imgXp,
		short imgYp,
		short imgNp,
		short ikananinN,
		byte keisenignoref,
		byte anfilestylef,
		byte tateyokoflag,//文字列の方向の指定、0they横書き、1ρtertey縦書き
		byte ngyof,
		POINT pt1,
		POINT pt2,
		ref byte   ninImage,
		ref byte rectxt
		);

		[DllImport("cer_nktk.dll", EntryPoint = "KKana_hordll_1pat_rec_another")]
		public static extern int
		KKana_hordll_1pat_rec_another2(
			byte hanzf,
			ref  UInt64 PAT,
			ref  byte rectxt
		   );

		[DllImport("cer_nktk.dll", EntryPoint = "KKana_hordll_memory_free")]
		public static extern int KKana_hordll_memory_free2();
	}
}
