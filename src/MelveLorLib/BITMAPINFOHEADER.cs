/*
 * Mirrors the 40-byte bitmap info header. Default sequential layout adds no padding, because the
 * two ushorts fill offsets 12 to 15.
 */
using System;

namespace MelveLorLib
{
	public struct BITMAPINFOHEADER
	{
		//****************************************************************
		//*	CLASS NAME   : BITMAPINFOHEADER
		public uint		biSize;
		public Int32	biWidth;
		public Int32	biHeight;
		public ushort	biPlanes;
		public ushort	biBitCount;
		public uint		biCompression;
		public uint		biSizeImage;
		public Int32    biXPelsPerMeter;
		public Int32    biYPelsPerMeter;
		public uint		biClrUsed;
		public uint		biClrImportant;
	};
}
