/*
 * Validates question settings and questionnaire items before registration and tells the user
 * through message boxes. CheckRegisterable runs its checks in a fixed order and returns false at
 * the first one that fails or that the user declines. Those checks are: at least one answer or
 * score set, two Yes/No warnings about score and answer mismatches, a blocking check that partial
 * scores stay below the full score, then a scan for special characters in category columns.
 * CheckRegisterable_Questionnaire separately checks questionnaire items for a used question and a
 * set character type.
 */
using Core;
using Core.Forms;
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace QuestionSettingBL
{
    class RegisterableCheckerForQuestionSettingEntity
    {
        /// <summary>
        /// Each failing check shows its own dialog before returning false, so a true result means
        /// every check passed or the user answered Yes to each warning.
        /// </summary>
        public bool CheckRegisterable(DataTable questionSettingDisplayDt, QuestionSettingEntity questionSettingEntity)
        {
            //・一問も「正解」「配点」が設定されていない場合はエラー
            if (!existsCorrectAnswer_OR_Score(questionSettingDisplayDt, questionSettingEntity))
            {
                MessageBox.Show("正解・配点が1問も設定されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // 配点設定の矛盾チェック
            string alert = GetAlert_ExistsScore_AND_NoCorrectAnswer(questionSettingDisplayDt);
            if (alert.Length > 0){
                // Button2, the No button of a Yes/No pair, is passed as the default; answering No
                // stops registration, and Yes moves on to the next check.
                if (MessageForm.Show(alert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No){
                    return false;
                }
            }

            // 配点設定の矛盾チェック
            alert = GetAlert_ExistsCorrectAnswer_AND_NoScore(questionSettingDisplayDt);
            if (alert.Length > 0){
                if (MessageForm.Show(alert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No){
                    return false;
                }
            }

            // 配点設定の矛盾チェック
            alert = GetAlert_More_PartialScore_Than_CorrectScore(questionSettingDisplayDt);
            if (alert.Length > 0){
                // Unlike the two warnings above, this one cannot be overridden: the dialog offers
                // only OK and registration is refused.
                MessageForm.Show(alert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return false;
            }

            //・一覧の通常分類に「'」「.」「/」「,」が入っていたら登録不可
            foreach (DataRow dr_DisplayTable in questionSettingDisplayDt.Rows)
            {
                //一つひとつの分類カラムに対して
                //delQCについてはName列がnullなので、Name列の生データを取得しない
                foreach (DataRow dataRow_delQC in questionSettingEntity.QuestionCategoryDt.Rows)
                {
                    // Rows marked Deleted are skipped because reading their columns throws
                    // DeletedRowInaccessibleException.
                    if (dataRow_delQC.RowState != DataRowState.Deleted)
                    {
                        // Each category's name is used as a column name in the display table;
                        // indexing a name the table lacks throws ArgumentException.
                        string columnName = dataRow_delQC["QUESTIONCATEGORYNAME"].ToString();
                        if (Core.SpecialCharacterChecker.ExistSpecialCharacter(dr_DisplayTable[columnName].ToString()))
                        {
                            MessageBox.Show("分類項目には次の文字は使用できません。" + Environment.NewLine + @"( ) { } [ ] < > "" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// 正解・配点が1問も設定されていなければエラー
        /// </summary>
        /// <param name="questionSettingDisplayDt"></param>
        /// <returns></returns>
        private bool existsCorrectAnswer_OR_Score(DataTable questionSettingDisplayDt, QuestionSettingEntity questionSettingEntity)
        {
            foreach (DataRow dr in questionSettingDisplayDt.Rows)
            {
                string name = dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                string correctAnswer = dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                string score = dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();

                //デジタル得点マーク分類の設問は、正解描きはなく、
                //全てが得点なので例外判定
                if (questionSettingEntity.CheckDegitalScoringMarkCategory(name)){
                    // Rows of a digital scoring mark category have only scores, so they count when
                    // any score split on the comma delimiter is positive, e.g. "0,2" counts
                    // through the 2.
                    string[] scores = score.Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    foreach (string s in scores)
                    {
                        decimal sc = 0;
                        // A part that fails to parse leaves sc at 0, so text never counts as a
                        // score.
                        decimal.TryParse(s, out sc);
                        if (sc > 0){
                            return true;
                        }
                    }
                }
                else{
                    decimal sc = 0;
                    decimal.TryParse(score, out sc);
                    // Other rows count with any non-empty correct answer or a positive score, even
                    // if the other one is blank.
                    if (correctAnswer.Length > 0 || sc > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// 配点はあるのに、正解がないタイプの設問があるか、探す。見つかったら、その設問名と注意文を出す
        /// </summary>
        /// <param name="questionSettingDisplayDt"></param>
        /// <returns></returns>
        private string GetAlert_ExistsScore_AND_NoCorrectAnswer(DataTable questionSettingDisplayDt)
        {
            string alert = "";

            foreach (DataRow dr in questionSettingDisplayDt.Rows)
            {
                // int.Parse throws on an empty or non-numeric scoring type cell, so every display
                // row must hold a numeric scoring type.
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
                {
                    //配点が全員正解の場合のみ、対象となる
                    string CorrectAnser = dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                    string Score = dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    decimal sc = 0;
                    decimal.TryParse(Score, out sc);
                    // Example: score "5" with an empty answer is listed; score "0" or an
                    // unparsable score is not.
                    if (sc > 0 && CorrectAnser.Length < 1)
                    {
                        alert += "\r\n";
                        alert += dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                    }
                }
            }

            if (alert.Length > 0)
            {
                // The notice is added after the loop, so the alert is the notice followed by one
                // question name per line, in row order.
                alert = "配点が設定されていて、正解が設定されていない設問が見つかりました。" + "\r\n" + "\r\n" + "採点タイプを「全員正解」として登録してしまってよろしいでしょうか。" + alert;
            }

            return alert;
        }


        /// <summary>
        /// 正解はあるのに、配点がないタイプ（全員正解）の設問があるか、探す。見つかったら、その設問名と注意文を出す
        /// </summary>
        /// <param name="questionSettingDisplayDt"></param>
        /// <returns></returns>
        private string GetAlert_ExistsCorrectAnswer_AND_NoScore(DataTable questionSettingDisplayDt)
        {
            string alert = "";

            foreach (DataRow dr in questionSettingDisplayDt.Rows)
            {
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
                {
                    //配点が全員正解の場合のみ、対象となる
                    string CorrectAnser = dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                    string Score = dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    decimal sc = 0;
                    decimal.TryParse(Score, out sc);
                    // Unparsable or empty scores count as 0 here. Example: score "" with answer
                    // "AB" is listed, while a one-character answer such as "A" is not, since
                    // Length must exceed 1.
                    if (sc == 0 && CorrectAnser.Length > 1)
                    {
                        alert += "\r\n";
                        alert += dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                    }
                }
            }

            if (alert.Length > 0)
            {
                alert = "正解が設定されていて、配点が設定されていない設問が見つかりました。" + "\r\n" + "\r\n" + "登録してしまってよろしいでしょうか。" + alert;
            }

            return alert;
        }


        /// <summary>
        /// 配点の設定が矛盾している設問があるか、探す。見つかったら、その設問名と注意文を出す
        /// </summary>
        /// <param name="questionSettingDisplayDt"></param>
        /// <returns></returns>
        private string GetAlert_More_PartialScore_Than_CorrectScore(DataTable questionSettingDisplayDt)
        {
            string alert = "";

            foreach (DataRow dr in questionSettingDisplayDt.Rows)
            {
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice){
                    // The ideographic comma 、 and its half-width form ､ are turned into ',' before
                    // splitting, so lists typed with either separator still divide into entries.
                    string[] scores = dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Replace("、",",").Replace("､",",").Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    decimal correctScore = 0;
                    decimal partialScore = 0;
                    for (int i = 0; i < scores.Length; i++)
                    {
                        // A failed TryParse sets partialScore to 0, so a non-numeric entry is read
                        // as zero; in the first position, that makes the full score 0.
                        decimal.TryParse(scores[i], out partialScore);       // 2023.03.02 TryParse()を使用してデータとして残っていた全角カンマを正常に機能するように修正

                        if(i > 0){
                            // Example: "5,3,5" flags only the last entry, and "0,1" is flagged
                            // because 1 ≥ 0. "5,6,7" appends the name twice, once per offending
                            // entry.
                            if (partialScore > 0 && partialScore >= correctScore){
                                alert += "\r\n";
                                alert += dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                            }
                        }
                        else{
                            correctScore= partialScore;
                        }

                    }
                }
            }


            if (alert.Length > 0)
            {
                alert = "部分点の配点が正解の配点以上で設定されている設問が見つかりました。" + "\r\n" + "\r\n" + "正解の配点よりも小さい数値を設定してください。" + alert;
            }

            return alert;
        }


        /// <summary>
        /// アンケートの設問内容がすべて設定されているか、探す。見つかっていなかったら、正しいデータを表示して、登録しないように制御する。
        /// </summary>
        /// <param name="questionnaireTableItems"></param>
        /// <returns></returns>
        public bool CheckRegisterable_Questionnaire(IList<QuestionnaireTableItem> questionnaireTableItems)
        {
            bool existsUsedQuestion = false;

            foreach (QuestionnaireTableItem questionnaireTableItem in questionnaireTableItems)
            {
                // ヘッダは無視する
                if (questionnaireTableItem._answerType != QuestionnaireTableItem.AnswerTypeEnum.Header)
                {
                    // Any non-header item counts, but the loop keeps going so the character type
                    // check below still sees every item.
                    existsUsedQuestion = true;
                }
                    
                // 選択設問で文字種類が未入力
                if (questionnaireTableItem._answerType == QuestionnaireTableItem.AnswerTypeEnum.OneCharacterInBlock)
                {
                    if (questionnaireTableItem._characterRecognitionType == QuestionnaireTableItem.CharacterRecognitionTypeEnum.NoUsed)
                    {
                        MessageBox.Show("選択設問で文字種類が設定されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                }
            }

            if (!existsUsedQuestion)
            {
                MessageBox.Show("使用する設問が1問も設定されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            return true;
        }
    }
}
