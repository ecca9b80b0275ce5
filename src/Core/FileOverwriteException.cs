using System;

namespace Core
{
    /// <summary>
    /// ファイルへ上書き保存を行えない時
    /// </summary>
    public class FileOverwriteException : Exception
    {
        /// <summary>
        /// ファイルの上書きを行えません。
        /// </summary>
        public FileOverwriteException() : base("ファイルの上書きを行えません。") { }

        /// <summary>
        /// その下に例外Exを表示する
        /// </summary>
        /// <param name="ex"></param>
        public FileOverwriteException(Exception ex) : base("ファイルの上書きを行えません。" + Environment.NewLine + ex.Message, ex) { }

    }
}
