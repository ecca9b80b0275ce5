/*
 * Computes an item discrimination index for a set of questions: the share of upper-quartile
 * examinees who answered all of them correctly, minus the share of lower-quartile examinees who
 * did. Both public methods fetch a rank table and split copies of it into two groups. The top
 * group keeps rows with rank at most a quarter of the row count, and the bottom group keeps rows
 * with rank above three quarters. They then count the fully correct examinees in each group by
 * matching examinee ids against an errata table whose question columns hold boolean text. The
 * unfiltered method loads the errata for the whole test, while the filtered one takes errata from
 * the caller and derives from it the examinee ids passed to the ranking call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    class DiscriminationIndex
    {
        /// <summary>
        /// Works on a copy, so the caller's table is untouched. With more than three rows the
        /// cutoff is fractional: 10 rows give 2.5, keeping ranks 1 and 2. With one to three rows
        /// the cutoff rounds up to 1, so rank 1 survives; with no rows it is 0. Rows sharing a rank
        /// at or below the cutoff are all kept.
        /// </summary>
        private DataTable createRankDtTop(DataTable allRankDt)
        {
            var resultExamineeCount = allRankDt.Rows.Count;

            var rankDtTop = allRankDt.Copy();

            decimal examineeCount_TopPer25 = 0.1M;//最低でも0.1件の対象者がいる

            if (resultExamineeCount > 3)
            {
                examineeCount_TopPer25 = decimal.Divide(resultExamineeCount, 4);
            }
            else
            {
                examineeCount_TopPer25 = decimal.Ceiling(decimal.Divide(resultExamineeCount, 4));
            }

            // Rows are gathered into an array before deleting so the enumeration is not altered
            // while it runs; AcceptChanges then drops deleted rows from Rows, which the later
            // ratio division counts.
            var topDeleteRows = rankDtTop.AsEnumerable()
                .Select(row => new { row, rank = row.Field<int>("rank") })
                .Where(c => c.rank > examineeCount_TopPer25)
                .Select(c => c.row)
                .ToArray();

            foreach (var row in topDeleteRows)
            {
                row.Delete();
            }

            rankDtTop.AcceptChanges();

            return rankDtTop;
        }

        /// <summary>
        /// Keeps, on a copy, the rows whose rank exceeds three quarters of the row count: 10 rows
        /// give 7.5, keeping ranks 8 to 10. The cutoff is not rounded, so the two groups can differ
        /// in size, and a single row (cutoff 0.75) lands in both the top and bottom groups.
        /// </summary>
        private DataTable createRankDtBottom(DataTable allRankDt)
        {
            var examineeCount = allRankDt.Rows.Count;

            var rankDtBottom = allRankDt.Copy();

            var bottomDeleteRows = rankDtBottom.AsEnumerable()
                .Select(row => new { row, rank = row.Field<int>("rank") })
                .Where(c => c.rank <= decimal.Divide(examineeCount, 4) * 3)
                .Select(c => c.row)
                .ToArray();

            foreach (var row in bottomDeleteRows)
            {
                row.Delete();
            }

            rankDtBottom.AcceptChanges();

            return rankDtBottom;
        }

        /// <summary>
        /// Counts errata rows that belong to an examinee of rankDt and mark every listed question
        /// true. A cell counts only if bool.TryParse yields true, so DBNull, empty or non-boolean
        /// text is a wrong answer. An empty question list makes every matching row count, and an
        /// examinee with two errata rows counts twice. Ids go through long.Parse, which throws on
        /// non-numeric text.
        /// </summary>
        private int getTrueCount(DataTable rankDt, List<string> questionNameList, DataTable errataDt)
        {
            var trueCount = 0;

            foreach (DataRow rankRow in rankDt.Rows)
            {
                var testID = long.Parse(rankRow["testID"].ToString());
                var examineeID = long.Parse(rankRow["examineeID"].ToString());

                foreach (DataRow errataRow in errataDt.Rows)
                {
                    if (long.Parse(errataRow["NAMELISTID"].ToString()) == examineeID)
                    {
                        bool ok = true;
                        foreach (var questionName in questionNameList)
                        {
                            bool isTrue;
                            if (!bool.TryParse(errataRow[questionName].ToString(), out isTrue))
                            {
                                isTrue = false;
                            }

                            if (!isTrue)
                            {
                                ok = false;
                                break;
                            }
                        }

                        if (ok)
                        {
                            trueCount++;
                        }
                    }
                }
            }

            return trueCount;
        }

        /// <summary>
        /// Example: if 3 of 4 top examinees and 1 of 4 bottom examinees are fully correct, the
        /// result is 0.75 - 0.25 = 0.5. When each examinee has at most one errata row, the result
        /// lies between -1 and 1.
        /// </summary>
        public decimal GetDiscriminationIndex(long testID, List<string> questionNamelist, ResultDataFactory_All resutlDataFactory_All)
        {
            var rankDt = resutlDataFactory_All.GetTestRankDt(testID);

            var examineeCount = rankDt.Rows.Count;

            var rankDtTop = createRankDtTop(rankDt);

            var rankDtBottom = createRankDtBottom(rankDt);

            var errataDt = resutlDataFactory_All.GetTestErrataDataTable(testID);

            var trueCount = getTrueCount(rankDtTop, questionNamelist, errataDt);

            var trueRatio = decimal.Zero;

            // An empty group, or one with no correct answers, yields a ratio of 0 instead of
            // dividing by zero.
            if (trueCount > 0 && rankDtTop.Rows.Count > 0)
            {
                trueRatio = decimal.Divide(trueCount, rankDtTop.Rows.Count);
            }

            var falseCount = getTrueCount(rankDtBottom, questionNamelist, errataDt);

            var falseRatio = decimal.Zero;

            if (falseCount > 0 && rankDtBottom.Rows.Count > 0)
            {
                falseRatio = decimal.Divide(falseCount, rankDtBottom.Rows.Count);
            }

            var discriminationIndex = trueRatio - falseRatio;

            return discriminationIndex;
        }

        public decimal GetDiscriminationIndex_Fillter(long testID, List<string> questionNamelist, ResultDataFactory_All resutlDataFactory_All, DataTable errataDt)
        {
            // Field<long> needs NAMELISTID typed as long and non-null in the caller's table, or it
            // throws InvalidCastException.
            var examineeIDList = errataDt.AsEnumerable().Select(e => e.Field<long>("NAMELISTID")).ToList();

            // The quartile cutoffs are computed from whatever rows this overload returns, not from
            // the full test.
            var rankDt = resutlDataFactory_All.GetTestRankDt(testID, examineeIDList);

            var rankDtTop = this.createRankDtTop(rankDt);

            var rankDtBottom = this.createRankDtBottom(rankDt);

            var trueCount = this.getTrueCount(rankDtTop, questionNamelist, errataDt);

            var trueRatio = decimal.Zero;

            if (trueCount > 0 && rankDtTop.Rows.Count > 0)
            {
                trueRatio = decimal.Divide(trueCount, rankDtTop.Rows.Count);
            }

            var falseCount = this.getTrueCount(rankDtBottom, questionNamelist, errataDt);

            var falseRatio = decimal.Zero;

            if (falseCount > 0 && rankDtBottom.Rows.Count > 0)
            {
                falseRatio = decimal.Divide(falseCount, rankDtBottom.Rows.Count);
            }

            var discriminationIndex = trueRatio - falseRatio;

            return discriminationIndex;
        }
    }
}
