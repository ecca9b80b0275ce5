/*
 * Exception for one stamp that failed to load; it keeps the StampData so ToString can append it as
 * XML.
 */
using System;
using System.Text;

namespace DigiRakuCore
{
    public class StampLoadException : Exception
    {
        public StampData ErrorStampData { get; private set; }
        public StampLoadException(string message, StampData errorStampData, Exception innerException) : base(message, innerException)
        {
            this.ErrorStampData = errorStampData;
            return;
        }

        /// <summary>
        /// 例外に関する情報を Unicode 形式の文字列で作成して返します。
        /// </summary>
        /// <returns>例外に関する情報を Unicode 形式で表現したもの。</returns>
        public override string ToString()
        {
            // Writes the base text, then the stamp's XML between marker lines. ErrorStampData must
            // not be null, or building this text throws.
            var sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            sb.AppendLine();
            sb.AppendLine($"--- 読み込みに失敗したスタンプ ---");
            this.ErrorStampData.WriteXml(sb);
            sb.AppendLine($"--- 読み込みに失敗したスタンプの終わり ---");
            return sb.ToString();
        }
    }
}
