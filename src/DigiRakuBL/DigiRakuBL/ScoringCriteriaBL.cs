/*
 * Converts between a question's scoring criteria table and score strings of the form
 * prefix[id,id,...]. The prefix is the correct, incorrect or partial symbol, and each bracketed
 * ScoringCriteriaID appears once per use. A string is parsed into a copy of the criteria table
 * with a decimal Count column, and the total is the sum of Score times Count. The string is then
 * rebuilt from those counts, so SetCorrect and SetIncorrect work by editing counts between these
 * two steps. judgeByUser sums the criteria scores, judgeByUser_PluralMarkChoice adds them to the
 * allotment, and any other scoring type throws ArgumentException.
 */
using CommonXDAO;
using Core;
using Definition.QuestionSetting;
using System;
using System.Data;
using System.Linq;

namespace DigiRakuBL
{
    public class ScoringCriteriaBL
    {

        /// <summary>
        /// Reads the criteria rows for one question; the DAO is disposed before the table is
        /// returned.
        /// </summary>
        public static DataTable GetScoringCriteriaTable(string connectionString, long questionID)
        {
            DataTable result;

            using (ScoringCriteriaDAO scoring_dao = new ScoringCriteriaDAO(connectionString))
            {
                result = scoring_dao.GetScoringCriteria(questionID);
            }

            return result;
        }

        /// <summary>
        /// 文字列から採点結果を取得
        /// </summary>
        /// <param name="scoreStr"></param>
        /// <param name="scoringCriteriaTable"></param>
        /// <param name="allotment"></param>
        /// <param name="scoringType"></param>
        /// <returns></returns>
        public static decimal? GetScoreFromScoreString(string scoreStr, DataTable scoringCriteriaTable, decimal allotment, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // A null, empty or whitespace string means the cell is unscored, so the result is null
            // rather than 0.
            if (!string.IsNullOrWhiteSpace(scoreStr))
            {
                // Parses the string into per-criterion counts, then totals them, e.g. "P[3,3,5]"
                // counts criterion 3 twice and 5 once.
                return CulcTotalScore(CreateScoringCriteriaCountTable(scoreStr, scoringCriteriaTable, scoringType), allotment, scoringType);
            }
            return null;
        }

        /// <summary>
        /// 配点区分別使用数テーブルを生成
        /// </summary>
        /// <param name="scoreStr"></param>
        /// <param name="scoringCriteriaTable"></param>
        /// <param name="scoringType"></param>
        /// <returns></returns>
        private static DataTable CreateScoringCriteriaCountTable(string scoreStr, DataTable scoringCriteriaTable, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // The caller's criteria table is copied, so adding and editing Count never changes it.
            DataTable countTable = scoringCriteriaTable.Copy();
            if (!countTable.Columns.Contains("Count"))
            {
                countTable.Columns.Add("Count", typeof(decimal));
            }
            foreach (DataRow row in countTable.Rows)
            {
                // Every count starts at zero, so criteria absent from the string contribute
                // nothing to the total.
                row.SetField("Count", 0M);
            }

            //スコアがない場合はそのまま
            if (!string.IsNullOrEmpty(scoreStr))
            {
                //配点からの減点方式で×だけの場合は不正解の区分を使用
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice && scoreStr == "×")
                {
                    // First throws when no criterion has the Text "不正解", so a plural-mark question
                    // needs that row for a bare "×".
                    long incorrectID = Convert.ToInt64(scoringCriteriaTable.AsEnumerable().Where(r => r["Text"].ToString() == "不正解").First()["ScoringCriteriaID"]);
                    scoreStr = "×[" + incorrectID.ToString() + "]";
                }

                //括弧が含まれる? 
                if (scoreStr.Contains('['))
                {
                    // Keeps the text after the first '[' and drops the last character, assumed to
                    // be ']'; e.g. "P3[3,3,5]" becomes "3,3,5". A string with no '[' keeps all
                    // counts at zero.
                    scoreStr = scoreStr.Substring(scoreStr.IndexOf('[') + 1);
                    scoreStr = scoreStr.Substring(0, scoreStr.Length - 1);
                    if (!string.IsNullOrWhiteSpace(scoreStr))
                    {
                        foreach (string scoringCriteriaIDot in scoreStr.Split(','))
                        {
                            // An ID that is not numeric throws a FormatException here.
                            long scoringCriteriaID = Convert.ToInt64(scoringCriteriaIDot);
                            var row = countTable.AsEnumerable().Where(r => Convert.ToInt64(r.Field<object>("ScoringCriteriaID")) == scoringCriteriaID).FirstOrDefault();
                            // IDs with no matching criterion are skipped, and a repeated ID raises
                            // its count once per occurrence.
                            if (row != null)
                            {
                                row.SetField("Count", Convert.ToDecimal(row.Field<object>("Count")) + 1);
                            }
                        }
                    }
                }
            }
            return countTable;
        }

