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
            return StrCmpLogicalW( x, y );
        }
        public int Compare( object x, object y )
        {
            // Both arguments must be non-null, because ToString is called on each.
            return this.Compare( x.ToString(), y.ToString() );
        }
    }
}
