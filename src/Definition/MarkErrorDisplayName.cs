/*
 * Defines constant display names for mark error kinds, including a separate set for the voting
 * software. MarkErrorTypeToString maps an ErrorJudgeType to one of these names. For the name list
 * type, the result also depends on the application display name read from app config.
 */
using static Definition.Enums;
using Core;

namespace Definition
{
    //エラー種別ごとの表示名を管理するクラス
    //設計者のみ、定義の変更が可能

    public class MarkErrorDisplayName
    {
        //Errorナシ
        public const string noError = "エラー無し";
        //空欄エラー
        public const string nomarkError = "空欄エラー";
        //マルチマークエラー
        public const string multiMarkError = "マルチマークエラー";
        //選択肢数不一致
        public const string markCountError = "選択数不一致エラー";
        //桁数エラー
        public const string markDigitError = "桁数エラー";
        //数値範囲外エラー
        public const string markRangeError = "数値範囲外エラー";
        //カナ変換エラー
        public const string kanaConversionError = "カナ変換エラー";
        //フォーマットエラー
        public const string markFormatError = "フォーマットエラー";
        //マーク不一致エラー
        public const string matchValueError = "マーク不一致エラー";
        //重複エラー
        public const string duplicationError = "重複エラー";
        //名簿不一致エラー
        public const string nameListError = "名簿不一致エラー";
        //複数候補エラー
        public const string multiSelectionForDigitalMark = "複数候補エラー";
        //事後デジマ未採点
        public const string notScoring = "未採点";
        //エラー条件付き未マークエラー
        public const string markErrorRequirement = "条件付きマークエラー";
        //進路希望欄マークエラー
        public const string futureCourseMarkError = "進路希望欄マークエラー";
        //採点欄空欄マークエラー
        public const string scoreMarkNomarkError = "採点欄空欄マークエラー";
        //採点欄マークエラー
        public const string scoreMarkError = "採点欄マークエラー";
        //記述欄未入力
        public const string blankFreeField = "記述欄未入力エラー";
        //科目マスタ不一致
        public const string subjectMasterError = "科目マスタ不一致エラー";
        //デジ楽アンケート用
        public const string digiRakuQuestionnaireNoAnswerError = "無回答エラー";

        //投票ソフト用
        public const string markFormatError_ElectionManager = "投票者番号エラー";
        public const string duplicationError_ElectionManager = "投票者番号重複エラー";
        public const string nameListError_ElectionManager = "投票者名簿不一致エラー";
        public const string nomarkError_ElectionManager = "白票";
        public const string markCountError_ElectionManager = "有効投票数エラー";



        /// <summary>
        /// Each listed type returns one constant without any lookup. The only exception is
        /// nameListError, whose result is decided at call time from configuration.
        /// </summary>
        public static string MarkErrorTypeToString(Enums.ErrorJudgeType markErrorType)
        {
            switch (markErrorType)
            {
                case ErrorJudgeType.noError:
                    return noError;
                case ErrorJudgeType.noMarkError:
                    return nomarkError;
                case ErrorJudgeType.multiMarkError:
                    return multiMarkError;
                case ErrorJudgeType.markCountError:
                    return markCountError;
                case ErrorJudgeType.markDigitError:
                    return markDigitError;
                case ErrorJudgeType.markRangeError:
                    return markRangeError;
                case ErrorJudgeType.kanaConversionError:
                    return kanaConversionError;
                case ErrorJudgeType.markFormatError:
                    return markFormatError;
                case ErrorJudgeType.matchValueError:
                    return matchValueError;
                case ErrorJudgeType.duplicationError:
                    return duplicationError;
                case ErrorJudgeType.nameListError:
                    // ApplicationDisplayName is read from app config on every call, with an empty
                    // default. When it equals the literal below, the subject master text is
                    // returned; in every other case, including a missing key, the name list text
                    // is returned.
                    string applicationDisplayName = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty);

                    if (applicationDisplayName == "授業アンケート実施ソフト")
                    {
                        return subjectMasterError;
                    }
                    else {
                        return nameListError;
                    }
                case ErrorJudgeType.multiSelectionForDigitalMark:
                    return multiSelectionForDigitalMark;
                case ErrorJudgeType.notScoring:
                    return notScoring;
                case ErrorJudgeType.digiRakuQuestionnaireNoAnswer:
                    return digiRakuQuestionnaireNoAnswerError;
                case ErrorJudgeType.markErrorRequirement:
                // Both requirement variants share one display name, so a caller cannot tell them
                // apart from the returned text alone.
                case ErrorJudgeType.markErrorRequirement2:
                    return markErrorRequirement;
                case ErrorJudgeType.blankFreeField:
                    return blankFreeField;

            }
            // Any ErrorJudgeType without a case above leaves the switch and gets an empty string,
            // so callers should expect "" for unmapped types rather than an exception.
            return "";
        }

    }
}
