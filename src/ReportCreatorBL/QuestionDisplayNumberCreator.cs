/*
 * Builds the display label for a range of questions from a DataTable whose first column holds
 * question names. Only the first and last rows are read: the start label alone when there is one
 * row, otherwise "start-end". The public methods differ only in how each name becomes a label: its
 * 1-based position in the entity's question-name list, the name with "設問" removed, a katakana
 * conversion, or the raw name. getQuestionNumber does the position lookup for the public methods
 * that use positions. An empty table throws when Rows[0] is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// All members are static and the class holds no state, so its methods can be called in any
    /// order.
    /// </summary>
    class QuestionDisplayNumberCreator
    {
        #region 2020/03/12 メイン管挿入
        /// <summary>
        /// 表示用の順番を算出する
        /// </summary>
        public static string GetDisplayNumber_master(DataTable questionNameDt, QuestionSettingEntity qEntity, string questionNameTypeOptionName, bool isBigQuestion)
        {
            //開始番号
            string displayNoStart = questionNameDt.Rows[0][0].ToString();

            // Big questions keep their own name text, so "設問3" becomes "3". Other levels become a
            // position number looked up in the entity's list.
            if (isBigQuestion)
            {
                //大問の場合は単純に取得するだけ
                displayNoStart = displayNoStart.Replace("設問", "");
            }
            else
            {
                //中問以降の場合は、beginQNameとendQNameが何番目に位置するかを取得し、その番号を表示用の値とします。
                displayNoStart = getQuestionNumber(displayNoStart, qEntity).ToString();
            }

            // Katakana conversion runs after the number is derived, so both branches above feed
            // the same converter.
            if (questionNameTypeOptionName == "1")
            {
                //オプションが設問名:カナの場合は設問番号をカナに変換
                displayNoStart = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(displayNoStart);
            }

            string displayNo = displayNoStart;

            //２つ以上で表示している場合のみ
            if (questionNameDt.Rows.Count > 1)
            {
                //終了番号
                string displayNoEnd = questionNameDt.Rows[questionNameDt.Rows.Count - 1][0].ToString();

                // The end label goes through the same steps as the start, so rows "設問2" … "設問5"
                // give "2-5". Rows between the first and last are never read.
                if (isBigQuestion)
                {
                    //大問の場合は単純に取得するだけ
                    displayNoEnd = displayNoEnd.Replace("設問", "");
                }
                else
                {
                    //中問以降の場合は、beginQNameとendQNameが何番目に位置するかを取得し、その番号を表示用の値とします。
                    displayNoEnd = getQuestionNumber(displayNoEnd, qEntity).ToString();
                }

                if (questionNameTypeOptionName == "1")
                {
                    //オプションが設問名:カナの場合は設問番号をカナに変換
                    displayNoEnd = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(displayNoEnd);
                }

                displayNo += "-" + displayNoEnd;
            }

            return displayNo;

        }
        #endregion
        /// <summary>
        /// Every label comes from the position lookup, so both end names must be in the entity's
        /// list or the call throws.
        /// </summary>
        public static string GetDisplayNumber(DataTable questionNameDt, QuestionSettingEntity qEntity)
        {
            //開始番号
            string displayNoStart = questionNameDt.Rows[0][0].ToString();
            //beginQNameとendQNameが何番目に位置するかを取得し、その番号を表示用の値とします。
            string displayNo = getQuestionNumber(displayNoStart, qEntity).ToString();

			//２つ以上で表示している場合のみ
			if (questionNameDt.Rows.Count > 1)
			{
				//終了番号
				string displayNoEnd = questionNameDt.Rows[questionNameDt.Rows.Count - 1][0].ToString();
				// With a list [A, B, C, D] and rows B..D, the result is "2-4".
				displayNo += "-" + getQuestionNumber(displayNoEnd, qEntity).ToString();
			}

			return displayNo;
        }

        /// <summary>
        /// Linear search that returns the 1-based index of the first exact, case-sensitive match,
        /// so a duplicated name resolves to its earliest position.
        /// </summary>
        private static int getQuestionNumber(string questionName, QuestionSettingEntity qEntity)
        {
            List<string> qNameList = qEntity.GetQuestionNamelist();

            for (int i = 0; i < qNameList.Count; i++)
            {
                if (qNameList[i] == questionName)
                {
                    return i + 1;
                }
            }

            // Reached when the name is absent, and also when the list is empty.
            throw (new ArgumentOutOfRangeException());
        }

        /// <summary>
        /// Names go straight to the katakana converter with no position lookup, so they need not be
        /// in the entity's list.
        /// </summary>
        public static string GetDisplayNumber_Kana(DataTable questionNameDt, QuestionSettingEntity qEntity)
        {
            //開始番号
            string displayNoStart = questionNameDt.Rows[0][0].ToString();
            //beginQNameとendQNameのカタカナに変換します。
            string displayNo = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(displayNoStart);

            if (questionNameDt.Rows.Count > 1)
            {
                //終了番号
                string displayNoEnd = questionNameDt.Rows[questionNameDt.Rows.Count - 1][0].ToString();
                displayNo += "-" + QuestionNameConverter.ConvertQuestionNameNumberToKatakana(displayNoEnd);
            }

            return displayNo;
        }

        /// <summary>
        /// Raw names are used unchanged, so a single row returns just that name.
        /// </summary>
        public static string GetDisplayName(DataTable questionNameDt)
        {
            //開始番号
            string displayNoStart = questionNameDt.Rows[0][0].ToString();
            string displayNo = displayNoStart;

            if (questionNameDt.Rows.Count > 1)
            {
                //終了番号
                string displayNoEnd = questionNameDt.Rows[questionNameDt.Rows.Count - 1][0].ToString();
                displayNo += "-" + displayNoEnd;
            }

            return displayNo;
        }
    }
}
