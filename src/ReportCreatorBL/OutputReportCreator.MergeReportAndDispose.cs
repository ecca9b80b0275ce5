/*
 * Merges the per-page PDFs of one report type into a single file via PdfDealer, then deletes their
 * working folder. It chooses one- or two-sided merging from the choice print-output table, and
 * cover-only output is always one-sided. The two static helpers turn the checked rows of a choice
 * table into 1-based numbers. The dispose pattern releases reportItemCreator once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Core.Exceptions;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        #region 出力

        private static String STATE_SEPARATE_PAGES = @"TrueFalse";

        /// <summary>
        /// PdfDealer を使用して choice テーブルの印刷出力制御によって判断される 空白ページ挿入の有無を考慮し、
        /// 成績表を結合・作成する
        /// </summary>
        /// <param name="choiceds"></param>
        /// <param name="testName"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="outputTypeName"></param>
        /// <param name="nullPagePath"></param>
        private void mergeReport(DataSet choiceds, string testName, string outputFilePath, string outputTypeName, string nullPagePath)
        {
            // Every branch below reads from the folder outputFilePath/outputTypeName and writes to
            // outputFilePath/testName_outputTypeName.pdf, e.g. test "T1" and type "A" give
            // "T1_A.pdf" next to folder "A".
            PdfDealer.PdfDealer pdfd = new PdfDealer.PdfDealer();
            // 表紙は空白ページ挿入せず
            if (outputTypeName == "個人成績表表紙のみ")
            {
                // The cover-only type skips the print-output check entirely, so it is merged
                // one-sided whatever the choice table says.
                pdfd.Merge_Report_oneSides(Path.Combine(outputFilePath, outputTypeName), Path.Combine(outputFilePath, testName + "_" + outputTypeName + ".pdf"), nullPagePath, null);
            }
            else
            {
                // 方式決定元は choice テーブル印刷出力制御とする
                if (choiceds.Tables["choicePrintOutput"].Rows[1]["checkCol"].ToString() == "True")
                {
                    // The mode comes from the second row (index 1) of choicePrintOutput, so that
                    // table needs at least two rows; checkCol must render exactly as "True" to
                    // choose two-sided merging.
                    pdfd.Merge_Report_bothSides(Path.Combine(outputFilePath, outputTypeName), Path.Combine(outputFilePath, testName + "_" + outputTypeName + ".pdf"), nullPagePath, null);
                }
                else
                {
                    // Any other checkCol text, including "False" or an empty value, falls back to
                    // one-sided merging.
                    pdfd.Merge_Report_oneSides(Path.Combine(outputFilePath, outputTypeName), Path.Combine(outputFilePath, testName + "_" + outputTypeName + ".pdf"), nullPagePath, null);
                }
            }

            // Deletion runs only after the merge call returns. The merged PDF sits beside the
            // folder rather than inside it, so the recursive delete does not remove it.
            try
            {
                Directory.Delete(Path.Combine(outputFilePath, outputTypeName), true);
            }
            catch (Exception e)
            {
                // Any delete failure is rethrown as TempFileDeleteException, keeping the cause as
                // the inner exception.
                throw new TempFileDeleteException(e);
            }
        }

        #endregion

        #region Choiceの度数指定取得
        /// <summary>
        /// choice分析項目・度数指定
        /// choiceUsedCategoryテーブルからチェックされている出力分析項目区分を
        /// リストにして返すメソッド
        /// </summary>
        /// <param name="choiceds"></param>
        /// <returns></returns>
        public static List<int> GetCategoryNumList(DataSet choiceds)
        {
            // Returns 1-based positions of rows whose Chk is true: rows checked true, false, true
            // give [1, 3].
            List<int> list = new List<int>();
            string tableName = "choiceUsedCategory";
            if (
                choiceds.Tables.Contains(tableName)
                &&
                choiceds.Tables[tableName].Rows.Count > 0
                )
            {
                for (int i = 0; i < choiceds.Tables[tableName].Rows.Count; i++)
                {
                    DataRow dr = choiceds.Tables[tableName].Rows[i];
                    if (Convert.ToBoolean(dr["Chk"]))
                    {
                        list.Add(i + 1);
                    }
                }
            }
            else
            {
                // A missing or empty table defaults to [1], but a table whose rows are all
                // unchecked returns an empty list.
                list.Add(1);
            }
            return list;
        }
        /// <summary>
        /// choice属性・度数指定
        /// choiceUsedPropertyテーブルからチェックされている出力分析項目区分を
        /// リストにして返すメソッド
        /// </summary>
        /// <param name="choiceds"></param>
        /// <returns></returns>
        public static List<int> GetPropertyNumList(DataSet choiceds)
        {
            // Same rule as GetCategoryNumList, applied to choiceUsedProperty.
            List<int> list = new List<int>();
            string tableName = "choiceUsedProperty";
            if (
                choiceds.Tables.Contains(tableName)
                &&
                choiceds.Tables[tableName].Rows.Count > 0
                )
            {
                for (int i = 0; i < choiceds.Tables[tableName].Rows.Count; i++)
                {
                    DataRow dr = choiceds.Tables[tableName].Rows[i];
                    if (Convert.ToBoolean(dr["Chk"]))
                    {
                        list.Add(i + 1);
                    }
                }
            }
            else
            {
                list.Add(1);
            }
            return list;
        }


        #endregion

        #region IDisposable メンバ

        /// <summary>
        /// Dispose()で呼ばれた場合と、ファイナライザから呼ばれた場合を判断するため
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless; only the first call does any work.
            if (this.disposed)
                return;

            //呼び出し元がDispose()の場合
            if (disposing)
            {
                // reportItemCreator is released only on an explicit Dispose, never from the
                // finalizer path.
                if (this.reportItemCreator != null) this.reportItemCreator.Dispose();
            }
            this.disposed = true;
        }

        /// <summary>
        /// 終了処理を実施します
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup is already done, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
