/*
 * Counts examinees who left a question fully unmarked, for a given scoring type.
 * GetNomarkAnswerCount dispatches on the scoring type and hands choice-style types to
 * getNomarkAnswerCount. User-judged types always count zero, and any other type throws. The count
 * reads the exists-flag column that marks whether scan data was matched, and it uses Scorer to get
 * the question columns that big-question settings skip for each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Definition.QuestionSetting;
using Definition;
using QuestionSettingBL;

namespace ReportCreatorBL
{
    internal class NomarkCounter
    {
        public static int GetNomarkAnswerCount(DataTable markValueDt, List<string> questionNamelist, QuestionSettingEntity.ScoringTypeEnum scoringtypeEnum, QuestionSettingEntity questionSettingEntity)
        {
            switch (scoringtypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    return getNomarkAnswerCount(markValueDt, questionNamelist, questionSettingEntity);
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    // マークなし 出力対象外
                    return 0;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A row is counted when it has scanned data, its first question name is not in the row's
        /// skip list, and every listed question cell is null or empty. For questions Q1 and Q2
        /// holding "" and "" the row counts, while "" and "3" does not.
        /// </summary>
        private static int getNomarkAnswerCount(DataTable markValueDt, List<string> questionNamelist, QuestionSettingEntity questionSettingEntity)
        {
            int nomarkAnswerCount = 0;
            // マークシート読み取りリストを参照
            for (int rowIndex = 0; rowIndex < markValueDt.Rows.Count; rowIndex++)
            {
                DataRow dr = markValueDt.Rows[rowIndex];
                // Rows without matched scan data are never counted.
                if (!bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    // データ存在しない場合　カウント外
                    //上記を加味し、カウントしない
                    continue;
                
                // 大問設定した時の番号配列を取得
                List<string> questionNoList = new List<string>();
                // The skip list stays empty when no big-question rows are configured, so a Scorer
                // is only built when such settings exist.
                if (questionSettingEntity.BigQuestionSettingDt.Rows.Count > 0)
                {
                    var scorer = new Scorer(questionSettingEntity);
                    questionNoList = scorer.GetSkipColumnNameList(dr);
                }

                // 未マーク判定
                var No1 = questionNamelist[0].ToString();
                bool isAllNull = true;//全部nullかのフラグ
                bool isSkip = false;//未マークのスキップフラグ

                foreach (var item in questionNamelist)
                {
                    // Only the first question name is tested against the skip list. When it is
                    // listed, the loop stops on its first pass and the row is not counted.
                    if (!questionNoList.Contains(No1))
                    {
                        string value = dr[item].ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            // 入力済み項目がある場合は未マークではない
                            isAllNull = false;
                            break;
                        }
                    }
                    else
                    {
                        isSkip = true;
                        break;
                    }
                    
                }
               
                if (isAllNull && !isSkip)
                {
                    nomarkAnswerCount++;
                }
            }
            return nomarkAnswerCount;
        }


    }
}
