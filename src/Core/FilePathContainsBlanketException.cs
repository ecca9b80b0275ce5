/*
 * Defines the error raised when an output path containing a square bracket is refused.
 */
using System;

namespace Core
{
    /// <summary>
    /// ファイルパス内に大カッコが含まれていて保存できない時
    /// </summary>
    public class FilePathContainsBlanketException : Exception
    {
        public FilePathContainsBlanketException() : base("ファイルパス内に \"[\" , \"]\" 大カッコが含まれています。" + "\r\n" + "ファイル保存できません。") { }
    }
}
