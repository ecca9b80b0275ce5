/*
 * Computes per-subject statistics (mean, population standard deviation, maximum, minimum) and an
 * examinee's deviation value for report cells, and adds up an examinee's weighted total for an
 * exam type. The mean, deviation-value and standard-deviation methods share the cached two-row
 * table aveDevDt: row 0 holds each subject column's mean and row 1 its standard deviation. It is
 * rebuilt when it is missing, when dt carries the property column, or when the previous build was
 * filtered (aveDevDtFiltered); otherwise an earlier unfiltered build is reused. The total methods
 * select exam-type rows by unit id and exam id. For each row they split its test ids, weight each
 * test score, sort the scores in descending order and sum the top "choose" of them.
 */
using System;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator
    {
        // aveDevDtが属性別集計で作られたか(そのaveDevDtは全体集計に使い回さない)
        private bool aveDevDtFiltered;

        /// <summary>
        /// 他科目偏差値 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeDeviation_Tests_Sougou_jikosaiten(System.Data.DataTable dt)
        {
            // parentDataunitId is turned into a string here and parsed back to long for each
            // factory call, so it must hold a numeric value or long.Parse throws.
            string unitId = parentDataunitId.ToString();
            // The Kamoku value of dt's first row is used later as a column name in aveDevDt and
            // scoreDt, so dt needs at least one row and that name must exist as a column in both
            // tables.
            string kamoku= dt.Rows[0]["Kamoku"].ToString();

            // スコアデータ
            System.Data.DataTable scoreDt = resultDataFactory.GetScoreDataTable(long.Parse(unitId));
            // A missing score table gives "-" instead of an exception, and the cache is left as it
            // was.
            if (scoreDt == null)
            {
                return "-";
            }

            // 科目点
            System.Data.DataTable subjectScoreDt = resultDataFactory.GetTestMarkValueDataTable(long.Parse(unitId));
            // The subject mark table supplies the values for the mean, while scoreDt supplies the
            // values for the spread and the examinee's own score.
            if (subjectScoreDt == null)
            {
                return "-";
            }

            // 生徒IDを取得し、成績データに絞る
            long examId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            // ヘッダ情報から欠席者情報取得
            bool isAttendance = getExamineeAttendance(long.Parse(unitId),examId);

            ///線利用者データ欠席フラグの設定
            if (!isAttendance)
            {
                // An absent examinee gets "-" before the cache is rebuilt, so an absent row never
                // refreshes aveDevDt.
                return "-";
            }

            /// 偏差値計算式
            /// (自分の得点-平均点)÷標準偏差(標本数基準)×10+50

            // 教科毎の平均点・標準偏差を算出する
            // 他教科は選択による欠席者が発生するため、それをふまえた平均点を算出

            // 属性による除外者を取得する
            System.Collections.Generic.List<long> excludeList = new System.Collections.Generic.List<long>();
            // excludeList stays empty without the property column, and every Contains check below
            // also tests for that column, so nobody is excluded in the unfiltered case.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                excludeList = GetExamineeIdList_Property(dt);
            }

            //初回または属性別集計の場合
            if (this.aveDevDt == null || dt.Columns.Contains(columnName_ExamineePropertyName) || this.aveDevDtFiltered)
            {
                // 平均点・標準偏差合格者の平均点を記録するdtの作成
                aveDevDt = scoreDt.Clone();
                // Clone copies only the column schema, so aveDevDt has the same column order as
                // scoreDt; this lets index i address the same subject in both tables.
                aveDevDt.Rows.Add();
                // The two empty rows hold the results: row 0 is the mean and row 1 is the standard
                // deviation. Columns that match no subject name keep DBNull, which reads back as
                // "".
                aveDevDt.Rows.Add();

                // 教科ごとのデータを平均・標準偏差を計算する
                for (int i = 0; i < aveDevDt.Columns.Count; i++)
                {
                    // 科目リストを取得し平均と標準偏差を算出する
                    string[] kamoArry = getKamokuArry();
                    // getKamokuArry builds a fresh 29-name array on every column pass, and the
                    // inner loop looks for a name equal to the current column name.
                    for (int ii = 0; ii < kamoArry.Length; ii++)
                    {
                        // Only columns whose name exactly equals a listed subject get statistics,
                        // so the id column and other columns stay empty.
                        if (aveDevDt.Columns[i].ColumnName.ToString() == kamoArry[ii].ToString())
                        {
                            // sum and the count start again for each matched subject column.
                            decimal sum = 0;

                            // 科目の合計を求める
                            int kamokuNinsu = 0;
                            // The loop runs over scoreDt's row count but reads subjectScoreDt at
                            // the same index j, so row j of both tables must describe the same
                            // examinee.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 属性による除外対象者は計算対象から除外する
                                if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                // An empty mark means no score and is left out of both the sum and
                                // the count. Example: marks 60, "", 80 give sum 140, count 2 and
                                // mean 70.
                                if (subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString() != "")
                                {
                                    sum += decimal.Parse(subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString());
                                    // kamokuNinsu is the divisor for both the mean and the
                                    // variance. When it stays 0, the break below leaves both cells
                                    // empty, and the callers then return "-" or "".
                                    kamokuNinsu += 1;
                                }
                            }
                            // ゼロ除算対策
                            if (kamokuNinsu == 0) break;

                            // 合計を人数で除算する
                            decimal kamokuHeikin = sum / kamokuNinsu;

                            // 得られた平均を元に標準偏差を算出する
                            // 全体の偏差を計算
                            decimal hensa = 0;
                            // Squared distances from the mean are taken over scoreDt column i,
                            // skipping empty cells and excluded examinees, then divided by the
                            // count (population form). Example: 60 and 80 with mean 70 give 100 +
                            // 100 = 200, and 200 / 2 = 100, so sqrt gives 10.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 配点未入力、配点0、属性による除外対象者はスキップ
                                if (scoreDt.Rows[j][i].ToString() != "")
                                {
                                    // Here the exclusion test sits inside the empty-cell test. An
                                    // excluded examinee is still skipped, just after the emptiness
                                    // check.
                                    if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                    // Each cell is parsed twice from its string form, and a
                                    // non-numeric, non-empty cell makes decimal.Parse throw.
                                    hensa = hensa + (((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin) * ((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin));
                                }
                            }

                            // 標準偏差(標本数基準)
                            double hyoujyunhensa = System.Math.Sqrt((double)hensa / (double)kamokuNinsu);

                            // 平均点と標準偏差を記録する
                            this.aveDevDt.Rows[0][i] = kamokuHeikin.ToString();
                            // Both results are stored as strings, and readers parse them back with
                            // decimal.Parse. The standard deviation goes through double.ToString
                            // before that parse.
                            this.aveDevDt.Rows[1][i] = hyoujyunhensa.ToString();

                            // Once a column has matched a subject, the remaining names are not
                            // checked for that column.
                            break;
                        }
                    }

                }
                // Recording whether this build was filtered forces the next unfiltered call to
                // rebuild, instead of reusing statistics restricted to one attribute group.
                this.aveDevDtFiltered = dt.Columns.Contains(columnName_ExamineePropertyName);
            }

            // 算出した平均と標準偏差を元に偏差値を演算
            if (aveDevDt.Rows[0][kamoku].ToString()=="") return "-";

            // score stays 0 if the examinee's cell cannot be parsed.
            decimal score = 0;
            // The filter compares the display id column with examId as an unquoted number, and
            // only current rows are searched.
            using (var dv = new System.Data.DataView(scoreDt, "[" + Definition.NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examId, "", System.Data.DataViewRowState.CurrentRows))
            {
                // Zero matches or several matches for the examinee both give "-".
                if (dv.Count != 1) return "-";
                // The examinee's own score is taken from scoreDt, the same table the spread was
                // computed from.
                string ScoreKyouka = dv[0][kamoku].ToString();
                // An empty cell or "-1" means no score for this subject.
                if (ScoreKyouka == "" || ScoreKyouka == "-1") return "-";

                // TryParse failing leaves score at 0 instead of throwing.
                decimal.TryParse(ScoreKyouka, out score);
            }

            // 得られた偏差値を元に他教科偏差値を算出する
            decimal hensaScore = score - decimal.Parse(aveDevDt.Rows[0][kamoku].ToString());
            // A score equal to the mean returns the plain string "50" without dividing by the
            // standard deviation.
            if (hensaScore == 0)
            {
                return "50";
            }

            // Example: score 80, mean 70 and standard deviation 10 give 10 / 10 * 10 + 50 = 60.
            // The result is the raw decimal ToString, with no rounding.
            return ((hensaScore / decimal.Parse(aveDevDt.Rows[1][kamoku].ToString()) * 10 + 50).ToString());
        }

        /// <summary>
        /// 他科目 平均 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetAve_Tests_Sougou_jikosaiten(System.Data.DataTable dt)
        {
            // Same inputs and rebuild as the deviation-value method. Both write the shared
            // aveDevDt, so whichever runs first fills the cache for the other.
            string unitId = parentDataunitId.ToString();
            // kamoku selects which column of the mean row is returned at the end.
            string kamoku = dt.Rows[0]["Kamoku"].ToString();

            // スコアデータ
            System.Data.DataTable scoreDt = resultDataFactory.GetScoreDataTable(long.Parse(unitId));
            // A missing table returns "-" before the cache is touched.
            if (scoreDt == null)
            {
                return "-";
            }

            // 科目点
            System.Data.DataTable subjectScoreDt = resultDataFactory.GetTestMarkValueDataTable(long.Parse(unitId));
            // The subject mark table provides the values averaged for the mean row.
            if (subjectScoreDt == null)
            {
                return "-";
            }

            /// 偏差値計算式
            /// (自分の得点-平均点)÷標準偏差(標本数基準)×10+50

            // 教科毎の平均点・標準偏差を算出する
            // 他教科は選択による欠席者が発生するため、それをふまえた平均点を算出

            // 属性による除外者を取得する
            System.Collections.Generic.List<long> excludeList = new System.Collections.Generic.List<long>();
            // The exclusion list is only built when dt has the property column.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                excludeList = GetExamineeIdList_Property(dt);
            }

            //初回または属性別集計の場合
            if (this.aveDevDt == null || dt.Columns.Contains(columnName_ExamineePropertyName) || this.aveDevDtFiltered)
            {
                // 平均点・標準偏差合格者の平均点を記録するdtの作成
                aveDevDt = scoreDt.Clone();
                // These two rows become mean (row 0) and standard deviation (row 1), in the same
                // layout the other statistics methods read.
                aveDevDt.Rows.Add();
                aveDevDt.Rows.Add();

                // 教科ごとのデータを平均・標準偏差を計算する
                for (int i = 0; i < aveDevDt.Columns.Count; i++)
                {
                    // 科目リストを取得し平均と標準偏差を算出する
                    string[] kamoArry = getKamokuArry();
                    // The subject-name list is rebuilt for every column. Only an exact name match
                    // computes statistics.
                    for (int ii = 0; ii < kamoArry.Length; ii++)
                    {
                        // Non-subject columns are skipped and stay empty.
                        if (aveDevDt.Columns[i].ColumnName.ToString() == kamoArry[ii].ToString())
                        {
                            decimal sum = 0;

                            // 科目の合計を求める
                            int kamokuNinsu = 0;
                            // Rows of scoreDt and subjectScoreDt are paired by index j.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 属性による除外対象者は計算対象から除外する
                                if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                // Empty marks are not counted, so the mean is over examinees with
                                // a mark. Example: 50 and 70 give 60.
                                if (subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString() != "")
                                {
                                    sum += decimal.Parse(subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString());
                                    // A count of 0 makes the following break leave the cells
                                    // empty.
                                    kamokuNinsu += 1;
                                }
                            }
                            // ゼロ除算対策
                            if (kamokuNinsu == 0) break;

                            // 合計を人数で除算する
                            decimal kamokuHeikin = sum / kamokuNinsu;

                            // 得られた平均を元に標準偏差を算出する
                            // 全体の偏差を計算
                            decimal hensa = 0;
                            // Population variance over scoreDt column i, divided by the count from
                            // the mean loop.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 配点未入力、配点0、属性による除外対象者はスキップ
                                if (scoreDt.Rows[j][i].ToString() != "")
                                {
                                    // Excluded examinees are skipped inside the non-empty test.
                                    if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                    // The squared distance is built from two parses of the same
                                    // cell.
                                    hensa = hensa + (((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin) * ((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin));
                                }
                            }

                            // 標準偏差(標本数基準)
                            double hyoujyunhensa = System.Math.Sqrt((double)hensa / (double)kamokuNinsu);

                            // 平均点と標準偏差を記録する
                            this.aveDevDt.Rows[0][i] = kamokuHeikin.ToString();
                            // Row 1 receives the double standard deviation as text.
                            this.aveDevDt.Rows[1][i] = hyoujyunhensa.ToString();

                            // Matching stops at the first subject name equal to the column.
                            break;
                        }
                    }

                }
                // A filtered build marks the cache so that a later unfiltered call recomputes it.
                this.aveDevDtFiltered = dt.Columns.Contains(columnName_ExamineePropertyName);
            }

            // Returns the cached mean text for kamoku: "" when the subject had no counted marks,
            // and an exception if kamoku is not a column.
            return aveDevDt.Rows[0][kamoku].ToString();
        }

        /// <summary>
        /// 他科目 最高点 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetMaxpoint_Tests_Sougou_jikosaiten(System.Data.DataTable dt)
        {
            // No cache is used here; the maximum is scanned directly from the subject mark table
            // on each call.
            string unitId = parentDataunitId.ToString();
            // kamoku must be a column of subjectScoreDt.
            string kamoku = dt.Rows[0]["Kamoku"].ToString();

            // スコアデータ
            System.Data.DataTable scoreDt = resultDataFactory.GetScoreDataTable(long.Parse(unitId));
            // A missing score table yields "-".
            if (scoreDt == null)
            {
                return "-";
            }

            // 科目点
            System.Data.DataTable subjectScoreDt = resultDataFactory.GetTestMarkValueDataTable(long.Parse(unitId));
            // A missing mark table yields "-".
            if (subjectScoreDt == null)
            {
                return "-";
            }

            // 属性による除外者を取得する
            System.Collections.Generic.List<long> excludeList = new System.Collections.Generic.List<long>();
            // The exclusion list is filled only when the property column is present.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                excludeList = GetExamineeIdList_Property(dt);
            }

            // The maximum starts at 0, so with no counted marks the result is "0", and negative
            // marks never replace it.
            decimal maxpoint = 0;
            // The loop bound comes from scoreDt, while marks come from subjectScoreDt at the same
            // index.
            for (int j = 0; j < scoreDt.Rows.Count; j++)
            {
                // 配点未入力、配点0、属性による除外対象者はスキップ
                if (subjectScoreDt.Rows[j][kamoku].ToString() != "")
                {
                    // Excluded examinees are skipped after the empty check. Their ids are read
                    // from scoreDt row j.
                    if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;

                    // A non-empty, non-numeric mark makes decimal.Parse throw.
                    decimal point = decimal.Parse(subjectScoreDt.Rows[j][kamoku].ToString());
                    // Example: marks 40, 75, 62 raise maxpoint to 40, then 75, and 62 leaves it.
                    if (maxpoint < point)
                    {
                        maxpoint = point;
                    }
                }
            }

            // The result is the decimal text of the largest counted mark.
            return maxpoint.ToString();
        }

        /// <summary>
        /// 他科目 最低点 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetMinipoint_Tests_Sougou_jikosaiten(System.Data.DataTable dt)
        {
            // Same inputs as the maximum scan, with the comparison reversed.
            string unitId = parentDataunitId.ToString();
            // kamoku names the mark column scanned.
            string kamoku = dt.Rows[0]["Kamoku"].ToString();

            // スコアデータ
            System.Data.DataTable scoreDt = resultDataFactory.GetScoreDataTable(long.Parse(unitId));
            // A missing score table yields "-".
            if (scoreDt == null)
            {
                return "-";
            }

            // 科目点
            System.Data.DataTable subjectScoreDt = resultDataFactory.GetTestMarkValueDataTable(long.Parse(unitId));
            // A missing mark table yields "-".
            if (subjectScoreDt == null)
            {
                return "-";
            }

            // 属性による除外者を取得する
            System.Collections.Generic.List<long> excludeList = new System.Collections.Generic.List<long>();
            // Exclusions apply only with the property column.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                excludeList = GetExamineeIdList_Property(dt);
            }

            // maxpoint here holds the running minimum. It starts at decimal.MaxValue, so when no
            // mark is counted that value's text is returned.
            decimal maxpoint = decimal.MaxValue;
            // Rows are paired by index between scoreDt and subjectScoreDt.
            for (int j = 0; j < scoreDt.Rows.Count; j++)
            {
                // 配点未入力、配点0、属性による除外対象者はスキップ
                if (subjectScoreDt.Rows[j][kamoku].ToString() != "")
                {
                    // Excluded examinees are skipped using the id from scoreDt.
                    if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;

                    // Parsing a non-numeric mark throws.
                    decimal point = decimal.Parse(subjectScoreDt.Rows[j][kamoku].ToString());
                    // Example: marks 40, 75, 32 lower the value to 40, keep it at 75, then lower
                    // it to 32.
                    if (maxpoint > point)
                    {
                        maxpoint = point;
                    }
                }
            }

            // The result is the decimal text of the smallest counted mark.
            return maxpoint.ToString();
        }

        /// <summary>
        /// 他科目 標準偏差 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetDev_Tests_Sougou_jikosaiten(System.Data.DataTable dt)
        {
            // Returns row 1 of the shared cache, rebuilding it under the same three conditions as
            // the other statistics methods.
            string unitId = parentDataunitId.ToString();
            // kamoku selects which standard-deviation cell is returned.
            string kamoku = dt.Rows[0]["Kamoku"].ToString();

            // スコアデータ
            System.Data.DataTable scoreDt = resultDataFactory.GetScoreDataTable(long.Parse(unitId));
            // A missing score table yields "-".
            if (scoreDt == null)
            {
                return "-";
            }

            // 科目点
            System.Data.DataTable subjectScoreDt = resultDataFactory.GetTestMarkValueDataTable(long.Parse(unitId));
            // A missing mark table yields "-".
            if (subjectScoreDt == null)
            {
                return "-";
            }

            /// 偏差値計算式
            /// (自分の得点-平均点)÷標準偏差(標本数基準)×10+50

            // 教科毎の平均点・標準偏差を算出する
            // 他教科は選択による欠席者が発生するため、それをふまえた平均点を算出

            //属性別集計の場合
            if (this.aveDevDt == null || dt.Columns.Contains(columnName_ExamineePropertyName) || this.aveDevDtFiltered)
            {

                // 属性による除外者を取得する
                System.Collections.Generic.List<long> excludeList = new System.Collections.Generic.List<long>();
                // Here the exclusion list is built only inside the rebuild branch, the only place
                // it is used.
                if (dt.Columns.Contains(columnName_ExamineePropertyName))
                {
                    excludeList = GetExamineeIdList_Property(dt);
                }

                // 平均点・標準偏差合格者の平均点を記録するdtの作成
                aveDevDt = scoreDt.Clone();
                // Two result rows: mean first, then standard deviation.
                aveDevDt.Rows.Add();
                aveDevDt.Rows.Add();

                // 教科ごとのデータを平均・標準偏差を計算する
                for (int i = 0; i < aveDevDt.Columns.Count; i++)
                {
                    // 科目リストを取得し平均と標準偏差を算出する
                    string[] kamoArry = getKamokuArry();
                    // Each column is compared with the 29 subject names.
                    for (int ii = 0; ii < kamoArry.Length; ii++)
                    {
                        // Only subject-named columns receive values.
                        if (aveDevDt.Columns[i].ColumnName.ToString() == kamoArry[ii].ToString())
                        {
                            decimal sum = 0;

                            // 科目の合計を求める
                            int kamokuNinsu = 0;
                            // Marks are summed over the row index shared by both tables.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 属性による除外対象者は計算対象から除外する
                                if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                // Empty marks do not count toward the mean.
                                if (subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString() != "")
                                {
                                    sum += decimal.Parse(subjectScoreDt.Rows[j][kamoArry[ii].ToString()].ToString());
                                    // The count is also the divisor of the variance.
                                    kamokuNinsu += 1;
                                }
                            }
                            // ゼロ除算対策
                            if (kamokuNinsu == 0) break;

                            // 合計を人数で除算する
                            decimal kamokuHeikin = sum / kamokuNinsu;

                            // 得られた平均を元に標準偏差を算出する
                            // 全体の偏差を計算
                            decimal hensa = 0;
                            // The exclusion test comes before the empty-cell test in this copy,
                            // which gives the same skipped set.
                            for (int j = 0; j < scoreDt.Rows.Count; j++)
                            {
                                // 配点未入力、配点0、属性による除外対象者はスキップ
                                if (dt.Columns.Contains(columnName_ExamineePropertyName) && excludeList.Contains(long.Parse(scoreDt.Rows[j][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))) continue;
                                // Empty cells in scoreDt are left out of the squared distances.
                                if (scoreDt.Rows[j][i].ToString() != "")
                                {
                                    // Example: 50 and 70 with mean 60 give 100 + 100 = 200, then
                                    // 200 / 2 = 100, and the standard deviation is 10.
                                    hensa = hensa + (((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin) * ((decimal.Parse(scoreDt.Rows[j][i].ToString())) - kamokuHeikin));
                                }
                            }

                            // 標準偏差(標本数基準)
                            double hyoujyunhensa = System.Math.Sqrt((double)hensa / (double)kamokuNinsu);

                            // 平均点と標準偏差を記録する
                            this.aveDevDt.Rows[0][i] = kamokuHeikin.ToString();
                            // The standard deviation is stored as double text.
                            this.aveDevDt.Rows[1][i] = hyoujyunhensa.ToString();

                            // Matching stops after the first equal name.
                            break;
                        }
                    }

                }
                // The filter flag is updated for later calls.
                this.aveDevDtFiltered = dt.Columns.Contains(columnName_ExamineePropertyName);
            }

            // Returns the standard deviation text for kamoku: "" when no marks were counted for
            // that subject.
            return this.aveDevDt.Rows[1][kamoku].ToString();
        }

        /// <summary>
        /// Returns a new array on each call. Its order matters:
        /// GetExamineeScore_Kyouka_Sougou_jikosaiten uses a test id as the index into it, and the
        /// statistics methods match column names against it.
        /// </summary>
        public string[] getKamokuArry()
        {
            // Fixed length 29, with every index from 0 to 28 set below.
            string[] kamo = new string[29];
            kamo[0] = "国語";
            kamo[1] = "現代文";
            kamo[2] = "古文";
            kamo[3] = "漢文";
            kamo[4] = "英語";
            kamo[5] = "英語リスニング";
            kamo[6] = "その他外国語";
            kamo[7] = "数学Ⅰ";
            kamo[8] = "数学Ⅰ・数学A";
            kamo[9] = "数学Ⅱ";
            kamo[10] = "数学Ⅱ・数学B";
            kamo[11] = "物理基礎";
            kamo[12] = "化学基礎";
            kamo[13] = "生物基礎";
            kamo[14] = "地学基礎";
            kamo[15] = "物理";
            kamo[16] = "化学";
            kamo[17] = "生物";
            kamo[18] = "地学";
            kamo[19] = "世界史A";
            kamo[20] = "世界史B";
            kamo[21] = "日本史A";
            kamo[22] = "日本史B";
            kamo[23] = "地理A";
            kamo[24] = "地理B";
            kamo[25] = "現代社会";
            kamo[26] = "倫理";
            kamo[27] = "政治・経済";
            kamo[28] = "倫理、政治・経済";
            return kamo;
        }

        /// <summary>
        /// 受験型名 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string getExamTypeName_Sougou(System.Data.DataTable dt)
        {
            // The number returnNumOnly takes from the exam-type name cell is passed with the unit
            // id to getExamId.
            int examTypeNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            // examid is then matched as a string against the 受験型ID column.
            string examid = getExamId(parentDataunitId, examTypeNum);

            // The filter string is built by concatenating the unit id and exam id inside single
            // quotes.
            System.Data.DataRow[] drs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + examid + "'");
            // No matching rows falls through to the empty string.
            if (drs.Length != 0)
            {
                // Every iteration reads drs[0], so only the first matched row decides the result.
                for (int ii = 0; ii < drs.Length; ii++)
                {
                    // A non-empty 受験型ID on that row returns its 受験型名.
                    if (drs[0]["受験型ID"].ToString() != "")
                    {
                        // The name comes from the first matched row.
                        return drs[0]["受験型名"].ToString();
                    }
                }
            }
            // An empty string means no usable exam-type row was found.
            return "";
        }

        /// <summary>
        /// IF.満点 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string getMaxScore_Sougou(System.Data.DataTable dt)
        {
            // Same exam-id lookup as the exam-type name method.
            int examTypeNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            // examid selects the exam-type rows whose 点数 values are summed.
            string examid = getExamId(parentDataunitId, examTypeNum);

            // Rows are selected by unit id and exam id in a concatenated filter.
            System.Data.DataRow[] drs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + examid + "'");
            // No matching rows gives "-".
            if (drs.Length == 0)
            {
                return "-";
            }
            else
            {
                // total adds up every matched row's 点数.
                decimal total = 0;
                // Example: rows with 200 and 100 give 300.
                for (int i = 0; i < drs.Length; i++)
                {
                    // An empty or non-numeric 点数 makes decimal.Parse throw.
                    total += decimal.Parse(drs[i]["点数"].ToString());
                }
                // The sum is returned as decimal text.
                return total.ToString();
            }
        }

        /// <summary>
        /// 個人帳票　総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeScore_Kyouka_Sougou(System.Data.DataTable dt)
        {
            /// 欠席者処理
            long[] isNotAbsentees = GetExamineeIdList_Attending_Exam(dt);
            // A null attendance list means the examinee set could not be determined, so the result
            // is "-".
            if (isNotAbsentees == null)
            {
                return "-";
            }

            // The examinee id comes from dt's first row.
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //欠席者であるかを確認
            if (examineeId == 0 || !isNotAbsentees.Contains(examineeId))
            {
                // An id of 0, or one missing from the attendee list, is treated as absent.
                return "-";//欠席者の場合
            }


            // 試験型名からIDを取得するための処理
            int examTypeNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            string examid = "";
            // Here the unit id is parsed as int for getExamId, so it must fit in an int.
            examid = getExamId(int.Parse(parentDataunitId.ToString()), examTypeNum);

            // いつでも0のIDから取得するようにする
            System.Data.DataRow[] drs = examTypeds.Tables["tableName_examType"].AsEnumerable().Select(p => new { p, unitID = p.Field<string>("unitID") }).Select(q => new { q, 受験型ID = q.p.Field<string>("受験型ID") }).Where(o => o.q.unitID == parentDataunitId.ToString() && o.受験型ID == examid).Select(r => r.q.p).ToArray();
            // No exam-type rows for this exam gives "-".
            if (drs.Length == 0)
            {
                return "-";
            }

            // 科目毎に得点を取得し合計点に加算する。
            decimal total = 0;
            // Each matched row is one subject entry, and its contribution is added to total.
            for (int subjectNum = 0; subjectNum < drs.Length; subjectNum++)
            {
                // choose is how many test scores are summed for this entry. It stays 1 for "必須" or
                // for a 選択数 containing "文"; in the latter case the text is kept in choose1.
                int choose = 1;
                string choose1 = "";
                if (drs[subjectNum]["選択数"].ToString().Contains("文"))
                {
                    choose1 = drs[subjectNum]["選択数"].ToString();
                }
                else if (drs[subjectNum]["選択数"].ToString() != "必須")
                {
                    // Any other 選択数 must be an integer, or int.Parse throws.
                    choose = int.Parse(drs[subjectNum]["選択数"].ToString());
                }

                // The subject group id is used first, with a fallback to テストID below.
                string test = drs[subjectNum]["教科グループID"].ToString();

                //国語個別対応
                string kokugoKyokaScore = getKokugoKtyokaScore(test, examineeId, choose, choose1);
                // "NoAtt" from getKokugoKtyokaScore makes the whole total "-".
                if (kokugoKyokaScore == "NoAtt")
                {
                    return "-";
                }
                else if (kokugoKyokaScore != "-")
                {
                    // Any other result besides "-" is weighted by getKajyu of 加重, added, and the
                    // per-test loop is skipped for this entry.
                    total = total + (decimal.Parse(kokugoKyokaScore) * getKajyu(drs[subjectNum]["加重"].ToString()));
                    continue;
                }

                // テストID(result_school_displaydt_info)を取得する
                if (test == "")
                {
                    // Without a group id, the entry's own test id list is used.
                    test = drs[subjectNum]["テストID"].ToString();
                }

                // Each comma-separated id is one test, and it must parse as long.
                string[] testIDs = test.Split(','); // 科目で複数ある場だ合のカンマ区切りを配列

                // One slot per test id. Slots never written stay 0 and are still part of the sort.
                decimal[] list = new decimal[testIDs.Length];
                decimal tmpTotal = 0;
                decimal ScoreTmpTotal = 0;
                decimal testTotal = 0;

                // Each test adds a weighted score to its slot, or accumulates toward a combined
                // slot.
                for (int i2 = 0; i2 < testIDs.Length; i2++)
                {
                    bool isJuninNashi = false;
                    // A non-numeric id throws here.
                    long TestId = long.Parse(testIDs[i2].ToString());

                    // 対象テストの配点「result_score」を取得する
                    System.Data.DataTable scoreOneDt = resultDataFactory.GetTestScoreDataTable(TestId);
                    // 対象テストの自己採点「result_test_fast_ans」を取得する
                    System.Data.DataTable fastAnsOneDt = resultDataFactory.GetfirstAnsDataTable(TestId);

                    //成績データがなければ終了
                    if (scoreOneDt == null) continue;

                    // onetestScore is this test's weighted score, possibly including the
                    // self-score marker.
                    decimal onetestScore = 0;

                    //-------------------------------------------------------
                    /// 試験を受けていない場合
                    //-------------------------------------------------------
                    examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                    // ScoreTmp stays 0 if the score text cannot be parsed.
                    decimal ScoreTmp = 0;

                    //上記で取得したスコア情報のシートから生徒idが等しい行を取得
                    System.Data.DataRow[] scoreRo = scoreOneDt.AsEnumerable().Select(p => new { p, displayDtId = p.Field<long>(Definition.NamelistEntity.GetColumnName_displayDt_Id()) }).Where(q => q.displayDtId == examineeId).Select(r => r.p).ToArray();


                    // Tests with no single row for the examinee, or with existsExamineeData false,
                    // are skipped and leave their slot at 0.
                    if (scoreRo.Length != 1 || scoreRo[0]["existsExamineeData"].ToString() == bool.FalseString) continue;//試験にエントリーしていない場合は集計しない

                    //点数取得
                    string scoreTmpValue = scoreRo[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                    // TryParse failure leaves ScoreTmp at 0.
                    decimal.TryParse(scoreTmpValue, out ScoreTmp);

                    //-------------------------------------------------------
                    /// 自己採点済みか確認する
                    //-------------------------------------------------------
                    if (fastAnsOneDt != null)
                    {
                        System.Data.DataRow[] fastAnsRo = fastAnsOneDt.AsEnumerable().Select(p => new { p, displayDtId = p.Field<long>(Definition.NamelistEntity.GetColumnName_displayDt_Id()) }).Where(q => q.displayDtId == examineeId).Select(r => r.p).ToArray();

                        // A single answer row with isFirstAns "1" marks the test as self-scored.
                        if (fastAnsRo.Length == 1 && fastAnsRo[0]["isFirstAns"].ToString() == "1")
                        {
                            // The marker 100000 lifts self-scored results above all others in the
                            // sort. Example: 60 with weight 1 becomes 100060.
                            onetestScore += ScoreTmp * getKajyu(drs[subjectNum]["加重"].ToString()) + 100000;
                            // The flag stops the plain weighted score below from being added a
                            // second time.
                            isJuninNashi = true;
                        }
                    }
                    // Tests that are not self-scored add only the weighted score.
                    if (!isJuninNashi)//第１回 or 第２回以降
                    {
                        onetestScore += ScoreTmp * getKajyu(drs[subjectNum]["加重"].ToString());
                    }

                    // 配点と加重を元に得点の算出をしているが、SQLと親和性の高い列指向志向のため、配列に格納する

                    // 教科グループIDがないかを確認（テストIDしかなければ返却）
                    System.Data.DataRow[] subGroup = examTypeds.Tables["tableName_subjectGroup"].AsEnumerable().Select(p => new { p, unitID = p.Field<string>("unitID"), 教科グループID = p.Field<string>("教科グループID"), 教科グループ名 = p.Field<string>("教科グループ名") }).Where(o => o.unitID == parentDataunitId.ToString() && o.教科グループID == test && o.教科グループ名 == drs[subjectNum]["教科グループ名"].ToString()).Select(r => r.p).ToArray();

                    System.Data.DataRow[] subTest = examTypeds.Tables["tableName_exam"].AsEnumerable().Select(p => new { p, unitID = p.Field<string>("unitID"), ID = p.Field<string>("ID") }).Where(o => o.unitID == parentDataunitId.ToString() && o.ID == testIDs[i2]).Select(r => r.p).ToArray();



                    // Without a matching subject group row, the score goes into the current slot
                    // and the loop ends, so later test ids are not read.
                    if (subGroup.Length == 0)
                    {
                        list[i2] = onetestScore;//そのままテストの集計値を + にして返却
                        break;
                    }

                    // fullscore is the entry's 点数 and is compared against fullscore / choose.
                    decimal fullscore = decimal.Parse(drs[subjectNum]["点数"].ToString());
                    // 加重前の満点を選択数で除算し、科目点との差分が発生する場合は以下の処理を採用「メソッドを変える」
                    if ((fullscore / choose) != decimal.Parse(subTest[0]["点数"].ToString()) && subGroup.Length != 0 && subGroup[0]["満点の処理の方法"].ToString() == bool.FalseString)
                    {
                        // Weighted test full scores and scores accumulate until testTotal reaches
                        // fullscore / choose. Example: full 200 with choose 2 gives 100; two
                        // 50-point tests with weight 1 reach 100 on the second, whose slot gets
                        // both scores.
                        testTotal += decimal.Parse(subTest[0]["点数"].ToString()) * getKajyu(drs[subjectNum]["加重"].ToString());
                        // ScoreTmpTotal gathers the scores of the tests being combined into one
                        // slot.
                        ScoreTmpTotal += onetestScore;

                        if ((fullscore / choose) == testTotal)
                        {
                            // The combined score lands in the slot of the test that completed the
                            // sum, and the accumulators are reset.
                            list[i2] = ScoreTmpTotal;
                            ScoreTmpTotal = 0;
                            testTotal = 0;
                        }
                    }
                    else
                    {
                        // Otherwise each test fills its own slot.
                        list[i2] = onetestScore;
                    }

                }

                // 科目毎の最高得点を算出
                // 選択数を超えてテストを受けている場合　最高得点の採用ができない
                // 最高得点の算出を行うために大きい順に得点を2進数にして取得する直そのため、数値を減少させる実施

                // 昇順に
                System.Array.Sort(list);
                // 降順に
                System.Array.Reverse(list);

                // 選択数分の上位得点を合計する
                for (int i3 = 0; i3 < choose; i3++)
                {
                    // The top choose slots after the descending sort are summed, so list must have
                    // at least choose entries.
                    tmpTotal += list[i3];
                }

                // 自己採点分の加算値を差し引く
                for (int i4 = 0; i4 < testIDs.Length; i4++)
                {
                    // One 100000 marker is removed per pass, for at most as many passes as there
                    // are test ids. Example: 100060 + 100070 = 200130; two passes leave 130.
                    if (tmpTotal >= 100000)
                    {
                        tmpTotal = tmpTotal - 100000;
                    }
                    else
                    {
                        // Stops as soon as no marker is left.
                        break;
                    }
                }
                // The entry's selected scores are added to the exam total.
                total = total + (tmpTotal);
            }

            // The total is returned as decimal text.
            return total.ToString();
        }



        /// <summary>
        /// 教科得点 総合(配点比)・自己採点用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeScore_Kyouka_Sougou_jikosaiten(System.Data.DataTable dt)
        {

            // 試験型名からIDを取得するための処理
            int examTypeNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            // Same exam-id lookup as the other total method, but scores come from jikosaitenScore.
            string examid = "";
            // The unit id is parsed as int for getExamId.
            examid = getExamId(int.Parse(parentDataunitId.ToString()), examTypeNum);

            // いつでも0のIDから取得するようにする
            System.Data.DataRow[] drs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + examid + "'");
            // No exam-type rows gives "-".
            if (drs.Length == 0)
            {
                // "-" is returned before any score is read.
                return "-";
            }

            // 科目毎に得点を取得し合計点に加算する。
            decimal total = 0;
            // Each matched row is one subject entry.
            for (int i = 0; i < drs.Length; i++)
            {
                // choose defaults to 1.
                int choose = 1;
                // i1_Sougou counts the tests of this entry that have a self-score.
                int i1_Sougou = 0;
                // "必須" or a value containing "文" keeps choose at 1; anything else must parse as
                // int.
                if (drs[i]["選択数"].ToString() != "必須" && !drs[i]["選択数"].ToString().Contains("文"))
                {
                    choose = int.Parse(drs[i]["選択数"].ToString());
                }

                // The group id is used first, with a fallback to テストID.
                string test = drs[i]["教科グループID"].ToString();

                // テストID(result_school_displaydt_info)を取得する
                if (test == "")
                {
                    test = drs[i]["テストID"].ToString();
                }

                // Each id must parse as long.
                string[] testIDs = test.Split(',');//カンマ区切りを配列に

                // Unfilled slots stay 0.
                decimal[] list = new decimal[testIDs.Length];
                decimal tmpTotal = 0;
                decimal totalSougou = 0;
                // testTotal accumulates weighted full scores for combined slots.
                decimal testTotal = 0;

                // 科目配下にある複数のテストがないかを確認
                for (int i2 = 0; i2 < testIDs.Length; i2++)
                {
                    
                    // The test id is used as an index into the subject-name list below.
                    long TestId = long.Parse(testIDs[i2].ToString());

                    string[] getKamoku = getKamokuArry();
                    // The id must lie in 0 to 28, or the array index throws. The name it selects
                    // is passed to jikosaitenScore.
                    string tmpKamoku = getKamoku[TestId];

                    decimal ScoreTmp = 0;
                    // The examinee id comes from dt's first row.
                    long Id_tmp = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                    // "-" from jikosaitenScore means no self-score for that subject, and the test
                    // is skipped without counting.
                    string scoreTmpValue = jikosaitenScore(parentDataunitId.ToString(), tmpKamoku, Id_tmp);
                    if (scoreTmpValue == "-") continue;

                    // Only tests with a self-score count toward the choose check.
                    i1_Sougou++;


                    // TryParse failure leaves the score at 0.
                    decimal.TryParse(scoreTmpValue, out ScoreTmp);

                    decimal totalTmp = 0;
                    // The score is weighted by getKajyu of the entry's 加重.
                    totalTmp += ScoreTmp * getKajyu(drs[i]["加重"].ToString());

                    // 教科グループIDがないかを確認（テストIDしかなければ返却）
                    System.Data.DataRow[] subGroup = examTypeds.Tables["tableName_subjectGroup"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 教科グループID = '" + test + "'" + "AND 教科グループ名 = '" + drs[i]["教科グループ名"].ToString() + "'");
                    // subTest supplies the test's own 点数 for the combined-slot check.
                    System.Data.DataRow[] subTest = examTypeds.Tables["tableName_exam"].Select("unitID ='" + parentDataunitId.ToString() + "' AND ID = '" + testIDs[i2] + "'");

                    // Without a matching subject group the score fills the current slot, and the
                    // remaining tests of the entry are not read.
                    if (subGroup.Length == 0)
                    {
                        list[i2] = totalTmp;//そのままテストの集計値を + にして返却
                        // The break skips later test ids of this entry.
                        break;
                    }

                    // fullscore / choose is the full score one selected slot should reach.
                    decimal fullscore = decimal.Parse(drs[i]["点数"].ToString());
                    // 加重前の満点を選択数で除算し、科目点との差分が発生する場合は以下の処理を採用「メソッドを変える」
                    if ((fullscore / choose) != decimal.Parse(subTest[0]["点数"].ToString()) && subGroup.Length != 0 && subGroup[0]["満点の処理の方法"].ToString() == bool.FalseString)
                    {
                        // Weighted full scores add up until they equal fullscore / choose.
                        testTotal += decimal.Parse(subTest[0]["点数"].ToString()) * getKajyu(drs[i]["加重"].ToString());
                        // Scores of the tests being combined are summed alongside.
                        totalSougou += totalTmp;

                        if ((fullscore / choose) == testTotal)
                        {
                            // The combined sum goes into the slot that completed it, then both
                            // accumulators reset.
                            list[i2] = totalSougou;
                            totalSougou = 0;
                            testTotal = 0;
                        }
                    }
                    else
                    {
                        // Otherwise each test fills its own slot.
                        list[i2] = totalTmp;
                    }

                }

                // 選択数に満たない場合は集計しない
                if (i1_Sougou < choose)
                {
                    // Fewer self-scored tests than choose makes the whole total "-", not just this
                    // entry.
                    return "-";
                }

                // 科目毎の最高得点を算出
                // 選択数を超えてテストを受けている場合　最高得点の採用ができない
                // 最高得点の算出を行うために大きい順に得点を2進数にして取得する直そのため、数値を減少させる実施


                // 昇順に
                System.Array.Sort(list);
                // 降順に
                System.Array.Reverse(list);

                // 選択数分の上位得点を合計する
                for (int i3 = 0; i3 < choose; i3++)
                {
                    // The top choose slots after the descending sort are summed. This method adds
                    // no 100000 markers, so there is nothing to subtract.
                    tmpTotal += list[i3];
                }

                // The entry's score is added to the total.
                total = total + (tmpTotal);
            }

            // The total is returned as decimal text.
            return total.ToString();
        }


        /// <summary>
        /// Returns the attendee id list for the exam attached to this examinee, or null when
        /// getExamAttId reports "-".
        /// </summary>
        public long[] GetExamineeIdList_Attending_Exam_kojinChohyo(System.Data.DataTable dt)
        {
            //試験型とそのidを取得する
            int examTypeNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());

            // The examinee id is passed to getExamAttId as text.
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            // examAttId is either "-" or a value that must parse as long.
            string examAttId = getExamAttId(examineeId, dt, examTypeNum);

            if (examAttId == "-")
            {
                // null signals that no exam applies; the caller must handle it.
                return null;
            }
            else
            {
                // setExamNum builds a table from dt and the parsed exam id.
                System.Data.DataTable scoreDt = setExamNum(dt, long.Parse(examAttId));

                // The attendee list is computed from that table.
                long[] testEntry = GetExamineeIdList_Attending_Exam(scoreDt);

                // The array from GetExamineeIdList_Attending_Exam is returned as is.
                return testEntry;
            }
        }
    }
}
