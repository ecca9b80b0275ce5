/*
 * Exception for a failed temporary-file deletion, using one fixed message and optionally wrapping
 * the cause.
 */
using System;

namespace Core.Exceptions
{
		public class TempFileDeleteException : Exception
	{
		// 何も指定していない時のメッセージ
		private const string msg = "一時ファイルの削除に失敗しました。";

		public TempFileDeleteException() : base(msg)
		{ }
		public TempFileDeleteException(Exception innerException): base(msg, innerException)
		{ }
	}
}
