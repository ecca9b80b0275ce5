/*
 * Normalises imported answer data against the choices defined for each category. AdjustSeikai
 * pairs each choices row with the import row at the same index. It rewrites every comma-separated
 * correct answer to the exact spelling of the matching choice, allowing for full-width/half-width
 * and case differences. ConvertNarrow trims a column and converts it to half-width in place. Both
 * methods modify the rows of the passed table directly.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace Definition.QuestionSetting
{
    public class ImportValueAdjuster
    {
        /// <summary>
        /// 正解の値を整える
        /// </summary>
        /// <param name="choicesDt">カテゴリと選択肢の情報</param>
        /// <param name="importDt">Excel等インポートテーブル</param>
        /// <param name="seikaiColumnName">正解記入のカラム名</param>
        public void AdjustSeikai(DataTable choicesDt, ref DataTable importDt, string seikaiColumnName)
        {
            //２列目（カテゴリ）ごとに
            for (int choicesRowIndex = 0; choicesRowIndex < choicesDt.Rows.Count; choicesRowIndex++)
            {
                // Rows pair up by position, so the loop stops once the import table has fewer rows
                // than the choices table.
                if (choicesRowIndex >= importDt.Rows.Count)
                {
                    //途中で読み込みを止めたような
                    break;
                }

                DataRow dr = choicesDt.Rows[choicesRowIndex];
                //選択肢（なので解アリ）
                string choices = dr[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices()].ToString();
                //選択肢を|でスプリット
                string[] source_choices = choices.Split(System.Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));

                //正解
                DataRow importDr = importDt.Rows[choicesRowIndex];
                string correct = importDr[seikaiColumnName].ToString().Trim();
                //入力された正解があるかどうか
                string[] correctArray = correct.Split(System.Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                string correctStr = "";
                //ただし、常識的に同じたぶんは存在しない
                ArrayList lst = new ArrayList(source_choices.Length);//正規化した文字。
                // After this loop, lst holds each choice converted to half-width and lowercased.
                // dupzLst holds the forms that two or more choices share, e.g. "A|a" puts "a" in
                // dupzLst.
                ArrayList dupzLst = new ArrayList(source_choices.Length);//重複しているもの。一応一気に

                foreach (string s in source_choices)
                {
                    //全角から半角への
                    string narrow = Strings.StrConv(s, VbStrConv.Narrow, 1041);
                    //小文字に置き換える。
                    string compStr = Strings.StrConv(narrow, VbStrConv.Lowercase, 1041);

                    if (!lst.Contains(compStr))
                    {
                        lst.Add(compStr);
                    }
                    else
                    {
                        dupzLst.Add(compStr);
                    }
                }

                for (int i = 0; i < correctArray.Length; i++)
                {
                    //入力された正解値
                    string compCorrect = correctArray[i].Trim();

                    //全角も考慮
                    //ベースとなる値（スペース削った、半角的な）
                    string narrowCorrect = Strings.StrConv(compCorrect, VbStrConv.Narrow, 1041);
                    //全角にしても考慮
                    string wideCorrect = Strings.StrConv(compCorrect, VbStrConv.Wide, 1041);


                    // For each choice in turn, the exact half-width form is tried first, then the
                    // exact full-width form, then a case-insensitive half-width match. The first
                    // hit replaces the input with that spelling. With choices "Ａ|Ｂ" and input "a",
                    // the third test matches and the input becomes "Ａ".
                    foreach (string s in source_choices)
                    {
                        if (narrowCorrect == s)
                        {
                            compCorrect = narrowCorrect;
                            break;
                        }
                        if (wideCorrect == s)
                        {
                            compCorrect = wideCorrect;
                            break;
                        }

                        //ここからは小文字での比較
                        //入力値を小文字に。
                        string str = Strings.StrConv(s, VbStrConv.Narrow, 1041);
                        string compStr = Strings.StrConv(str, VbStrConv.Lowercase, 1041);

                        // Choices whose normalised form collides are skipped for the
                        // case-insensitive test, so with "A|a" the input must match one of them
                        // exactly.
                        if (!dupzLst.Contains(compStr))
                        {
                            //複数アルファベットの小文字があって、一致してしまうというミス対応
                            string lowerCorrect = Strings.StrConv(narrowCorrect, VbStrConv.Lowercase, 1041);
                            if (compStr == lowerCorrect)
                            {
                                compCorrect = s;
                                break;
                            }
                        }
                    }

                    // An entry that matches no choice is kept as its trimmed input, and results
                    // are rejoined with the comma delimiter.
                    if (correctStr.Length > 0)
                    {
                        correctStr += QuestionSettingEntity.GetDelimiter_Comma();
                    }
                    correctStr += compCorrect;
                }
                importDr[seikaiColumnName] = correctStr;
            }
        }

        /// <summary>
        /// 半角変換する
        /// </summary>
        /// <param name="importDt"></param>
        /// <param name="columnName"></param>
        public void ConvertNarrow(ref DataTable importDt, string columnName)
        {
            foreach (DataRow dr in importDt.Rows)
            {
                // Values are trimmed before conversion, and DBNull cells become "".
                dr[columnName] = Strings.StrConv(dr[columnName].ToString().Trim(), VbStrConv.Narrow, 1041); 
            }
        }
    }
}
