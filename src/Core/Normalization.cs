/*
 * Rewrites names so they fit folder, file or Excel sheet names, and turns them back. ToSafetyName
 * escapes each unsuitable ASCII character as a backquote plus its full-width form and marks
 * reserved device names with a trailing backquote, which NameRestoration reverses. The other
 * converters use plain full-width forms, delete characters or truncate, and their results are not
 * restored. The two edit methods recurse with a growing counter until they find a name absent from
 * the given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions ;
using System.IO;

namespace Core
{
    /// <summary>
    ///名前の正規化を行うクラスです。　主にフォルダ名と帳票名で使われます。　Excelのシートの場合はExcel用を使ってね。
    /// </summary>
    public class Normalization
    {
        #region ファイルやディレクトリが使うのに適さない文字たち

        /// <summary>
        /// Each unsuitable character has a source form (s), a backquote-prefixed escape (d) used by
        /// ToSafetyName and NameRestoration, and a plain full-width form (dbl) used by the
        /// converters that do not restore.
        /// </summary>
        private const string sSlash = "/";        
        private const string dSlash = "`／";
        private const string dblSlash = "／";

        private const string sYen = "\\";        
        private const string dYen = "`￥";
        private const string dblYen = "￥";

        private const string sColon = ":";        
        private const string dColon = "`：";
        private const string dblColon = "：";

        private const string sAsterisk = "*";        
        private const string dAsterisk = "`＊";
        private const string dblAsterisk = "＊";

        private const string sQuestion = "?";        
        private const string dQuestion = "`？";
        private const string dblQuestion = "？";

        private const string sWQuart = "\"";        
        private const string dWQuart = "`”";
        private const string dblWQuart = "”";

        /// <summary>
        /// The backquote has no full-width form; it is escaped by doubling.
        /// </summary>
        private const string sBQuart = "`";        
        private const string dBQuart = "``";

        private const string sLessThan = "<";        
        private const string dLessThan = "`＜";
        private const string dblLessThan = "＜";
        
        private const string sGraterThan = ">";        
        private const string dGraterThan = "`＞";
        private const string dblGraterThan = "＞";
        
        private const string sVerticalBar = "|";        
        private const string dVerticalBar = "`｜";
        private const string dblVerticalBar = "｜";

        private const string sSharp = "#";
        private const string dSharp = "`＃";
        private const string dblSharp = "＃";

        private const string sSBrace = "{";        
        private const string dSBrace = "`｛";
        private const string dblSBrace = "｛";

        private const string sEBrace = "}";
        private const string dEBrace = "`｝";
        private const string dblEBrace = "｝";

        private const string sPercent = "%";
        private const string dPercent = "`％";
        private const string dblPercent = "％";

        private const string sAmpersand = "&";
        private const string dAmpersand = "`＆";
        private const string dblAmpersand = "＆";

        private const string sTilde = "~";
        private const string dTilde = "`～";
        private const string dblTilde = "～";

        #endregion

        #region ファイル名やディレクトリ名に使うのに適さないフォルダ名

        /// <summary>
        /// Reserved device names: the s form builds the whole-name patterns and the dbl form is the
        /// full-width replacement.
        /// </summary>
        private const string sAUX = "AUX";
        private const string dblAUX = "ＡＵＸ";

        private const string sCON = "CON";
        private const string dblCON = "ＣＯＮ";

        private const string sNUL = "NUL";
        private const string dblNUL = "ＮＵＬ";

        private const string sPRN = "PRN";
        private const string dblPRN = "ＰＲＮ";
        
        //これはコロン付属
        private const string sCLOCK ="CLOCK$";
        private const string dblCLOCK = "ＣＬＯＣＫ＄";

        private const string sCOM  = "COM";
        private const string dblCOM  = "ＣＯＭ";
        
        private const string sLPT = "LPT";
        private const string dblLPT = "ＬＰＴ";

        #endregion

        /// <summary>
        /// ファイルやディレクトリ名に適した形に変換する。
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ToSafetyName(string target)
        {
            //バッククオートを置き換え
            target = target.Replace(sBQuart, dBQuart);

            // Runs after the backquote doubling, so the backquotes these escapes insert stay
            // single: "a`/b" becomes "a``/b" and then "a```／b", which NameRestoration turns back
            // into "a`/b".
            target = target.Replace(sSlash, dSlash);
            target = target.Replace(sYen, dYen);
            target = target.Replace(sColon, dColon);
            target = target.Replace(sAsterisk, dAsterisk);
            target = target.Replace(sQuestion, dQuestion);
            target = target.Replace(sWQuart, dWQuart);
            target = target.Replace(sLessThan, dLessThan);
            target = target.Replace(sGraterThan, dGraterThan);
            target = target.Replace(sVerticalBar, dVerticalBar);
            target = target.Replace(sSharp, dSharp);
            target = target.Replace(sSBrace, dSBrace);
            target = target.Replace(sEBrace, dEBrace);
            target = target.Replace(sPercent, dPercent);
            target = target.Replace(sAmpersand, dAmpersand);
            target = target.Replace(sTilde, dTilde);

            //意味のないファイル名ねｋ
            target = Regex.Replace(target, "^(?i:" + sAUX + ")$", target + "`");
            // The patterns are anchored and case-insensitive, so only a whole name such as "aux"
            // becomes "aux`" and "auxiliary" is left as is; COM and LPT match only with one
            // trailing digit, as in "com1".
            target = Regex.Replace(target, "^(?i:" + sCON + ")$", target + "`");
            // Because the pattern spans the whole name, the replacement built from the input plus
            // a backquote is the full result.
            target = Regex.Replace(target, "^(?i:" + sNUL + ")$", target + "`");
            target = Regex.Replace(target, "^(?i:" + sPRN + ")$", target + "`");
            target = Regex.Replace(target, "^(?i:" + sCLOCK + ")$", target + "`");
            target = Regex.Replace(target, "^(?i:" + sCOM + ")[0-9]$", target + "`");
            target = Regex.Replace(target, "^(?i:" + sLPT + ")[0-9]$", target + "`");


            return target;
        }

        /// <summary>
        /// ファイルやディレクトリ名に適した形に変換する。数ある無骨亭文字をすべて全角に置き換える。 バックオートは置き換えない。
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ToSafetyNameWithoutBackQuart(string target)
        {
            // The same fifteen characters go straight to their full-width forms with no backquote,
            // so NameRestoration does not undo them; backquotes are left as they are.
            target = target.Replace(sSlash, dblSlash);
            target = target.Replace(sYen, dblYen);
            target = target.Replace(sColon, dblColon);
            target = target.Replace(sAsterisk, dblAsterisk);
            target = target.Replace(sQuestion, dblQuestion);
            target = target.Replace(sWQuart, dblWQuart);
            target = target.Replace(sLessThan, dblLessThan);
            target = target.Replace(sGraterThan, dblGraterThan);
            target = target.Replace(sVerticalBar, dblVerticalBar);
            target = target.Replace(sSharp, dblSharp);
            target = target.Replace(sSBrace, dblSBrace);
            target = target.Replace(sEBrace, dblEBrace);
            target = target.Replace(sPercent, dblPercent);
            target = target.Replace(sAmpersand, dblAmpersand);
            target = target.Replace(sTilde, dblTilde);

            //意味のないファイル名ねｋ
            target = Regex.Replace(target, "^(?i:" + sAUX + ")$", dblAUX);
            // A whole-name match is replaced by the full-width constant alone.
            target = Regex.Replace(target, "^(?i:" + sCON + ")$", dblCON);
            target = Regex.Replace(target, "^(?i:" + sNUL + ")$", dblNUL);
            target = Regex.Replace(target, "^(?i:" + sPRN + ")$", dblPRN);
            target = Regex.Replace(target, "^(?i:" + sCLOCK + ")$", dblCLOCK);
            target = Regex.Replace(target, "^(?i:" + sCOM + ")[0-9]$", dblCOM);
            target = Regex.Replace(target, "^(?i:" + sLPT + ")[0-9]$", dblLPT);

            // Anything still invalid in file names on the running platform, such as control
            // characters, becomes a space.
            char[] ivalidPart = System.IO.Path.GetInvalidFileNameChars();

            foreach (char c in ivalidPart)
            {
                // Replace(char, char) keeps the length, since each invalid character turns into
                // exactly one space.
                target = target.Replace(c, ' ');
            }

            return target;
        }


        /// <summary>
        /// データを登録する際に　正規化されているデータを元に戻す。
        /// ただEXCELの情報で使う際、一度Excel情報として正規化した情報をA帳票などの名前で使って処理しているため
        /// ここでの処理を通さないほうがいい。
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string NameRestoration(string target)
        {
            // Runs in the reverse order of ToSafetyName: the escapes are undone first and the
            // doubled backquote is halved last.
            target = target.Replace(dSlash, sSlash);            
            target = target.Replace(dYen, sYen);
            target = target.Replace(dColon, sColon);
            target = target.Replace(dAsterisk, sAsterisk);
            target = target.Replace(dQuestion, sQuestion);
            target = target.Replace(dWQuart, sWQuart);
            target = target.Replace(dLessThan, sLessThan);
            target = target.Replace(dGraterThan, sGraterThan);
            target = target.Replace(dVerticalBar, sVerticalBar);
            target = target.Replace(dSharp, sSharp);
            target = target.Replace(dSBrace, sSBrace);
            target = target.Replace(dEBrace, sEBrace);
            target = target.Replace(dPercent, sPercent);
            target = target.Replace(dAmpersand, sAmpersand);
            target = target.Replace(dTilde, sTilde);
            
            //バッククオートを置き換え
            target = target.Replace(dBQuart, sBQuart);

            //意味のないファイルやディレクトリ名ねｋ
            target = Regex.Replace(target, "^(?i:" + sAUX + ")`$", target.Replace("`", string.Empty));
            // A whole name such as "aux`" or "com1`" loses its backquote and becomes "aux" or
            // "com1"; names with any other text are untouched.
            target = Regex.Replace(target, "^(?i:" + sCON + ")`$", target.Replace("`", string.Empty));
            target = Regex.Replace(target, "^(?i:" + sNUL + ")`$", target.Replace("`", string.Empty));
            target = Regex.Replace(target, "^(?i:" + sPRN + ")`$", target.Replace("`", string.Empty));
            target = Regex.Replace(target, "^(?i:" + sCLOCK + ")`$", target.Replace("`", string.Empty));
            target = Regex.Replace(target, "^(?i:" + sCOM + ")[0-9]`$", target.Replace("`", string.Empty));
            target = Regex.Replace(target, "^(?i:" + sLPT + ")[0-9]`$", target.Replace("`", string.Empty));

            return target;
        }

        /// <summary>
        /// 帳票で使われる名前をExcelのシートのような名前に設定したい場合
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ToSafetyNameExcel(string target)
        {
            // Only # { } % & ~ and the reserved names are replaced; slash, colon, backslash and
            // the other characters pass through unchanged.
            target = target.Replace(sSharp, dblSharp);
            target = target.Replace(sSBrace, dblSBrace);
            target = target.Replace(sEBrace, dblEBrace);
            target = target.Replace(sPercent, dblPercent);
            target = target.Replace(sAmpersand, dblAmpersand);
            target = target.Replace(sTilde, dblTilde);

            //意味のないファイル名ねｋ
            target = Regex.Replace(target, "^(?i:" + sAUX + ")$", dblAUX);
            target = Regex.Replace(target, "^(?i:" + sCON + ")$", dblCON);
            target = Regex.Replace(target, "^(?i:" + sNUL + ")$", dblNUL);
            target = Regex.Replace(target, "^(?i:" + sPRN + ")$", dblPRN);
            target = Regex.Replace(target, "^(?i:" + sCLOCK + ")$", dblCLOCK);
            target = Regex.Replace(target, "^(?i:" + sCOM + ")[0-9]$", dblCOM);
            target = Regex.Replace(target, "^(?i:" + sLPT + ")[0-9]$", dblLPT);

            return target;
        }


        /// <summary>
        /// ExcelのシートはWindowsのフォルダ名と違って半角文字を使わないため、フォルダ名用の正規化ではシートに正しい名前をつけられない。ていうか「："はたぶん使えない。\も使えない、、、だからExcel用の正規化を使ってね
        /// 
        /// Excelのシートの名前に使ってはいけない文字だけをここで抜いている
        /// 
        /// シート名に「:\/?*[]」　という半角文字が使われていた場合、改名する必要がある
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ToSafetyNameExcelWorkSheet(string target)
        {
            // シート名に「:\/?*[]」　という半角文字が使われていた場合、改名する必要がある
            target = target.Replace(":", "").Replace("：", "").Replace(@"\", "").Replace(@"￥", "").Replace("?", "").Replace("？", "").Replace("[", "").Replace("]", "").Replace("［", "").Replace("］", "").Replace("*", "").Replace("＊", "").Replace("/", "").Replace("／", "");

            //最後で３１文字にする。　制限だよ。
            if (target.Length > 31) { target = target.Substring(0, 31); }

            // Example: "a:b/c［1］" comes out as "abc1"; any name longer than 31 characters keeps
            // its first 31.
            return target;
        }


        /// <summary>
        /// 重複しないワークシート名を作る。
        /// </summary>
        /// <param name="WorkName">インポートする名前 マジでインポートする名前</param>
        /// <param name="baseWorkName">重複してことを想定する際、重複する名前の基になる部分</param>
        /// <param name="otherWorkNameList">重複してるかチェックする相手</param>
        /// <param name="addValue">追加する名前の後ろに文字列追加します。 １から開始してください。</param>
        /// <returns>重複してるかどうかチェック済みのワークシート名</returns>
        public static string editSameWorkSheetName( string WorkName, string baseWorkName,  List<string> otherWorkNameList, int addValue)
        {
            // The list is only read, so the caller must add the returned name before asking for
            // the next one.
            string ret = WorkName;
            if (otherWorkNameList.Contains(WorkName ))
            {
                // Example: with "Sheet" and "Sheet(1) " in the list, base "Sheet" and addValue 1,
                // the call builds "Sheet(1) ", finds it taken, recurses with 2 and returns
                // "Sheet(2) "; the suffix keeps its trailing space.
                ret = baseWorkName + "(" + addValue.ToString() + ") ";
                // If the suffixed name is over Excel's 31-character limit, the base is cut to its
                // first 27 characters before the suffix is added.
                if (ret.Length  > 31)
                {
                    ret = baseWorkName.Substring(0, 27) + "(" + addValue.ToString() + ") ";
                }
                // addValue is a local copy, so the increment only sets the counter for the
                // recursive call.
                addValue++;

                // Each taken candidate adds one level of recursion.
                ret = editSameWorkSheetName(ret, baseWorkName, otherWorkNameList, addValue);
            }
            return ret;
        }

        /// <summary>
        /// 重複しないディレクトリ名を作る。
        /// 
        /// ワークシートの命名規則はウィンドウズのフォルダ名と似ているので使いまわしても言いけど、
        /// EXCELの命名規則と動いは間を防ぐために今後はこちらを使うこと。
        /// </summary>
        /// <param name="DirectoryName">インポートする名前 マジでインポートする名前</param>
        /// <param name="baseDirectoryName">重複してことを想定する際、重複する名前の基になる部分</param>
        /// <param name="outputDirNameList">重複してるかチェックする相手</param>
        /// <param name="addValue">追加する名前の後ろに文字列追加します。 １から開始してください。</param>
        /// <returns>重複してるかどうかチェック済みのディレクトリ名</returns>
        public static string editSameFolderName(string DirectoryName, string baseDirectoryName, List<string> outputDirNameList, int addValue)
        {
            // Same recursion as editSameWorkSheetName without any length limit; the list is only
            // read.
            string ret = DirectoryName;
            if (outputDirNameList.Contains(DirectoryName))
            {
                // Example: base "out" with addValue 1 yields "out(1) "; if that is taken too, the
                // call recurses with 2.
                ret = baseDirectoryName + "(" + addValue.ToString() + ") ";
                addValue++;

                ret = editSameFolderName(ret, baseDirectoryName, outputDirNameList, addValue);
            }
            return ret;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Normalization()
        {
        }
    }
}
