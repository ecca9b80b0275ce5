/*
 * Maps each ReadErrorType value to a fixed Japanese message held in public constants, for display
 * of read errors.
 */
namespace Definition
{
    /// <summary>
    /// 読取エラー詳細メッセージ
    /// </summary>
    public class ReadErrorMessage
    {
        //エラー無し
        public const string noError = "エラー無し";

        //画像変換エラー
        public const string nomarkError = "画像変換エラー";

        //型番認識エラー
        public const string multiMarkError = "型番認識エラー";

        //ページエラー
        public const string markCountError = "ページ不整合エラー";


        //補正点取得エラー
        public const string adjustPointError = "補正点取得エラー";


        //ZipLib展開エラー
        public const string failureOpenZIP = "ZIPファイル展開エラー";

        //PDF変換エラー
        public const string failureConvertPDF = "PDFファイル変換エラー";

        //画像ファイル移動エラー
        public const string failureMoveImageFile = "画像ファイル移動エラー";

        /// <summary>
        /// The constant returned is fixed by this switch, not by name, e.g. ImageConversionError
        /// returns nomarkError and PageError returns markCountError.
        /// </summary>
        public static string GetReadErrorMessage(Definition.Enums.ReadErrorType readErrorType)
        {
            switch (readErrorType)
            {
                case Enums.ReadErrorType.NoError:
                    return noError;
                case Enums.ReadErrorType.ImageConversionError:
                    return nomarkError;
                case Enums.ReadErrorType.SheetTypeError:
                    return multiMarkError;
                case Enums.ReadErrorType.PageError:
                    return markCountError;
                case Enums.ReadErrorType.AdjustPointError:
                    return adjustPointError;
                case Enums.ReadErrorType.FailureOpenZIP:
                    return failureOpenZIP;
                case Enums.ReadErrorType.FailureConvertPDF:
                    return failureConvertPDF;
                case Enums.ReadErrorType.FailureMoveImageFile:
                    return failureMoveImageFile;
                default:
                    break;
            }
            // Any value without a case, including an integer cast to ReadErrorType that names no
            // member, returns an empty string.
            return "";
        }
    }
}
