/*
 * Orders strings with digit runs compared by value. On Windows NT it calls StrCmpLogicalW; on
 * other platforms a managed routine walks both strings in step. The object overload compares the
 * two values' ToString results, so the class also serves non-generic sorts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// 文字列を番号ではなく、意味にそって整列させる
    /// </summary>
    public class LogicalStringComparer : IComparer, IComparer<string>
    {
        [System.Runtime.InteropServices.DllImport( "shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true )]
        private static extern int StrCmpLogicalW( String x, String y );

        public int Compare( string x, string y )
        {
            // Runs of digits compare as numbers, so "item2" sorts before "item10".
            // shlwapi.dll is Windows' own: elsewhere (Mono on Linux) the same order is made here.
            if ( Environment.OSVersion.Platform != PlatformID.Win32NT )
            {
                return CompareDigitRunsAsNumbers( x, y );
            }
            return StrCmpLogicalW( x, y );
        }

        private static int CompareDigitRunsAsNumbers( string x, string y )
        {
            int i = 0, j = 0;
            while ( i < x.Length && j < y.Length )
            {
                if ( char.IsDigit( x[i] ) && char.IsDigit( y[j] ) )
                {
                    int si = i, sj = j;
                    while ( i < x.Length && char.IsDigit( x[i] ) ) i++;
                    while ( j < y.Length && char.IsDigit( y[j] ) ) j++;
                    // Leading zeros are trimmed, a longer run counts as larger, and runs of equal
                    // length compare digit by digit. So "a9" sorts before "a10", while "007" and
                    // "7" tie and the scan goes on.
                    string a = x.Substring( si, i - si ).TrimStart( '0' ), b = y.Substring( sj, j - sj ).TrimStart( '0' );
                    int c = a.Length != b.Length ? a.Length.CompareTo( b.Length ) : string.CompareOrdinal( a, b );
                    if ( c != 0 ) return c;
                }
                else
                {
                    // Non-digit characters compare one at a time, ignoring case in the current
                    // culture.
                    int c = string.Compare( x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase );
                    if ( c != 0 ) return c;
                    i++; j++;
                }
            }
            // When one string runs out, the one with characters left sorts after; "ab" against
            // "ab1" stops at 2 and 2, and 0 against 1 puts "ab" first.
            return ( x.Length - i ).CompareTo( y.Length - j );
        }
        public int Compare( object x, object y )
        {
            // Both arguments must be non-null, since ToString is called on each.
            return this.Compare( x.ToString(), y.ToString() );
        }
    }
}
