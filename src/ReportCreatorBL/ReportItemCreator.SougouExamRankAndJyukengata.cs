/*
 * Computes figures for combined exam-type totals, each returned as a string with "-" meaning no
 * value: rank, deviation score, average, maximum, minimum and standard deviation. Row 0 of the
 * caller's DataTable names one examinee and an exam type. Most methods copy the table and write
 * each candidate examinee ID into row 0 of the copy in turn. They call
 * GetExamineeScore_Kyouka_Sougou or its _jikosaiten variant for that examinee's total, skip "-"
 * results and aggregate the rest. Candidate lists come from GetExamineeIdList_Attending_Exam,
 * which on its first call builds and caches the eligible examinees for every exam type; averages
 * and maxima are cached per exam type in the same way. The kojinChohyo wrappers first find which
 * exam type the examinee sat and rewrite the table for it with setExamNum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        //帳票の個人帳票表示用
        //表示しているテストの順位を返却
        public string GetExamRank_Tests_kojinChohyo(DataTable dt)
        {
            // The numeric part of the exam type name in row 0, together with the examinee ID, is
            // passed to getExamAttId to find the exam ID this examinee is attached to.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            var examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            var examID = getExamAttId(examineeId, dt, examNum);
            // With no exam ID, the personal report gets an empty string, not the "-" that the
            // combined methods return.
            if (examID == "-")
            {
                return "";
            }
            // setExamNum returns a copy whose exam type column holds the number for the resolved
            // exam ID, so the rank is computed against that exam type's candidates.
            var dt2 = setExamNum(dt, long.Parse(examID));


            return GetExamRank_Tests_Sougou(dt2);
        }

        //帳票の総合表示用
        public string GetExamRank_Tests_Sougou(DataTable dt)
        {
            // Row 0's examinee ID is overwritten for every candidate below, so the work is done on
            // a copy and the caller's row 0 keeps its own examinee.
            DataTable dtTemp = dt.Copy();
            //検索対象から除外する受性者
            long examineeId = long.Parse(dtTemp.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou(dtTemp);
            // An examinee without a total has no rank.
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);


            //検索対象の受験者リスト取得
            var examineeIdList = GetExamineeIdList_Attending_Exam(dtTemp);
            // A null list means the exam type index in row 0 is past the cached per-exam-type
            // lists.
            if (examineeIdList == null)
            {
                return "-";
            }

            // The rank is 1 plus the number of other candidates with a strictly higher total, so
            // ties share a rank. With an own total of 70 and others at 90, 70 and 80, two are
            // higher and the result is 3.
            int rank = 1;

            //自身が1科目目の成績があるか
            bool hasData = false;

            for (int i = 0; i < examineeIdList.Length; i++)
            {
                // The examinee's own ID is not compared against itself; meeting it only proves the
                // examinee is in the candidate list.
                if (examineeIdList[i] != examineeId)
                {
                    dtTemp.Rows[0][columnName_ExamineeId] = examineeIdList[i];
                    var tempScore = GetExamineeScore_Kyouka_Sougou(dtTemp);
                    // Candidates whose total is "-" neither raise nor lower the rank.
                    if (tempScore == "-") continue;

                    decimal tempScore_d = decimal.Parse(tempScore);

                    if (tempScore_d > myScore_d)
                    {
                        rank++;
                    }
                }
                else
                {
                    hasData = true;
                }
            }
            // An examinee absent from the candidate list gets "-" even with a valid total of their
            // own.
            if (hasData)
            {
                return rank.ToString();

            }
            else
            {
                return "-";
            }
        }


        /// <summary>
        /// Same ranking rule as GetExamRank_Tests_Sougou, but totals come from
        /// GetExamineeScore_Kyouka_Sougou_jikosaiten and candidates come from the property or
        /// attendance lists.
        /// </summary>
        public string GetExamRank_Tests_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt);
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);


            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            // With the property column present, candidates are those returned by
            // GetExamineeIdList_Property for this table; otherwise every examinee from
            // GetExamineeIdList_Attending is a candidate.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }
            // An empty candidate list yields "-" before any score is looked up.
            if (examineeIdList.Count == 0)
            {
                return "-";
            }

            // With own total 55 and candidates scoring 60, 55 and 40, one is higher and the rank
            // is 2.
            int rank = 1;

            //自身が1科目目の成績があるか
            bool hasData = false;

            DataTable dtTemp = dt.Copy();
            for (int i = 0; i < examineeIdList.Count; i++)
            {
                if (examineeIdList[i] != examineeId)
                {
                    // This variant writes into a copy, so the caller's row 0 keeps its own
                    // examinee ID.
                    dtTemp.Rows[0][columnName_ExamineeId] = examineeIdList[i];
                    var tempScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dtTemp);
                    if (tempScore == "-") continue;

                    decimal tempScore_d = decimal.Parse(tempScore);

                    if (tempScore_d > myScore_d)
                    {
                        rank++;
                    }
                }
                else
                {
                    hasData = true;
                }
            }
            if (hasData)
            {
                return rank.ToString();
            }
            else
            {
                return "-";
            }
        }



        //帳票の総合表示用
        public string GetDeviation_jyukengata_Sougou(DataTable dt)
        {
            //検索対象の受験者リスト取得
            var examineeIdList = GetExamineeIdList_Attending_Exam(dt);

            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou(dt);
            // The deviation score needs the examinee's own total; without one it is "-".
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);

            // The examinee must also be in the eligible list for the exam type; otherwise no
            // deviation score is given.
            if(examineeIdList == null || !examineeIdList.Contains(examineeId))
            {
                return "-";
            }

            // The mean comes from the cached per-exam-type average, which counts every eligible
            // examinee with a total, including totals of 0.
            var ave1 = GetExamineeAve_Tests_Sougou(dt);
            if (ave1 == "-")
            {
                return "-";
            }
            decimal ave = decimal.Parse(ave1);

            // The examinee ID column is dropped and re-added on a copy, so it becomes an untyped
            // column that accepts each long ID. Its row 0 value is empty until the loop writes
            // into it.
            DataTable dt_temp = dt.Copy();

            dt_temp.Columns.Remove(columnName_ExamineeId);

            dt_temp.Columns.Add(columnName_ExamineeId);


            decimal sumOfSquares;
            sumOfSquares = 0;

            // This repeats the lookup above; once the cache is built, it returns the same array.
            var ExamineeArray1 = GetExamineeIdList_Attending_Exam(dt);

            if (ExamineeArray1 == null)
            {
                return "-";
            }

            int counter = 0;
            foreach (var item in ExamineeArray1)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou(dt_temp);

                if (scoreStr == "-")
                {
                    continue;
                }
                decimal score = decimal.Parse(scoreStr);
                // Only totals above zero add to the squared-deviation sum and to counter, so zero
                // totals count toward the mean but not toward the spread.
                if (score > 0)
                {
                    decimal diff = (ave - score);

                    diff = diff * diff;

                    sumOfSquares = sumOfSquares + diff;


                    counter++;
                }
            }





            // The population standard deviation is the square root of the mean squared distance
            // from the average, divided by the number of positive totals rather than that number
            // minus one. Totals 40 and 60 around a mean of 50 give squares of 100 + 100 = 200, 200
            // / 2 = 100, and a square root of 10.
            double standardDeviation = Math.Sqrt((double)sumOfSquares / counter);
            // No spread between totals would divide by zero, so the middle value 50 is returned
            // instead.
            if (standardDeviation == 0)
            {
                return "50";
            }

            double DeviationD = (double)(myScore_d - ave);
            // A total exactly on the mean scores 50 without further arithmetic.
            if (DeviationD == 0)
            {
                return "50";
            }

            // Deviation score = (own − mean) / SD × 10 + 50. With own 75, mean 60 and SD 10, the
            // result is 15 / 10 × 10 + 50 = 65. The double is returned in its default string form,
            // not rounded.
            double Deviation = DeviationD / standardDeviation * 10.0 + 50.0;


            return Deviation.ToString();

        }


        //帳票の総合表示用
        public string GetDeviation_jyukengata_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            // Candidate selection follows the same property-or-attendance rule as the jikosaiten
            // rank.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }

            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt);
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);


            // An empty list or an examinee missing from it gives "-", after the examinee's own
            // total has been checked.
            if (examineeIdList.Count == 0)
            {
                return "-";
            }
            else if (examineeIdList == null || !examineeIdList.Contains(examineeId))
            {
                return "-";
            }

            //平均点を計算
            DataTable dt_temp = dt.Copy();
            // Removing and re-adding the column makes it untyped, so each long ID can be written
            // into row 0 of the copy.
            dt_temp.Columns.Remove(columnName_ExamineeId);
            dt_temp.Columns.Add(columnName_ExamineeId);

            // kei sums and cou counts every candidate total that is not "-", zeros included. That
            // gives the mean used below.
            decimal kei = 0;
            decimal cou = 0;
            foreach (var item in examineeIdList)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp);
                if (scoreStr != "-")
                {
                    kei = kei + decimal.Parse(scoreStr);
                    cou = cou + 1;
                }
            }

            // If no candidate had a total, the mean falls back to 0 instead of dividing by zero.
            decimal ave = cou == 0 ? 0 : kei / cou;


            // A second fresh copy is used for the squared-deviation pass, with its ID column
            // rebuilt the same way.
            DataTable dt_temp2 = dt.Copy();

            dt_temp2.Columns.Remove(columnName_ExamineeId);

            dt_temp2.Columns.Add(columnName_ExamineeId);


            decimal sumOfSquares;
            sumOfSquares = 0;
            int counter = 0;
            foreach (var item in examineeIdList)
            {

                dt_temp2.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp2);

                if (scoreStr == "-")
                {
                    continue;
                }
                decimal score = decimal.Parse(scoreStr);
                // As in the non-jikosaiten version, only positive totals feed the spread. Totals
                // 0, 40 and 80 give a mean of 40, but the spread uses only 40 and 80: (0 + 1600) /
                // 2 = 800, with a square root of about 28.28.
                if (score > 0)
                {
                    decimal diff = (ave - score);

                    diff = diff * diff;

                    sumOfSquares = sumOfSquares + diff;

                    counter++;
                }
            }

            // The result is the population standard deviation of the positive totals around the
            // mean of all totals.
            double standardDeviation = Math.Sqrt((double)sumOfSquares / counter);
            if (standardDeviation == 0)
            {
                return "50";
            }

            // The remaining steps match GetDeviation_jyukengata_Sougou: 50 for zero spread or an
            // on-mean total, otherwise (own − mean) / SD × 10 + 50.
            double DeviationD = (double)(myScore_d - ave);
            if (DeviationD == 0)
            {
                return "50";
            }

            double Deviation = DeviationD / standardDeviation * 10.0 + 50.0;


            return Deviation.ToString();

        }

        //帳票の総合表示用
        public string GetAve_jyukengata_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            // Candidates come from the property or attendance list, as in the other jikosaiten
            // methods.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }

            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt);
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);

            // The average is given only when the requesting examinee has a total and appears in
            // the candidate list, although their own total is not otherwise used.
            if (examineeIdList.Count == 0)
            {
                return "-";
            }
            else if (examineeIdList == null || !examineeIdList.Contains(examineeId))
            {
                return "-";
            }

            DataTable dt_temp = dt.Copy();
            // The ID column of the copy is rebuilt untyped so the loop can write each candidate's
            // long ID into row 0.
            dt_temp.Columns.Remove(columnName_ExamineeId);
            dt_temp.Columns.Add(columnName_ExamineeId);

            decimal kei = 0;
            decimal counter = 0;
            // Candidates whose total is "-" are left out of both the sum and the count. Totals 50,
            // 70 and "-" average to 120 / 2 = 60.
            foreach (var item in examineeIdList)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp);
                if (scoreStr != "-")
                {
                    kei = kei + decimal.Parse(scoreStr);
                    counter = counter + 1;
                }
            }
            // If no candidate had a total, the result is "-" rather than a division by zero.
            if (counter == 0)
            {
                return "-";
            }

            // The decimal quotient is returned unrounded, in its default string form.
            string ave = (kei / counter).ToString();

            return ave;

        }

        //帳票の総合表示用
        public string GetMaxpoint_jyukengata_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }

            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt);
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);

            // Like the average, the maximum is given only when the requesting examinee has a total
            // and is a candidate.
            if (examineeIdList.Count == 0)
            {
                return "-";
            }
            else if (examineeIdList == null || !examineeIdList.Contains(examineeId))
            {
                return "-";
            }

            DataTable dt_temp = dt.Copy();
            // The copy's ID column is rebuilt untyped so each long candidate ID can be written
            // into row 0.
            dt_temp.Columns.Remove(columnName_ExamineeId);
            dt_temp.Columns.Add(columnName_ExamineeId);

            // The running maximum starts at 0. If no candidate has a total, or none is above 0,
            // the result is "0".
            decimal max = 0;
            foreach (var item in examineeIdList)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp);
                if (scoreStr != "-")
                {
                    decimal score = decimal.Parse(scoreStr);
                    // Only a strictly larger total replaces the maximum, so equal totals leave it
                    // as it is.
                    if (max < score)
                    {
                        max = score;
                    }
                }
            }

            return max.ToString();

        }

        //帳票の総合表示用
        public string GetMinipoint_jyukengata_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }

            //検索対象から除外する受性者
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

            //自身の合計点を取得
            var myScore = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt);
            if (myScore == "-")
            {
                return "-";
            }
            decimal myScore_d = decimal.Parse(myScore);

            // The same preconditions as the maximum apply: own total present and own ID among the
            // candidates.
            if (examineeIdList.Count == 0)
            {
                return "-";
            }
            else if (examineeIdList == null || !examineeIdList.Contains(examineeId))
            {
                return "-";
            }

            DataTable dt_temp = dt.Copy();
            dt_temp.Columns.Remove(columnName_ExamineeId);
            dt_temp.Columns.Add(columnName_ExamineeId);

            // The running minimum starts at decimal.MaxValue, so any real total replaces it. If no
            // candidate has a total, the text of decimal.MaxValue is returned.
            decimal min = decimal.MaxValue;
            foreach (var item in examineeIdList)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp);
                if (scoreStr != "-")
                {
                    decimal score = decimal.Parse(scoreStr);
                    if (min > score)
                    {
                        min = score;
                    }
                }
            }

            // Totals of 0 are included here, so a zero total becomes the minimum.
            return min.ToString();

        }

        //帳票の総合表示用
        public string GetDev_jyukengata_Sougou_jikosaiten(DataTable dt)
        {
            //検索対象の受験者リスト取得
            List<long> examineeIdList = new List<long>();
            // This standard-deviation method needs no own total and no own membership, so only the
            // candidate list is checked.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                examineeIdList = GetExamineeIdList_Property(dt);
            }
            else
            {
                examineeIdList = GetExamineeIdList_Attending();
            }

            if (examineeIdList.Count == 0)
            {
                return "-";
            }

            //平均点を計算
            DataTable dt_temp = dt.Copy();
            dt_temp.Columns.Remove(columnName_ExamineeId);
            dt_temp.Columns.Add(columnName_ExamineeId);

            // Every total that is not "-" counts toward the mean, zeros included.
            decimal kei = 0;
            decimal cou = 0;
            foreach (var item in examineeIdList)
            {
                dt_temp.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp);
                if (scoreStr != "-")
                {
                    kei = kei + decimal.Parse(scoreStr);
                    cou = cou + 1;
                }
            }

            // With no totals, the mean is 0, which keeps the division below from being reached
            // with cou at zero.
            decimal ave = cou == 0 ? 0 : kei / cou;


            DataTable dt_temp2 = dt.Copy();

            dt_temp2.Columns.Remove(columnName_ExamineeId);

            dt_temp2.Columns.Add(columnName_ExamineeId);


            decimal sumOfSquares;
            sumOfSquares = 0;
            int counter = 0;
            // The second pass sums squared distances from the mean for positive totals only, on a
            // separate copy.
            foreach (var item in examineeIdList)
            {

                dt_temp2.Rows[0][columnName_ExamineeId] = item;

                string scoreStr = GetExamineeScore_Kyouka_Sougou_jikosaiten(dt_temp2);

                if (scoreStr == "-")
                {
                    continue;
                }
                decimal score = decimal.Parse(scoreStr);
                if (score > 0)
                {
                    decimal diff = (ave - score);

                    diff = diff * diff;

                    sumOfSquares = sumOfSquares + diff;

                    counter++;
                }
            }

            // The population SD is returned as the double's default string, not the "-" used
            // elsewhere for missing data.
            double standardDeviation = Math.Sqrt((double)sumOfSquares / counter);
            return standardDeviation.ToString();
        }

        public DataTable setExamNum(DataTable dt, long examID)
        {
            // The caller's table is left untouched; the copy carries the new exam type.
            DataTable dt2 = dt.Copy();
            // The exam type column is added when absent, so the write below always has a column to
            // land in.
            if (!dt2.Columns.Contains(GetColumnName_examTypeName()))
            {
                dt2.Columns.Add(GetColumnName_examTypeName());
            }
            // getExamNum turns the unit ID and exam ID into the value the exam type column holds,
            // and setExamNum returns only the copy that carries it.
            dt2.Rows[0][GetColumnName_examTypeName()] = getExamNum(int.Parse(parentDataunitId.ToString()), examID);
            return dt2;
        }

        public string ExamAve_kojinChohyo(DataTable dt)
        {
            // The exam type is resolved the same way as for the personal rank: the numeric part of
            // the name plus the examinee ID go to getExamAttId.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            var examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            var examID = getExamAttId(examineeId, dt, examNum);
            if (examID == "-")
            {
                // No resolved exam ID gives an empty string for the personal report.
                return "";
            }
            var dt2 = setExamNum(dt, long.Parse(examID));
            // The average is read from the per-exam-type cache for the resolved exam type.
            return GetExamineeAve_Tests_Sougou(dt2).ToString();
        }

        public string ExamDev_kojinChohyo(DataTable dt)
        {
            // Same resolution steps as the personal rank and average, feeding the deviation-score
            // calculation.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            var examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            var examID = getExamAttId(examineeId, dt, examNum);
            if (examID == "-")
            {
                return "";
            }
            var dt2 = setExamNum(dt, long.Parse(examID));
            // The rewritten copy is handed on, so the deviation score uses the candidates and mean
            // of the resolved exam type.
            return GetDeviation_jyukengata_Sougou(dt2);
        }
        public DataTable setJikosaitenDt(DataTable dt)
        {
            string score = "";
            var exNum = int.Parse(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            for (int n = 0; n < 28; n++)
            {
                if (score != "-")
                {
                    break;
                }
            }

            return dt;
        }

        /// <summary>
        /// 受験者リスト取得
        /// </summary>
        /// <returns>受験者ID配列</returns>
        public long[] GetExamineeIdList_Attending_Exam(DataTable dt)
        {
            // The numeric part of the exam type name indexes into the per-exam-type cache.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            // After the first call builds the cache, every later call only indexes into it. An
            // index past the end gives null rather than an exception.
            if (ExamineeIdList_Attending_Exam != null)
            {
                if (ExamineeIdList_Attending_Exam.Count > examNum)
                    return ExamineeIdList_Attending_Exam[examNum];
                else
                    return null;
            }

            // The cache is built in one pass for all exam types, so entry i belongs to the exam ID
            // that getExamId returns for position i.
            ExamineeIdList_Attending_Exam = new List<long[]>();

            // This candidate pool is the same for every exam type; each exam type keeps only those
            // who meet all of its requirement rows.
            var ExamineeArray1 = GetExamineeTestIdList_Attending();

            for (int i = 0; i < getExamCount(); i++)
            {
                var finalIdList = new List<long>();

                var examID = getExamId(int.Parse(parentDataunitId.ToString()), i);

                // rows is a deferred query over the exam-type table, matching this unit and this
                // exam ID. Each ToArray call below re-runs the filter.
                var rows = examTypeds.Tables["tableName_examType"].AsEnumerable().Select(row => new { row, unitID = row.Field<string>("unitID") })
                    .Select(c => new { c, jyukenID = c.row.Field<string>("受験型ID") })
                    .Where(c => c.c.unitID == parentDataunitId.ToString() && c.jyukenID == examID).Select(c => c.c.row);

                // An exam type with no requirement rows gets an empty array and skips the
                // examinee loop below.
                if (rows.ToArray().Length == 0)
                {
                    long[] idattend = new long[0];
                    ExamineeIdList_Attending_Exam.Add(idattend);
                    continue;
                }

                for (int j = 0; j < ExamineeArray1.Count; j++)
                {


                    // An examinee is kept only if every requirement row is met; the first failed
                    // row clears add and stops checking.
                    bool add = true;

                    for (int n = 0; n < rows.ToArray().Length; n++)
                    {
                        DataRow dr = rows.ToArray()[n];

                        int num = 1;
                        string kanbun = "";

                        // "選択数" holds either text containing "文", taken as-is into kanbun, or
                        // "必須", which keeps num at 1, or an integer count parsed into num.
                        if (dr["選択数"].ToString().Contains("文"))
                        {
                            kanbun = dr["選択数"].ToString();
                        }
                        else if (dr["選択数"].ToString() != "必須")
                        {
                            num = int.Parse(dr["選択数"].ToString());
                        }

                        string kyouid = dr["教科グループID"].ToString();

                        // getKokugoKtyokaScore gets the subject group ID, the examinee, the count
                        // and kanbun. Its result decides the row only when kanbun is set.
                        string kyou = getKokugoKtyokaScore(kyouid, long.Parse(ExamineeArray1[j].ToString()), num, kanbun);

                        // For a kanbun row, a "-" or "NoAtt" result fails the row, and any other
                        // result passes it.
                        if (kanbun != "" && kyou == "-")
                        {
                            add = false;
                            break;
                        }

                        if (kanbun != "" && kyou == "NoAtt")
                        {
                            add = false;
                            break;
                        }

                        // Reaching here with kanbun set means the result was neither "-" nor
                        // "NoAtt", so the row is met; rows without kanbun are checked by counting
                        // tests below.
                        if (kanbun != "" && kyou != "-")
                        {

                        }
                        else
                        {
                            // With no subject group ID, the row's comma-separated "テストID" list is
                            // used as the set of tests.
                            if (kyouid == "")
                            {
                                kyouid = dr["テストID"].ToString();
                            }

                            // Each comma-separated entry is parsed as a long test ID, so the list
                            // must hold only numbers.
                            var testIDs2 = kyouid.Split(',');

                            int score = 0;
                            decimal scoreRa = 0;

                            for (int k = 0; k < testIDs2.Length; k++)
                            {
                                // Tests not in use are skipped, and so are tests whose attendee
                                // list is null.
                                if (checkTestUsed(long.Parse(testIDs2[k])))
                                {
                                    var stuList = new ExamineeIdListGetter().GetExamineeIdList_Attending(long.Parse(testIDs2[k]), resultDataFactory);

                                    if (stuList == null)
                                        continue;

                                    if (stuList.Contains(ExamineeArray1[j]))
                                    {
                                        var rows2 = examTypeds.Tables["tableName_subjectGroup"].AsEnumerable().Select(row => new { row, unitID = row.Field<string>("unitID") })
                            .Select(c => new { c, kyoukaID = c.row.Field<string>("教科グループID") })
            .Select(c => new { c, kyoukaName = c.c.row.Field<string>("教科グループ名") })
            .Where(c => c.c.c.unitID == parentDataunitId.ToString() && c.c.kyoukaID == kyouid && c.kyoukaName == dr["教科グループ名"].ToString()).Select(c => c.c.c.row);


                                        // For an attended test, if the matching subject group row
                                        // has "満点の処理の方法" equal to "False", the test's "点数" is
                                        // added to scoreRa. Otherwise the attended test adds 1 to
                                        // score.
                                        if (rows2.ToArray().Length != 0 && rows2.ToArray()[0]["満点の処理の方法"].ToString() == "False")
                                        {
                                            var rows22 = examTypeds.Tables["tableName_exam"].AsEnumerable().Select(row => new { row, unitID = row.Field<string>("unitID") })
                            .Select(c => new { c, IDd = c.row.Field<string>("ID") })
                            .Where(c => c.c.unitID == parentDataunitId.ToString() && c.IDd == testIDs2[k].ToString()).Select(c => c.c.row);

                                            scoreRa = scoreRa + decimal.Parse(rows22.ToArray()[0]["点数"].ToString());
                                        }
                                        else
                                        {
                                            score = score + 1;
                                        }
                                    }
                                }
                            }

                            // The row is met when the examinee attended at least num counted
                            // tests. With "選択数" of 2 and tests 11, 12 and 13, attending 11 and 13
                            // gives 2 <= 2.
                            if (num <= score)
                            {

                            }
                            else
                            {
                                // Failing the count, the row can still pass when the summed "点数"
                                // reaches the row's own "点数". For example, two tests of 50 against
                                // a row value of 100 give 100 / 100 = 1.
                                if (scoreRa != 0 && scoreRa / decimal.Parse(dr["点数"].ToString()) >= 1)
                                {

                                }
                                else
                                {
                                    add = false;
                                    break;
                                }
                            }
                        }


                    }

                    if (add)
                    {
                        finalIdList.Add(ExamineeArray1[j]);
                    }
                }

                // Each exam type's list is stored as an array in the order examinees appear in the
                // pool.
                long[] finalIdList2 = new long[finalIdList.Count];

                for (int i2 = 0; i2 < finalIdList.Count; i2++)
                {
                    finalIdList2[i2] = finalIdList[i2];
                }

                ExamineeIdList_Attending_Exam.Add(finalIdList2);
            }

            // The same bounds check as the cached path turns an out-of-range exam type index into
            // null.
            if (ExamineeIdList_Attending_Exam.Count > examNum)
                return ExamineeIdList_Attending_Exam[examNum];
            else
                return null;

        }
        public long[] GetExamineeIdList_Attending_Exam_SelectID(long ExamID, long ExamTypeID)
        {
            // Results are cached per pair of exam ID and exam-type ID, joined with an underscore.
            string key = ExamID.ToString() + "_" + ExamTypeID.ToString();
            if (dict_ExamineeIdList_Attending_Exam_SelectID.ContainsKey(key))
            {
                return dict_ExamineeIdList_Attending_Exam_SelectID[key];
            }
            // The result data comes from resultDataFactoryHt when it holds this exam ID, or from
            // resultDataFactory when its parent unit ID equals the exam ID.
            ResultDataFactory rdf = null;
            if (resultDataFactoryHt != null && resultDataFactoryHt.Contains(ExamID))
            {
                rdf = (ResultDataFactory)resultDataFactoryHt[ExamID];
            }
            else if (resultDataFactory.GetParentDataunitId() == ExamID)
            {
                rdf = resultDataFactory;
            }
            // Without result data, an empty array is returned; it is not cached, so the lookup is
            // repeated on the next call.
            if (rdf == null)
            {
                return new long[] { };
            }
            // The candidate pool here is every examinee in the chosen result data, not only
            // attendees.
            List<long> ExamineeArray1 = new ExamineeIdListGetter().GetExamineeIdList(rdf);
            List<long> finalIdList = new List<long>();
            string examID = ExamTypeID.ToString();
            // The filter string is built from the unit ID and exam-type ID, and requirement rows
            // come back as an array, so they are evaluated once.
            var rows = examTypeds.Tables["tableName_examType"].Select("unitID ='" + ExamID.ToString() + "' AND 受験型ID = '" + examID + "'");
            // An exam type with no requirement rows returns an empty array, and that result is not
            // cached either.
            if (rows.Length == 0)
            {
                return new long[] { };
            }

            for (int j = 0; j < ExamineeArray1.Count; j++)
            {
                bool add = true;

                for (int n = 0; n < rows.Length; n++)
                {
                    DataRow dr = rows[n];

                    int num = 1;
                    string kanbun = "";

                    // "選択数" is read the same way as in GetExamineeIdList_Attending_Exam: text
                    // containing "文", "必須" for 1, or an integer count.
                    if (dr["選択数"].ToString().Contains("文"))
                    {
                        kanbun = dr["選択数"].ToString();
                    }
                    else if (dr["選択数"].ToString() != "必須")
                    {
                        num = int.Parse(dr["選択数"].ToString());
                    }

                    string kyouid = dr["教科グループID"].ToString();

                    string kyou = getKokugoKtyokaScore(kyouid, long.Parse(ExamineeArray1[j].ToString()), num, kanbun);

                    // Unlike GetExamineeIdList_Attending_Exam, "NoAtt" fails the row whether or
                    // not kanbun is set.
                    if (kyou == "NoAtt")
                    {
                        add = false;
                        break;
                    }

                    // Any result other than "-" passes the row, for kanbun and count rows alike;
                    // only "-" falls through to counting tests.
                    if (kyou != "-")
                    {

                    }
                    else
                    {
                        if (kyouid == "")
                        {
                            kyouid = dr["テストID"].ToString();
                        }

                        var testIDs2 = kyouid.Split(',');

                        int score = 0;
                        decimal scoreRa = 0;

                        for (int k = 0; k < testIDs2.Length; k++)
                        {
                            bool isUsed = false;
                            // A test counts as used when the chosen result data returns a score
                            // table for it.
                            if (rdf.GetTestScoreDataTable(long.Parse(testIDs2[k].ToString())) != null)
                            {
                                isUsed = true;
                            }
                            if (isUsed)
                            {
                                List<long> stuList = new ExamineeIdListGetter().GetExamineeIdList_Attending(long.Parse(testIDs2[k]), rdf);
                                if (stuList == null)
                                {
                                    continue;
                                }

                                if (stuList.Contains(ExamineeArray1[j]))
                                {
                                    // Single quotes in the subject group ID and name are doubled
                                    // so that they stay inside the string literals of the
                                    // DataTable.Select filter.
                                    var rows2 = examTypeds.Tables["tableName_subjectGroup"].Select("unitID ='" + ExamID.ToString() + "' AND 教科グループID = '" + kyouid.Replace("'", "''") + "' AND 教科グループ名 = '" + dr["教科グループ名"].ToString().Replace("'", "''") + "'");
                                    // As in GetExamineeIdList_Attending_Exam, a "満点の処理の方法" of
                                    // "False" adds the test's "点数" to scoreRa; any other setting
                                    // adds 1 to the attended count.
                                    if (rows2.Length != 0 && rows2[0]["満点の処理の方法"].ToString() == "False")
                                    {
                                        var rows22 = examTypeds.Tables["tableName_exam"].Select("unitID ='" + ExamID.ToString() + "' AND ID = '" + testIDs2[k].ToString() + "'");
                                        scoreRa = scoreRa + decimal.Parse(rows22[0]["点数"].ToString());
                                    }
                                    else
                                    {
                                        score = score + 1;
                                    }
                                }
                            }
                        }

                        // The row passes when the attended count reaches num, or when scoreRa
                        // divided by the row's "点数" is at least 1.
                        if (num <= score)
                        {

                        }
                        else
                        {
                            if (scoreRa != 0 && scoreRa / decimal.Parse(dr["点数"].ToString()) >= 1)
                            {

                            }
                            else
                            {
                                add = false;
                                break;
                            }
                        }
                    }
                }

                if (add)
                {
                    finalIdList.Add(ExamineeArray1[j]);
                }
            }

            long[] finalIdList2 = new long[finalIdList.Count];

            for (int i2 = 0; i2 < finalIdList.Count; i2++)
            {
                finalIdList2[i2] = finalIdList[i2];
            }
            // The key was checked as absent at the start, so Add does not meet a duplicate key
            // here.
            dict_ExamineeIdList_Attending_Exam_SelectID.Add(key, finalIdList2);
            return finalIdList2;
        }

        //帳票の総合表示用
        public string GetExamineeAve_Tests_Sougou(DataTable dt)
        {
            // Averages for all exam types are computed on the first call and cached as strings.
            // Later calls only index by the numeric part of the exam type name.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());

            if (ExamineeAve_Tests_Sougou != null)
            {
                return ExamineeAve_Tests_Sougou[examNum];
            }

            ExamineeAve_Tests_Sougou = new List<string>();
            // The loop rewrites the exam type and examinee ID in row 0, so it works on a copy of
            // the caller's table.
            dt = dt.Copy();

            for (int examI = 0; examI < getExamCount(); examI++)
            {
                // Exam type numbers written here are examI + 1, and
                // GetExamineeIdList_Attending_Exam reads them back to pick each exam type's
                // candidate list.
                dt.Rows[0][GetColumnName_examTypeName()] = examI + 1;
                var ExamineeArray1 = GetExamineeIdList_Attending_Exam(dt);

                // An exam type with no eligible examinees caches "-" so that the list index still
                // lines up with the exam type.
                if (ExamineeArray1 == null || ExamineeArray1.Length == 0)
                {
                    ExamineeAve_Tests_Sougou.Add("-");
                    continue;
                }

                int scoredCount = 0;
                decimal score;
                score = 0;

                // The examinee ID column is dropped and re-added, so it loses any typed definition
                // and accepts the long IDs assigned below. This changes a copy, not the caller's
                // table.
                if (dt.Columns.Contains(columnName_ExamineeId))
                {
                    dt.Columns.Remove(columnName_ExamineeId);

                    dt.Columns.Add(columnName_ExamineeId);
                }
                else
                {
                    dt.Columns.Add(columnName_ExamineeId);
                }

                // Each eligible examinee is written into row 0 and their combined total fetched.
                // Examinees whose total is "-" add nothing to the sum or the count.
                for (int i = 0; i < ExamineeArray1.Length; i++)
                {
                    dt.Rows[0][columnName_ExamineeId] = ExamineeArray1[i];

                    //自身の合計点を取得
                    var myScore = GetExamineeScore_Kyouka_Sougou(dt);
                    if (myScore == "-")
                    {
                        continue;
                    }
                    decimal myScore_d = decimal.Parse(myScore);

                    score = score + myScore_d;
                    scoredCount++;
                }

                // The sum is divided by the number of attendees with a score, leaving out examinees
                // whose score came back as "-". With 4 attendees scoring 60, 70 and 80 and one
                // "-", the result is 210 / 3 = 70.
                score = scoredCount == 0 ? 0 : score / scoredCount;

                // The average is cached as the decimal's default string, unrounded.
                ExamineeAve_Tests_Sougou.Add(score.ToString());
            }
            return ExamineeAve_Tests_Sougou[examNum];

        }

        //帳票の総合表示用
        public string GetExamineeMax_Tests_Sougou
            (DataTable dt)
        {
            // Maxima for all exam types are computed on the first call and cached, as with the
            // averages.
            var examNum = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());

            if (ExamineeMax_Tests_Sougou != null)
            {
                return ExamineeMax_Tests_Sougou[examNum];
            }

            ExamineeMax_Tests_Sougou = new List<string>();

            // Each exam type number written into row 0 is examI + 1, which selects that exam
            // type's candidate list.
            for (int examI = 0; examI < getExamCount(); examI++)
            {
                dt.Rows[0][GetColumnName_examTypeName()] = examI + 1;

                var ExamineeArray1 = GetExamineeIdList_Attending_Exam(dt);
                // Exam types without eligible examinees cache "-" to keep each index matched to
                // its exam type.
                if (ExamineeArray1 == null || ExamineeArray1.Length == 0)
                {
                    ExamineeMax_Tests_Sougou.Add("-");
                    continue;
                }

                decimal score;
                // The running maximum starts at 0, so an exam type with no positive total caches
                // "0".
                score = 0;

                if (dt.Columns.Contains(columnName_ExamineeId))
                {
                    dt.Columns.Remove(columnName_ExamineeId);

                    dt.Columns.Add(columnName_ExamineeId);
                }
                else
                {
                    dt.Columns.Add(columnName_ExamineeId);
                }

                for (int i = 0; i < ExamineeArray1.Length; i++)
                {
                    dt.Rows[0][columnName_ExamineeId] = ExamineeArray1[i];

                    //自身の合計点を取得
                    var myScore = GetExamineeScore_Kyouka_Sougou(dt);
                    if (myScore == "-")
                    {
                        continue;
                    }
                    decimal myScore_d = decimal.Parse(myScore);

                    // A strictly larger total replaces the maximum, and "-" totals are skipped
                    // before this point.
                    if (myScore_d > score)
                    {
                        score = myScore_d;
                    }
                }

                // Each exam type's maximum is appended in order, so the list index matches the
                // exam type position used to build it.
                ExamineeMax_Tests_Sougou.Add(score.ToString());
            }
            return ExamineeMax_Tests_Sougou[examNum];

        }
    }
}
