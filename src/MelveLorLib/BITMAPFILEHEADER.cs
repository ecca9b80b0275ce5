/*
 * Mirrors the 14-byte bitmap file header. Pack=1 keeps bfSize at offset 2; default alignment would
 * pad it to 4, giving 16 bytes.
 */
using System.Runtime.InteropServices;

namespace MelveLorLib {
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BITMAPFILEHEADER {
		//****************************************************************
		//*	CLASS NAME   : BITMAPFILEHEADER
		public ushort	bfType;
		public uint		bfSize;
		public ushort	bfReserved1;
		public ushort	bfReserved2;
		public uint		bfOffBits;
	};
}