        /// <summary>
        /// 使用数カウントテーブルから得点を計算
        /// </summary>
        /// <param name="scoringCriteriaCountTable"></param>
        /// <param name="allotment"></param>
        /// <param name="scoringType"></param>
        /// <returns></returns>
        private static decimal CulcTotalScore(DataTable scoringCriteriaCountTable, decimal allotment, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            decimal result;
            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    // Score is read as a string and converted, while Count must be decimal, which
                    // the count-table builder guarantees when it adds that column.
                    result = scoringCriteriaCountTable.AsEnumerable().Sum(r => Convert.ToDecimal(r.Field<string>("Score")) * r.Field<decimal>("Count"));
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    result = allotment;
                    // The criteria scores are added to the full allotment, so negative scores
                    // reduce it; e.g. allotment 5, Score -2 used once and Score -1 used twice
                    // gives 5 - 2 - 2 = 1.
                    result += scoringCriteriaCountTable.AsEnumerable().Sum(r => Convert.ToDecimal(r.Field<string>("Score")) * r.Field<decimal>("Count"));
                    break;
                default:
                    throw new ArgumentException();
            }
            //得点が0未満なら0点にする
            if(result < 0M)
            {
                // A total below zero is clamped, so deductions can never give a negative score.
                return 0M;
            }
            return result;
        }

        /// <summary>
        /// 使用数から独自表記を生成
        /// </summary>
        /// <param name="scoringCriteriaCountTable"></param>
        /// <param name="allotment"></param>
        /// <param name="scoringType"></param>
        /// <returns></returns>
        public static string GetScoreStringFromTable(DataTable scoringCriteriaCountTable, decimal allotment, QuestionSettingEntity.ScoringTypeEnum scoringType, string symbolCorrect, string symbolIncorrect, string symbolPartial)
        {
            //得点の部分の生成
            decimal total_score = CulcTotalScore(scoringCriteriaCountTable, allotment, scoringType);
            string result;
            // The symbol is picked from the clamped total. A total of at least the allotment
            // counts as correct, including 0 when the allotment is 0, and zero or less counts as
            // incorrect. Anything between gets the partial symbol followed by the number, e.g.
            // total 3 of 5 gives symbolPartial + "3".
            if (total_score >= allotment)
            {
                //部分点が配点と同じ場合は正解とする
                result = symbolCorrect;
            }
            else if (total_score <= 0M)
            {
                result = symbolIncorrect;
            }
            else
            {
                result = symbolPartial + total_score.ToString();
            }

            //括弧内のデータ部分生成
            string dataStr = "";
            foreach (DataRow row in scoringCriteriaCountTable.Rows)
            {
                long scoringCriteriaID = Convert.ToInt64(row.Field<object>("ScoringCriteriaID"));
                decimal count = Convert.ToDecimal(row.Field<object>("Count"));
                // Each ID is written once per count, and a fractional count is rounded up by the
                // loop, e.g. 1.5 writes the ID twice.
                for (int i = 0; i < count; i++)
                {
                    dataStr += scoringCriteriaID.ToString();
                    dataStr += ",";
                }
            }
            //末尾の,を除去
            if (dataStr.Length > 0)
            {
                dataStr = dataStr.Substring(0, dataStr.Length - 1);
            }
            // With no counts the suffix is an empty "[]", so the string still has brackets; e.g.
            // counts {3:2, 5:1} and total 3 of 5 give symbolPartial + "3[3,3,5]".
            return result + "[" + dataStr + "]";

        }
        
        /// <summary>
        /// 入力欄を正解にする
        /// </summary>
        /// <param name="scoringCriteriaTable"></param>
        /// <param name="scoreStr"></param>
        /// <param name="scoringType"></param>
        /// <param name="allotment"></param>
        /// <returns></returns>
        public static string SetCorrect(DataTable scoringCriteriaTable, string scoreStr, QuestionSettingEntity.ScoringTypeEnum scoringType, decimal allotment, string symbolCorrect, string symbolIncorrect, string symbolPartial)
        {
            // The existing string is parsed first so that counts the rules below leave alone are
            // kept.
            DataTable table = CreateScoringCriteriaCountTable(scoreStr, scoringCriteriaTable, scoringType);

            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    //正得点がひとつだけ押されている状態にする
                    foreach (DataRow row in table.Rows)
                    {
                    // Each positive criterion is set to one use and each negative criterion to
                    // none, while zero-score criteria keep their parsed counts.
                    decimal score = Convert.ToDecimal(row.Field<object>("Score"));
                    if (score > 0M)
                    {
                        row.SetField("Count", 1M);
                    }
                    else if (score < 0M)
                    {
                        row.SetField("Count", 0M);
                    }
                }

                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    //全部0になる
                    foreach (DataRow row in table.Rows)
                    {
                        // With every deduction cleared the total equals the allotment, which
                        // always yields the correct symbol with an empty bracket.
                        row.SetField("Count", 0M);
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            return GetScoreStringFromTable(table, allotment, scoringType, symbolCorrect, symbolIncorrect, symbolPartial);

        }

        /// <summary>
        /// 入力欄を不正解にする
        /// </summary>
        /// <param name="scoringCriteriaTable"></param>
        /// <param name="scoreStr"></param>
        /// <param name="scoringType"></param>
        /// <param name="allotment"></param>
        /// <returns></returns>
        public static string SetIncorrect(DataTable scoringCriteriaTable, string scoreStr, QuestionSettingEntity.ScoringTypeEnum scoringType, decimal allotment, string symbolCorrect, string symbolIncorrect, string symbolPartial)
        {
            // As in SetCorrect, counts the rules below do not touch stay as parsed from the
            // existing string.
            DataTable table = CreateScoringCriteriaCountTable(scoreStr, scoringCriteriaTable, scoringType);
            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    //正得点を押されていない状態にする
                    foreach (DataRow row in table.Rows)
                    {
                        // Positive criteria are cleared, while negative and zero-score criteria
                        // keep their counts, so the total drops to zero or below and is clamped to
                        // 0.
                        if (Convert.ToDecimal(row.Field<object>("Score")) > 0M)
                        {
                            row.SetField("Count", 0M);
                        }
                    }

                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    //不正解の区分を1にする
                    foreach (DataRow row in table.Rows)
                    {
                        // Only criteria whose Text is "不正解" are set to one use; other deductions
                        // keep their parsed counts.
                        if (row.Field<string>("Text") == "不正解")
                        {
                            row.SetField("Count", 1M);
                        }
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            return GetScoreStringFromTable(table, allotment, scoringType, symbolCorrect, symbolIncorrect, symbolPartial);

        }

        /// <summary>
        /// Strips the bracketed criteria list for display, e.g. "P3[3,3,5]" shows "P3"; null or
        /// empty input gives an empty string, and a value without '[' is returned as is.
        /// </summary>
        public static string CreateDisplayCellValue(string cellValue)
        {
            if (string.IsNullOrEmpty(cellValue))
            {
                return "";
            }

            if(cellValue.Contains('['))
            {
                return cellValue.Substring(0, cellValue.IndexOf('['));
            }
            return cellValue;
        }
    }
}
