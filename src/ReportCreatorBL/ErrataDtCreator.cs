/*
 * Builds a per-examinee correctness table. Each examinee row is copied, matched to exactly one
 * scanned answer row by its key properties, and given one cell per answer column holding the text
 * the question's errata checker returns. The questionSettingEntity decides, through Scorer, which
 * questions are skipped. Each question DataSet names in its first column the scanned columns to
 * read. A boolean column records whether a scanned row was found.
 */
using System.Data;
using Definition.QuestionSetting;
using QuestionSettingBL;
using System.Collections.Generic;
using System.Linq;

namespace ReportCreatorBL
{
    class ErrataDtCreator
    {
        public DataTable CreateDt(DataTable examineeDt, DataTable displayScannedDt, List<string> keyPropertyNameList, List<string> questionNameList, List<DataSet> questionDsList, QuestionSettingEntity questionSettingEntity)
        {
            var errataDt = examineeDt.Copy();

            // Question columns that exist in the scanned table are created as strings, unless the
            // examinee copy already has them.
            for (int i = 0; i < questionNameList.Count; i++)
            {
                var questionName = questionNameList[i];
                if (displayScannedDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName) && !errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                {
                    errataDt.Columns.Add(questionNameList[i], typeof(string));
                }
            }

            // Added before the row loop so every row, matched or not, receives a value.
            errataDt.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));

            foreach (DataRow errataRow in errataDt.Rows)
            {
                string filterText = "";

                // Builds a DataTable.Select expression such as K1 = '12' AND K2 = 'x''y', doubling
                // single quotes so a value containing one stays a literal. The value comes from
                // the examinee column mapped by GetPropertyColumnName, while the scanned table is
                // filtered on the raw property name. An empty key list leaves the filter empty,
                // which selects every scanned row.
                foreach (var keyPropertyName in keyPropertyNameList)
                {
                    if (filterText.Length > 0)
                    {
                        filterText += " AND ";
                    }

                    var columnName = ExamineeDtCreator.GetPropertyColumnName(keyPropertyName);

                    filterText += keyPropertyName + " = '" + errataRow[columnName].ToString().Replace("'", "''") + "'";
                }

                var scannedRows = displayScannedDt.Select(filterText);

                var hasScanned = false;

                // Zero or several matches leave the answer cells untouched and the exists flag
                // false.
                if (scannedRows.Length == 1)
                {
                    var scannedRow = scannedRows[0];

                    var skipQuestionNameList = new List<string>();

                    // Skipping applies only when big-question settings exist; otherwise the list
                    // stays empty and every question is scored.
                    if (questionSettingEntity.BigQuestionSettingDt.Rows.Count > 0)
                    {
                        var scorer = new Scorer(questionSettingEntity);

                        skipQuestionNameList = scorer.GetSkipColumnNameList(scannedRow);
                    }

                    for (int i = 0; i < questionDsList.Count; i++)
                    {
                        var questionDs = questionDsList[i];

                        var answer_List = new List<string>();

                        var columnDt = questionDs.Tables["設問名"];

                        // Answers are read in the order of the question's column rows, and
                        // errata_List is indexed by the same j below, so the checker must return
                        // one entry per column.
                        for (int j = 0; j < columnDt.Rows.Count; j++)
                        {
                            var scannedColumnName = columnDt.Rows[j][0].ToString();
                            answer_List.Add(scannedRow[scannedColumnName].ToString());
                        }

                        var getErrata = QuestionSettingBL.QuestionScorer.IGetErrataFactory.CreateIGetErrata(questionDs);

                        var errata_List = getErrata.GetErrata(questionDs, answer_List);

                        var digit_ColumnName = columnDt.Rows[0][0].ToString();

                        for (int j = 0; j < columnDt.Rows.Count; j++)
                        {
                            var uraResult_ColumnName = columnDt.Rows[j][0].ToString();

                            // The skip check uses the first column name of the question, so a
                            // skipped question leaves all of its cells unset.
                            if (skipQuestionNameList.Contains(digit_ColumnName))
                            {
                                continue;
                            }

                            // Columns can be added here mid-loop, so rows processed earlier hold
                            // DBNull in them.
                            if (!errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(uraResult_ColumnName))
                            {
                                errataDt.Columns.Add(uraResult_ColumnName, typeof(string));
                            }

                            errataRow[uraResult_ColumnName] = errata_List[j];
                        }
                    }

                    hasScanned = true;
                }

                errataRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = hasScanned;
            }

            return errataDt;
        }
    }
}
