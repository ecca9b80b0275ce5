/*
 * Converts a scanned-answer DataTable into an Excel or CSV file, with an optional extra step that
 * crops free-comment images and places them in the workbook. The Export overloads all follow the
 * same path. They copy the table and drop columns whose Visible extended property is "False". If
 * the mapping file exists, they read its settings and replacement rows and rewrite cell values,
 * either token by token or by collapsing multi-marks to one fixed value. The second Export
 * overload and freeCommentExport can also expand choice columns into one marked/unmarked column
 * per mark value. Finally they can prepend a "No." column and write the result through
 * Core.OutputData. freeCommentExport first runs createOutputData, which writes one cropped jpg per
 * row and comment type. It then writes the workbook and reopens it with ExcelDealer to insert
 * those images row by row. The helpers that rebuild a table take it by ref, clear the caller's
 * columns and re-add them, so callers must pass a table they own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.VisualBasic;

using Core;
using Definition;

using System.Drawing;

namespace CommonConfirmerBL
{
    /// <summary>
    /// Only static members; all state travels through the DataTables and entities passed in, so
    /// calls do not affect one another.
    /// </summary>
    public class Output
    {
        /// <summary>
        /// DataTableの内容を指定したファイル名のExcelファイルに出力する。
        /// </summary>
        /// <param name="outputFilePath">出力ファイルのパス</param>
        /// <param name="dTable">出力するDatatable</param>
        public static void OutputCSV(string outputFilePath, DataTable dTable, string delimiter = ",")
        {
            // Works on a copy so the caller's table keeps its bookkeeping columns; each Remove
            // throws ArgumentException if that column is absent, so the input must carry all
            // three.
            DataTable dt = dTable.Copy();
            dt.TableName = "output";
            dt.Columns.Remove("SheetOrderNumber");
            dt.Columns.Remove("rowNumber");
            dt.Columns.Remove("key");

            // The result goes through OutputExcel, so the written format is decided there, not by
            // the method name or the delimiter argument.
            Core.OutputData.OutputExcel(outputFilePath, dt);
        }

        #region  旧処理(QS出力データ作成処理のみ)
        // 旧処理
        public static void Export(string mappingFilePath,string outputFilePath, DataTable targetData, string templateFilePath = null, bool _insertRowNumber = false)
        {
            // Columns are removed from the clone while the loop enumerates the original's Columns,
            // which avoids modifying the collection being enumerated.
            DataTable clonedTable = targetData.Copy(); //実態は編集用.値置き換えとmulti/singleFixed値に使用
            foreach (DataColumn targetColumn in targetData.Columns)
            {
                if(targetColumn.ExtendedProperties.ContainsKey("Visible"))
                {
                    // Only a property equal to the text "False" hides a column; the (string) cast
                    // throws InvalidCastException if the property holds a non-string value.
                    if((string)targetColumn.ExtendedProperties["Visible"] == false.ToString())
                    {
                        clonedTable.Columns.Remove(targetColumn.ColumnName);
                    }
                }
            }

            #region 出力ファイルのパス編集
            //追加処理
            if (File.Exists(mappingFilePath))
            {
                bool _maltiMark_FixedValue;
                string _delimiter, _multiMarkValue, _noMarkValue;

                // XControler is disposed as soon as the four settings are read; each GetStringBy
                // call supplies the default used when the setting is missing.
                using (Core.XControler x = new Core.XControler(mappingFilePath))
                {
                    // Convert.ToBoolean on a string accepts only "True"/"False" (any case,
                    // surrounding spaces allowed) and throws FormatException otherwise.
                    _maltiMark_FixedValue = Convert.ToBoolean(x.GetStringBy("MaltiMark_FixedValue", "False"));
                    _delimiter = x.GetStringBy("Delimiter", "|");
                    _multiMarkValue = x.GetStringBy("MultiMarkValue", "M");
                    _noMarkValue = x.GetStringBy("NoMarkValue", "");
                }
                // The first table of the mapping file is read separately and supplies the rows
                // with columnName, oldValue and newValue that the replace helpers filter on.
                var replaceDt = Core.XControler.XMLToDataSet(mappingFilePath).Tables[0];

                // Source cells are always split on '|'. In fixed mode "1|3" becomes the multi-mark
                // value ("M" by default). In token mode, mapping 1->A turns "1|3" into "A" +
                // delimiter + "3".
                if (_maltiMark_FixedValue) { replaceTable_MultiMarkFixedValue(ref clonedTable, replaceDt, '|', _multiMarkValue, _noMarkValue); }
                else { replaceTable(ref clonedTable, replaceDt, '|', _delimiter, _noMarkValue); }
            }

            // Numbering runs after replacement, so the new "No." column is never matched against
            // mapping rows.
            if (_insertRowNumber)
            {
                insertRowNumber(ref clonedTable);
            }

            // A template path takes priority over the output file's extension.
            if (templateFilePath != null)
            {
                Core.OutputData.OutputExcel(outputFilePath, clonedTable, templateFilePath);
            }
            else
            {
                // GetExtension returns the dot and the switch is case-sensitive, so "out.XLSX"
                // falls through to the CSV branch.
                string ext = Path.GetExtension(outputFilePath);
                switch (ext)
                {
                    case ".xls":
                    case ".xlsx":
                        Core.OutputData.OutputExcel(outputFilePath, clonedTable);
                        break;
                    case ".csv":
                    case ".txt":
                    // Any extension other than .xls/.xlsx, including none, is written as CSV.
                    default:
                        {
                            Core.OutputData.OutputCSV(outputFilePath, clonedTable);
                        } break;
                }
            }
            #endregion

        }
        #endregion

        #region  旧処理(QS出力データ＋選択肢出力整形処理)
        //旧処理(Common出力＋QS出力データ＋選択肢出力整形処理)
        public static void Export(string mappingFilePath, string readDataFolderPath,ScannedDataEntity scannedDataEntity ,SheetInfoEntity sheetInfoEntity ,string outputFilePath, DataTable targetData, string templateFilePath = null, bool _insertRowNumber = false)
        {

            // Same copy-and-hide step as the simpler Export; the original's columns are enumerated
            // so removal from the clone is safe.
            DataTable clonedTable = targetData.Copy(); //実態は編集用.値置き換えとmulti/singleFixed値に使用

            #region 出力除外カラムを除く
            foreach (DataColumn targetColumn in targetData.Columns)
            {
                if (targetColumn.ExtendedProperties.ContainsKey("Visible"))
                {
                    if ((string)targetColumn.ExtendedProperties["Visible"] == false.ToString())
                    {
                        clonedTable.Columns.Remove(targetColumn.ColumnName);
                    }
                }
            }
            #endregion 

            // Built whether or not a mapping file exists, because choice-column expansion happens
            // in both branches below.
            OutputChoicesEntity _outputChoicesEntity = OutputChoicesEntity.CreateOutputChoicesEntity(readDataFolderPath, scannedDataEntity);

            #region 出力ファイルのパス編集
            //追加処理
            if (File.Exists(mappingFilePath))
            {
                bool _maltiMark_FixedValue;
                string _delimiter, _multiMarkValue, _noMarkValue;

                using (Core.XControler x = new Core.XControler(mappingFilePath))
                {
                    _maltiMark_FixedValue = Convert.ToBoolean(x.GetStringBy("MaltiMark_FixedValue", "False"));
                    _delimiter = x.GetStringBy("Delimiter", "|");
                    _multiMarkValue = x.GetStringBy("MultiMarkValue", "M");
                    _noMarkValue = x.GetStringBy("NoMarkValue", "");
                }
                var replaceDt = Core.XControler.XMLToDataSet(mappingFilePath).Tables[0];

                // These overloads also rebuild the table so that columns chosen by the
                // OutputChoicesEntity become one column per mark value.
                if (_maltiMark_FixedValue) { replaceTable_MultiMarkFixedValue(ref clonedTable, replaceDt, '|', _multiMarkValue, _noMarkValue, _outputChoicesEntity, scannedDataEntity, sheetInfoEntity); }
                else { replaceTable(ref clonedTable, replaceDt, '|', _delimiter, _noMarkValue, _outputChoicesEntity, scannedDataEntity, sheetInfoEntity); }
            }
            else
            {
                // Without a mapping file, choice columns are still expanded, but no value
                // replacement and no empty-cell substitution take place.
                transformToOutputChoicesDt(ref clonedTable, '|',  _outputChoicesEntity,  scannedDataEntity , sheetInfoEntity);
            }

            if (_insertRowNumber)
            {
                insertRowNumber(ref clonedTable);
            }

            if (templateFilePath != null)
            {
                Core.OutputData.OutputExcel(outputFilePath, clonedTable, templateFilePath);
            }
            else
            {
                string ext = Path.GetExtension(outputFilePath);
                switch (ext)
                {
                    case ".xls":
                    case ".xlsx":
                        Core.OutputData.OutputExcel(outputFilePath, clonedTable);
                        break;
                    case ".csv":
                    case ".txt":
                    default:
                        {
                            Core.OutputData.OutputCSV(outputFilePath, clonedTable);
                        }
                        break;
                }
            }
            #endregion
        }
        #endregion

        #region 出力前処理(No保存 全半角変換 列削除 置換処理)
        //旧処理
        private static void insertRowNumber(ref DataTable outputDt)
        {
            // The empty DataTable created here is immediately replaced by the copy.
            DataTable copyTable = new DataTable();
            copyTable = outputDt.Copy();

            // The caller's table is disposed and the ref parameter is pointed at a new table, so
            // any other reference the caller holds keeps the old, disposed instance.
            outputDt.Dispose();

            outputDt = new DataTable();
            outputDt.TableName = copyTable.TableName;
            // "No." is added first so it becomes the leftmost column; the int rowIndex is stored
            // into this string column by DataTable's conversion.
            outputDt.Columns.Add("No.", typeof(string));

            foreach (DataColumn dc in copyTable.Columns)
            {
                outputDt.Columns.Add(dc.ColumnName, dc.DataType);
            }
            int rowIndex = 1;
            foreach (DataRow targetDr in copyTable.Rows)
            {
                // Deleted rows are skipped without consuming a number, so rows A, deleted B, C are
                // numbered 1 and 2.
                if (targetDr.RowState == DataRowState.Deleted) { continue; }
                DataRow dr = outputDt.NewRow();

                dr["No."] = rowIndex;
                foreach (DataColumn c in copyTable.Columns)
                {
                    dr[c.ColumnName] = targetDr[c.ColumnName];
                }
                outputDt.Rows.Add(dr);
                rowIndex++;
            }
        }
        //旧処理
        private static void ConevertNarrowString(ref DataTable dTable)
        {
            foreach (DataRow targetRow in dTable.Rows)
            {
                if (targetRow.RowState == DataRowState.Deleted) { continue; }
                foreach (DataColumn targetColumn in dTable.Columns)
                {
                    // StrConv with VbStrConv.Narrow and locale 1041 (Japanese) turns full-width
                    // characters into half-width ones; each cell is written back as a string.
                    string convValue = Strings.StrConv(targetRow.Field<Object>(targetColumn).ToString(), VbStrConv.Narrow, 1041);
                    targetRow.SetField<Object>(targetColumn, convValue);
                }
            }
        }
        //旧処理
        private static void replaceString(ref DataTable targetTable, string oldString, string newString)
        {
            foreach (DataRow dr in targetTable.Rows)
            {
                foreach (DataColumn dc in targetTable.Columns)
                {
                    // Every cell in every column is rewritten as its string form with all
                    // occurrences of oldString replaced, even when nothing matches.
                    dr[dc] = dr[dc].ToString().Replace(oldString, newString);
                }
            }
        }
        //旧処理
        private static void replaceEmptyString(ref DataTable targetTable, string newString)
        {
            foreach (DataRow dr in targetTable.Rows)
            {
                foreach (DataColumn dc in targetTable.Columns)
                {
                    // DBNull.ToString() is empty, so null cells receive newString as well as
                    // empty-string cells.
                    if (string.IsNullOrEmpty(dr[dc].ToString()))
                    {
                        dr[dc] = newString;
                    }
                }
            }
        }
        //旧処理
        private static void replaceTable(ref DataTable copyTable, DataTable replaceDt)
        {
            // Mapping rows are the outer loop, so each rule runs over the whole table before the
            // next one; a later rule can therefore rewrite an earlier rule's output.
            for (int i = 0; i < replaceDt.Rows.Count; i++)
            {
                DataRow replaceDr = replaceDt.Rows[i];

                foreach (DataRow targetDr in copyTable.Rows)
                {
                    string oldValue = replaceDr.Field<string>("oldValue");

                    // The pattern matches oldValue only as a whole '|'-separated token: the entire
                    // cell, the first token, the last token, or a middle token with both bars.
                    // Regex.Escape makes characters such as '.' literal. For oldValue "1", the
                    // cell "1|12" matches "1|" but not the "12".
                    string pattern = string.Format(@"^{0}$|^{0}\||\|{0}$|\|{0}\|", Regex.Escape(oldValue));
                    string sentence = targetDr.Field<Object>(replaceDr.Field<string>("columnName")).ToString();

                    Match m = Regex.Match(sentence, pattern);

                    if (m.Success)
                    {
                        // The matched text, delimiters included, has oldValue swapped out. That
                        // one replacement string is then used for every match in the cell, so
                        // "1|12" becomes "A|12" for newValue "A".
                        string newValue = m.Value.Replace(oldValue, replaceDr.Field<string>("newValue"));//　置き換える
                        targetDr.SetField<string>(replaceDr.Field<string>("columnName"), Regex.Replace(sentence, pattern, newValue));
                    }
                }
            }

        }
        //旧処理
        private static void replaceTable(ref DataTable targetTable, DataTable replaceDt, char oldDelimiter, string newDelimiter, string noMarkValue)
        {
            foreach (DataColumn targetColumn in targetTable.Columns)
            {
                // The query is lazy and is re-evaluated for each target row. The OrderBy keeps the
                // mapping rows in file order.
                IEnumerable<DataRow> replaceRows = replaceDt.AsEnumerable()
                    .Where(row => row.Field<string>("columnName") == targetColumn.ColumnName)
                    .OrderBy(row => replaceDt.Rows.IndexOf(row));

                foreach (DataRow targetDr in targetTable.Rows)
                {
                    if (targetDr.RowState == DataRowState.Deleted) { continue; }
                    string value = targetDr[targetColumn].ToString();
                    // An empty or null cell becomes noMarkValue and skips replacement and
                    // re-delimiting entirely.
                    if (string.IsNullOrEmpty(value)) { targetDr[targetColumn] = noMarkValue; continue; }
                    string[] values = value.Split(oldDelimiter);

                    // Rules are applied in file order to the same token array, so they chain: with
                    // 1->2 then 2->3, token "1" ends as "3".
                    foreach (DataRow replaceRow in replaceRows)
                    {
                        string oldValue = replaceRow.Field<string>("oldValue");
                        string newValue = replaceRow.Field<string>("newValue");

                        for (int i = 0; i < values.Length; i++)
                        {
                            if (values[i] == oldValue)
                            {
                                values[i] = newValue;//　置き換える
                            }
                        }
                    }
                    // The tokens and newDelimiter are passed to StringControler.ConcatStrings,
                    // whose result becomes the cell value; a single-token cell stays a single
                    // value.
                    targetDr[targetColumn] = StringControler.ConcatStrings(newDelimiter, values);
                }
            }
        }
        //旧処理
        private static void replaceTable(ref DataTable targetTable, DataTable replaceDt, char oldDelimiter, string newDelimiter, string noMarkValue, OutputChoicesEntity outputChoicesEntity, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // The caller's table is emptied of rows and columns and rebuilt from this copy. Output
            // columns keep the source order, with each expanded choice column replaced in place by
            // its per-value columns.
            DataTable copyTable = targetTable.Copy(); //コピー元
            targetTable.Clear();
            targetTable.Columns.Clear();

            foreach (DataColumn tempColumn in copyTable.Columns)
            {
                IEnumerable<DataRow> replaceRows = replaceDt.AsEnumerable()
                    .Where(row => row.Field<string>("columnName") == tempColumn.ColumnName)
                    .OrderBy(row => replaceDt.Rows.IndexOf(row));

                // The entity decides per source column whether it is expanded into one column per
                // mark value or kept as a single replaced column.
                bool useChoicesState = outputChoicesEntity.CheckUseColumn(tempColumn.ColumnName);

                List<string> unitValueList = null;
                List<string> newColumnNameList = null;
                if (useChoicesState)
                {
                    // Candidate mark values are taken after mapping replacement, so the new column
                    // names and the cell comparisons use the replaced values.
                    unitValueList = getMarkValueList(scannedDataEntity, sheetInfoEntity, replaceRows,tempColumn.ColumnName);//選択肢候補取得
                    newColumnNameList = getColumnNameList(unitValueList, tempColumn.ColumnName);//新しい列名制作

                    foreach (string newColumnName in newColumnNameList)
                    {
                        // The generated names must not clash with other column names, because
                        // DataColumnCollection.Add rejects duplicates.
                        targetTable.Columns.Add(newColumnName, tempColumn.DataType);
                    }
                }
                else
                {
                    targetTable.Columns.Add(tempColumn.ColumnName, tempColumn.DataType);
                }

                // dtIndex counts only non-deleted source rows. Rows are created while the first
                // column is processed and reused by index for later columns, which keeps each
                // output row aligned with one source row.
                int dtIndex = 0;

                foreach (DataRow tempDr in copyTable.Rows)
                {
                    if (tempDr.RowState == DataRowState.Deleted) { continue; }

                    DataRow targetDr = null;
                    if (targetTable.Rows.Count > dtIndex)
                    {
                        targetDr = targetTable.Rows[dtIndex];
                    }
                    else
                    {
                        targetDr = targetTable.NewRow();
                        targetTable.Rows.Add(targetDr);
                    }

                    if (useChoicesState)
                    {
                        // Choice columns write the entity's marked/unmarked output values into
                        // every generated column for this row.
                        setOutputValue_OutputChoices(ref targetDr ,tempDr ,tempColumn.ColumnName ,newColumnNameList ,unitValueList ,oldDelimiter, replaceRows, outputChoicesEntity.OutputValue_Marked, outputChoicesEntity.OutputValue_Nomark);
                    }
                    else
                    {
                        // Non-choice columns get token replacement and empty-cell substitution,
                        // exactly as in the in-place replaceTable overload.
                        setOutputValue(ref targetDr ,tempDr ,tempColumn.ColumnName, noMarkValue, oldDelimiter ,newDelimiter ,replaceRows);
                    }

                    dtIndex += 1;
                }
            }
        }
        //旧処理
        private static void setOutputValue(ref DataRow targetDr, DataRow tempDr, string targetColumnName)
        {
            // Copies the cell as text with no replacement; DBNull becomes an empty string.
            string value = tempDr[targetColumnName].ToString();
            targetDr[targetColumnName] = value;
        }
        //旧処理
        private static void setOutputValue_OutputChoices(ref DataRow targetDr, DataRow tempDr, string targetColumnName, List<string> newColumnNameList, List<string> unitValueList, char oldDelimiter, string markedValue_Choices, string nomarkValue_Choices)
        {
            // An empty cell splits into one empty token, so every generated column stays unmarked
            // unless a candidate value is itself empty.
            string value = tempDr[targetColumnName].ToString();
            string[] values = value.Split(oldDelimiter);

            // newColumnNameList and unitValueList are parallel lists from getColumnNameList, so
            // index i names the column for value i. For cell "2|4" and values [1,2,3,4], the
            // result is unmarked, marked, unmarked, marked.
            for (int i = 0; i < unitValueList.Count; i++)
            {
                string newColumnName = newColumnNameList[i];
                string unitValue = unitValueList[i];
                string cellValue = nomarkValue_Choices;

                foreach (string eachValue in values)
                {
                    if (eachValue == unitValue)
                    {
                        cellValue = markedValue_Choices;
                        break;
                    }
                }

                targetDr[newColumnName] = cellValue;
            }
        }
        //旧処理
        private static void setOutputValue(ref DataRow targetDr, DataRow tempDr, string targetColumnName, string noMarkValue, char oldDelimiter, string newDelimiter, IEnumerable<DataRow> replaceRows)
        {
            string value = tempDr[targetColumnName].ToString();
            // The raw text is written first and then overwritten, either by noMarkValue for an
            // empty cell or by the re-delimited tokens.
            targetDr[targetColumnName] = value;
            if (string.IsNullOrEmpty(value)) { targetDr[targetColumnName] = noMarkValue; return; }

            string[] values = value.Split(oldDelimiter);

            // Same chained, file-order token replacement as the in-place replaceTable; the result
            // replaces the raw text written above.
            foreach (DataRow replaceRow in replaceRows)
            {
                string oldValue = replaceRow.Field<string>("oldValue");
                string newValue = replaceRow.Field<string>("newValue");

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] == oldValue)
                    {
                        values[i] = newValue;//　置き換える
                    }
                }
            }

            targetDr[targetColumnName] = StringControler.ConcatStrings(newDelimiter, values);
        }
        //旧処理
        private static void setOutputValue_OutputChoices(ref DataRow targetDr, DataRow tempDr, string targetColumnName, List<string> newColumnNameList, List<string> unitValueList, char oldDelimiter, IEnumerable<DataRow> replaceRows, string markedValue_Choices, string nomarkValue_Choices)
        {
            string value = tempDr[targetColumnName].ToString();
            string[] values = value.Split(oldDelimiter);

            // Replacement runs before matching because the candidate values from getMarkValueList
            // were replaced with the same rows. With mapping 1->A, cell "1" marks the column "Q -
            // A".
            foreach (DataRow replaceRow in replaceRows)
            {
                string oldValue = replaceRow.Field<string>("oldValue");
                string newValue = replaceRow.Field<string>("newValue");

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] == oldValue)
                    {
                        values[i] = newValue;//置き換え
                    }
                }
            }

            for (int i = 0; i < unitValueList.Count; i++)
            {
                string newColumnName = newColumnNameList[i];
                string unitValue = unitValueList[i];
                string cellValue = nomarkValue_Choices;

                foreach (string eachValue in values)
                {
                    if (eachValue == unitValue)
                    {
                        cellValue = markedValue_Choices;
                        break;
                    }
                }

                targetDr[newColumnName] = cellValue;
            }
        }
        //旧処理
        private static void setOutputValue_MultMarkFixedValue(ref DataRow targetDr, DataRow tempDr, string targetColumnName, string noMarkValue, char oldDelimiter, string multiMarkValue, IEnumerable<DataRow> replaceRows)//FixedValue
        {
            // The raw text is the fallback when no mapping row matches the single value.
            string value = tempDr[targetColumnName].ToString();
            targetDr[targetColumnName] = value;//初期値設定

            // The empty check comes first, so an empty cell gives noMarkValue rather than the
            // multi-mark value; any cell containing the delimiter, such as "1|3", becomes
            // multiMarkValue.
            if (string.IsNullOrEmpty(value)) { targetDr[targetColumnName] = noMarkValue; return; }
            if (value.Contains(oldDelimiter)) { targetDr[targetColumnName] = multiMarkValue; return; }

            foreach (DataRow replaceRow in replaceRows)
            {
                string oldValue = replaceRow.Field<string>("oldValue");
                string newValue = replaceRow.Field<string>("newValue");

                // Only the whole cell value is compared, and the first matching rule wins, so
                // rules do not chain here as they do in token mode.
                if (value == oldValue) { targetDr[targetColumnName] = newValue; break; }
            }
        }

        //旧処理
        private static List<string> getMarkValueList(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string originalColumnName)
        {
            // First() throws InvalidOperationException when no group exists for the column name;
            // only the first group's categories are used.
            DataRow firstGroupRow = scannedDataEntity.GetGroups(originalColumnName).First(); //　元のカラム名（9-1など）

            // カテゴリ取得
            DataRow[] _markCategoryRows = scannedDataEntity.GetMarkCategory((int)firstGroupRow.Field<long>("groupID"));

            List<string> _markValues = new List<string>();

            // Walks category -> mark areas -> mark units and collects each unit's markValue once,
            // in first-seen order, which later sets the order of the generated columns.
            foreach (DataRow markCategoryRow in _markCategoryRows)
            {
                // IDs are parsed from their string form, so any non-numeric value throws
                // FormatException.
                int markCategoryId = int.Parse(markCategoryRow["markCategoryID"].ToString());

                // 識別枠取得
                DataRow[] _markAreaRows = sheetInfoEntity.GetMarkAreas(markCategoryId);

                foreach (DataRow markAreaRow in _markAreaRows)
                {
                    int markAreaId = int.Parse(markAreaRow["ID"].ToString());

                    // 識別単位取得
                    DataRow[] _markUnitRows = sheetInfoEntity.GetMarkUnits(markAreaId);


                    foreach (DataRow markUnitRow in _markUnitRows)
                    {
                        string _markValue = markUnitRow["markValue"].ToString();

                        // List.Contains deduplicates with an ordinal comparison, so values that
                        // differ only in case or width stay separate.
                        if (!_markValues.Contains(_markValue))
                        {
                            _markValues.Add(_markValue);
                        }
                    }
                }
            }

            return _markValues;
        }
        //旧処理
        private static List<string> getMarkValueList(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<DataRow> replaceRows, string originalColumnName)
        {
            // Same walk as the three-argument overload, except that each value is mapped before
            // deduplication.
            DataRow firstGroupRow = scannedDataEntity.GetGroups(originalColumnName).First(); //　元のカラム名（9-1など）

            // カテゴリ取得
            DataRow[] _markCategoryRows = scannedDataEntity.GetMarkCategory((int)firstGroupRow.Field<long>("groupID"));

            List<string> _markValues = new List<string>();

            foreach (DataRow markCategoryRow in _markCategoryRows)
            {
                int markCategoryId = int.Parse(markCategoryRow["markCategoryID"].ToString());

                // 識別枠取得
                DataRow[] _markAreaRows = sheetInfoEntity.GetMarkAreas(markCategoryId);

                foreach (DataRow markAreaRow in _markAreaRows)
                {
                    int markAreaId = int.Parse(markAreaRow["ID"].ToString());

                    // 識別単位取得
                    DataRow[] _markUnitRows = sheetInfoEntity.GetMarkUnits(markAreaId);


                    foreach (DataRow markUnitRow in _markUnitRows)
                    {
                        string _markValue = markUnitRow["markValue"].ToString();
                        // Because mapping happens before the duplicate check, raw values "1" and
                        // "2" both mapped to "Y" produce a single "Q - Y" column.
                        replaceMarkValue(replaceRows, ref _markValue);

                        if (!_markValues.Contains(_markValue))
                        {
                            _markValues.Add(_markValue);
                        }
                    }
                }
            }

            return _markValues;
        }
        //旧処理
        private static List<string> getColumnNameList(List<string> unitValueList, string originalColumnName)
        {
            List<string> _columnNames = new List<string>();
            foreach (string value in unitValueList)
            {
                // Source column "9-1" with value "3" gives the column name "9-1 - 3".
                string _columnName = originalColumnName + " - " + value;
                _columnNames.Add(_columnName);
            }
            return _columnNames;
        }
        //旧処理
        private static void replaceMarkValue(IEnumerable<DataRow> replaceRows, ref string markValue)
        {
            foreach (DataRow replaceRow in replaceRows)
            {
                string oldValue = replaceRow.Field<string>("oldValue");
                string newValue = replaceRow.Field<string>("newValue");

                // Only the first matching rule applies; values with no matching rule are left
                // unchanged.
                if (markValue == oldValue) { markValue = newValue; return; }
            }
        }

        //旧処理
        private static void replaceTable_MultiMarkFixedValue(ref DataTable targetTable, DataTable replaceDt, char oldDelimiter, string multiMarkValue, string noMarkValue)
        {
            // Rewrites cells in place without changing columns; each column uses only the mapping
            // rows whose columnName equals its own name.
            foreach (DataColumn targetColumn in targetTable.Columns)
            {
                IEnumerable<DataRow> replaceRows = replaceDt.AsEnumerable()
                    .Where(row => row.Field<string>("columnName") == targetColumn.ColumnName)
                    .OrderBy(row => replaceDt.Rows.IndexOf(row));

                foreach (DataRow targetDr in targetTable.Rows)
                {
                    if (targetDr.RowState == DataRowState.Deleted) { continue; }
                    string value = targetDr[targetColumn].ToString();

                    // The checks are ordered: empty first, then any '|' gives the multi-mark
                    // value, and only a single value reaches the mapping lookup.
                    if (string.IsNullOrEmpty(value)) { targetDr[targetColumn] = noMarkValue; continue; }
                    if (value.Contains(oldDelimiter)) { targetDr[targetColumn] = multiMarkValue; continue; }

                    foreach (DataRow replaceRow in replaceRows)
                    {
                        string oldValue = replaceRow.Field<string>("oldValue");
                        string newValue = replaceRow.Field<string>("newValue");

                        // The first matching rule wins; an unmatched single value keeps its
                        // original text.
                        if (value == oldValue) { targetDr[targetColumn] = newValue; break; }
                    }
                }
            }
        }
        //旧処理
        private static void replaceTable_MultiMarkFixedValue(ref DataTable targetTable, DataTable replaceDt, char oldDelimiter, string multiMarkValue, string noMarkValue, OutputChoicesEntity outputChoicesEntity, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Rebuilds the caller's table like the token-mode overload. Choice columns are still
            // expanded with token replacement; only non-choice columns use the fixed multi-mark
            // rule.
            DataTable copyTable = targetTable.Copy(); //編集用
            targetTable.Clear();
            targetTable.Columns.Clear();

            foreach (DataColumn tempColumn in copyTable.Columns)
            {
                IEnumerable<DataRow> replaceRows = replaceDt.AsEnumerable()
                    .Where(row => row.Field<string>("columnName") == tempColumn.ColumnName)
                    .OrderBy(row => replaceDt.Rows.IndexOf(row));

                bool useChoicesState = outputChoicesEntity.CheckUseColumn(tempColumn.ColumnName);

                List<string> unitValueList = null;
                List<string> newColumnNameList = null;
                if (useChoicesState)
                {
                    unitValueList = getMarkValueList(scannedDataEntity, sheetInfoEntity, replaceRows,tempColumn.ColumnName);//選択肢候補取得
                    newColumnNameList = getColumnNameList(unitValueList, tempColumn.ColumnName);//新しい列名制作

                    foreach (string newColumnName in newColumnNameList)
                    {
                        targetTable.Columns.Add(newColumnName, tempColumn.DataType);
                    }
                }
                else
                {
                    targetTable.Columns.Add(tempColumn.ColumnName, tempColumn.DataType);
                }

                // Rows are created by the first column and reused by later ones, so every column
                // writes into the same row positions.
                int dtIndex = 0;

                foreach (DataRow tempDr in copyTable.Rows)
                {
                    if (tempDr.RowState == DataRowState.Deleted) { continue; }

                    DataRow targetDr = null;
                    if (targetTable.Rows.Count > dtIndex)
                    {
                        targetDr = targetTable.Rows[dtIndex];
                    }
                    else
                    {
                        targetDr = targetTable.NewRow();
                        targetTable.Rows.Add(targetDr);
                    }

                    if (useChoicesState)
                    {
                        setOutputValue_OutputChoices(ref targetDr ,tempDr ,tempColumn.ColumnName ,newColumnNameList ,unitValueList ,oldDelimiter, replaceRows, outputChoicesEntity.OutputValue_Marked, outputChoicesEntity.OutputValue_Nomark);
                    }
                    else
                    {
                        setOutputValue_MultMarkFixedValue(ref targetDr ,tempDr ,tempColumn.ColumnName, noMarkValue, oldDelimiter ,multiMarkValue ,replaceRows);
                    }

                    dtIndex += 1;
                }
            }
        }
       
        //旧処理
        private static void transformToOutputChoicesDt(ref DataTable targetTable, char oldDelimiter, OutputChoicesEntity outputChoicesEntity, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Used when no mapping file exists: choice columns are expanded from unreplaced mark
            // values, and every other column is copied verbatim as text.
            DataTable copyTable = targetTable.Copy(); //編集用
            targetTable.Clear();
            targetTable.Columns.Clear();

            foreach (DataColumn tempColumn in copyTable.Columns)
            {
                bool useChoicesState = outputChoicesEntity.CheckUseColumn(tempColumn.ColumnName);

                List<string> unitValueList = null;
                List<string> newColumnNameList = null;
                if (useChoicesState)
                {
                    unitValueList = getMarkValueList(scannedDataEntity, sheetInfoEntity,tempColumn.ColumnName);//選択肢候補取得
                    newColumnNameList = getColumnNameList(unitValueList, tempColumn.ColumnName);//新しい列名制作

                    foreach (string newColumnName in newColumnNameList)
                    {
                        targetTable.Columns.Add(newColumnName, tempColumn.DataType);
                    }
                }
                else
                {
                    targetTable.Columns.Add(tempColumn.ColumnName, tempColumn.DataType);
                }

                // Rows are created by the first column and reused by index for the rest, skipping
                // deleted source rows so the positions stay aligned.
                int dtIndex = 0;

                foreach (DataRow tempDr in copyTable.Rows)
                {
                    if (tempDr.RowState == DataRowState.Deleted) { continue; }

                    DataRow targetDr = null;
                    if (targetTable.Rows.Count > dtIndex)
                    {
                        targetDr = targetTable.Rows[dtIndex];
                    }
                    else
                    {
                        targetDr = targetTable.NewRow();
                        targetTable.Rows.Add(targetDr);
                    }

                    if (useChoicesState)
                    {
                        // The overload without replacement rows is used, so the raw tokens are
                        // compared against the raw mark values.
                        setOutputValue_OutputChoices(ref targetDr ,tempDr ,tempColumn.ColumnName ,newColumnNameList ,unitValueList ,oldDelimiter , outputChoicesEntity.OutputValue_Marked, outputChoicesEntity.OutputValue_Nomark);
                    }
                    else
                    {
                        setOutputValue(ref targetDr ,tempDr ,tempColumn.ColumnName);
                    }
                   
                    dtIndex += 1;
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes the workbook and then embeds, for each output row, the cropped free-comment image
        /// of each read type. createOutputData must run first because it writes the jpg files that
        /// the Excel step later inserts.
        /// </summary>
        public static void freeCommentExport(string mappingFilePath, string readDataFolderPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string outputFilePath, DataTable targetData, string templateFilePath = null, bool _insertRowNumber = false)
        {

            //下の編集処理で$付けされる可能性があるので、用意しておく
            DataTable copyDt = targetData.Copy();
            // Runs on the copy before anything else, so the columns it removes are also absent
            // from orignalCopyTable and from the output; it also saves the cropped images to disk.
            createOutputData(scannedDataEntity, sheetInfoEntity,copyDt ,readDataFolderPath);
            // The same read-type list drives both image creation in createOutputData and image
            // placement below.
            string[] types = scannedDataEntity.getMarkCategoryReadType();

            // Maps each sheet type to the largest part height on that sheet; the value is used
            // below to size the pictures.
            Dictionary<string, double> partHeights = new Dictionary<string, double>();
            DataRow[] sheets = sheetInfoEntity.GetSheets();

            foreach (DataRow sheet in sheets)
            {
                DataTable partHeight = scannedDataEntity.GetPartsInSheetExsistFreePart(sheet.Field<string>("type"));
                // The aggregate filter returns every row equal to the maximum height. First()
                // throws if the sheet has no parts, and Dictionary.Add throws if two sheets share
                // a type.
                DataRow[] parts = partHeight.Select("height = MAX(height)");

                double height = parts.First().Field<double>("height");
                partHeights.Add(sheet.Field<string>("type"), height);
            }

            // The copy is taken before the bookkeeping columns are removed, because the picture
            // loop below still needs sheetOrderNumber for each row.
            DataTable orignalCopyTable = copyDt.Copy(); //コメント確認用にDTのコピー

            #region 出力除外カラムを除く(CommonConfirmerの機能)
            // These three columns must exist, or Remove throws ArgumentException.
            copyDt.Columns.Remove("rowNumber");
            copyDt.Columns.Remove("sheetOrderNumber");
            copyDt.Columns.Remove("key");

            #endregion

            OutputChoicesEntity _outputChoicesEntity = OutputChoicesEntity.CreateOutputChoicesEntity(readDataFolderPath, scannedDataEntity);

            #region 出力ファイルのパス編集
            //追加処理
            if (File.Exists(mappingFilePath))
            {
                bool _maltiMark_FixedValue;
                string _delimiter, _multiMarkValue, _noMarkValue;

                using (Core.XControler x = new Core.XControler(mappingFilePath))
                {
                    _maltiMark_FixedValue = Convert.ToBoolean(x.GetStringBy("MaltiMark_FixedValue", "False"));
                    _delimiter = x.GetStringBy("Delimiter", "|");
                    _multiMarkValue = x.GetStringBy("MultiMarkValue", "M");
                    _noMarkValue = x.GetStringBy("NoMarkValue", "");
                }
                var replaceDt = Core.XControler.XMLToDataSet(mappingFilePath).Tables[0];

                if (_maltiMark_FixedValue) { replaceTable_MultiMarkFixedValue(ref copyDt, replaceDt, '|', _multiMarkValue, _noMarkValue, _outputChoicesEntity, scannedDataEntity, sheetInfoEntity); }
                else { replaceTable(ref copyDt, replaceDt, '|', _delimiter, _noMarkValue, _outputChoicesEntity, scannedDataEntity, sheetInfoEntity); }
            }
            else
            {
                transformToOutputChoicesDt(ref copyDt, '|', _outputChoicesEntity, scannedDataEntity, sheetInfoEntity);
            }

            // AcceptChanges removes rows in the Deleted state, so this copy holds only the live
            // rows. Those rows match, in order, the rows that the rebuild helpers and
            // insertRowNumber produced.
            orignalCopyTable.AcceptChanges();

            #endregion

            #region Common関連の出力既定
            // If a "No." column is added, the column indexes taken from `columns` below already
            // include it, because that collection is read after this step.
            if (_insertRowNumber)
            {
                insertRowNumber(ref copyDt);
            }
            #endregion

            #region 自由記述欄関連出力
            string[] commentTrue = scannedDataEntity.getMarkCategoryCommentExists();
            // `columns` is read after insertRowNumber, which may have swapped copyDt for a new
            // table, so it belongs to the table that is actually written.
            DataColumnCollection columns = copyDt.Columns;
            foreach (string item in commentTrue)
            {
                if (columns.Contains(item))
                {
                    // For comment-exists categories still present as columns, the text
                    // "false"/"true" becomes "0"/"1". The Select has a side effect and only runs
                    // because ToList forces it.
                    copyDt.AsEnumerable().Where(r => r[item].ToString() == "false").Select(r => r[item] = "0").ToList();
                    copyDt.AsEnumerable().Where(x => x[item].ToString() == "true").Select(x => x[item] = "1").ToList();
                }
            }
            #endregion
            //template未指定のこの場合は出力される（フォーマットそのまま）
            //ファイルを出力
            Core.OutputData.OutputExcel(outputFilePath, copyDt, templateFilePath);
            // The finally block closes the book and quits the Excel process even when a picture
            // insert or the save throws.
            ExcelDealer excel = new ExcelDealer();
            try
            {

                //Excelを開く
                excel.StartupExcelProcess(false, false);
                excel.OpenExcelFile(outputFilePath);
                //　2行目から出力
                int rowIndex = 2;
                int rowNumber = 1;
                foreach (DataRow targetDr in orignalCopyTable.Rows)
                {
                    rowNumber += 1;
                    foreach (string item in types)
                    {
                        // A picture is placed only when this row has a scanned cell for the type
                        // and the type still exists as an output column.
                        DataRow _scannedDataCell = scannedDataEntity.GetScannedDataCell(Convert.ToInt32(targetDr["sheetOrderNumber"]), item);
                        if (_scannedDataCell != null)
                        {
                            if (columns.Contains(item))
                            {
                                //識別単位置の適正
                                DataRow group = scannedDataEntity.GetGroup((int)Convert.ToSingle(_scannedDataCell["groupID"]));
                                string[] columnNames = scannedDataEntity.GetColumnNamesByMarkGroupTypeAns((long)Convert.ToSingle(group["orderNumber"]));

                                // This path equals the folder createPic saved into (read folder +
                                // sheet type), and the file is looked up under its freeComment
                                // subfolder using the row's sheetOrderNumber.
                                string sheetFile = Path.Combine(readDataFolderPath, columnNames.First());

                                //指定のsheetPartを取得
                                DataRow target = scannedDataEntity.GetScannedDataPage((int)Convert.ToSingle(group["scannedDataPageID"]));

                                //sheetからmostHeightを調べる
                                double sheetMostHeight = sheetPartMostHeight(partHeights, columnNames.First());

                                //xls列頭の挿入場所を特定
                                int columnIndex = columns.IndexOf(item) + 1;

                                //partを算出する基準Partを取得
                                DataRow[] markcategoryMostParts = scannedDataEntity.GetParts((int)Convert.ToSingle(group["orderNumber"]));
                                DataRow markcategoryMostPart = markcategoryMostParts.First();

                                //算出：画像・xlsをできるだけ重ねるためリサイズ兼用
                                double partWidth = ConvertMillimeterToPixel(Convert.ToSingle(markcategoryMostPart["width"]), 96);
                                double partHeight = ConvertMillimeterToPixel(Convert.ToSingle(markcategoryMostPart["height"]), 96);

                                double sheetFileHeight = ConvertMillimeterToPixel(sheetMostHeight, 96);

                                double cellWidth = partWidth * 0.118;
                                double cellHeight = partHeight * 0.75;
                                // pictureHeight uses the tallest part on the sheet rather than
                                // this part, so every picture on a sheet type gets the same
                                // height.
                                double pictureHeight = sheetFileHeight * 0.75;

                                // The file name sheetOrderNumber_type.jpg matches the name
                                // createPic saved under the same row folder.
                                excel.AddCellPictureBottom(targetDr["sheetOrderNumber"]?.ToString() + "_" + item + ".jpg", rowIndex, columnIndex,cellWidth, cellHeight ,pictureHeight, Path.Combine(sheetFile,"freeComment"),targetDr["sheetOrderNumber"].ToString());
                            }
                        }
                    }
                    // Advances for every row, including rows that got no picture, so later rows
                    // stay on their own Excel lines.
                    rowIndex++;

                }
                //Excelファイルを上書き保存し終了
                excel.PreserveBook();
            }
            finally
            {
                // The book is closed before the application is quit; PreserveBook is only reached
                // when no exception occurred.
                excel.CloseExcelBook();
                excel.QuitExcelApplication();
            }
        }
        /// <summary>
        /// Pixels = mm × dpi / 25.4; for example, 25.4 mm at 96 dpi gives exactly 96 px.
        /// </summary>
        public static double ConvertMillimeterToPixel(double milli, double resolution)
        {
            return milli * (resolution / 25.4);
        }

        //sheetPartMostHeight取得
        public static double sheetPartMostHeight(Dictionary<string, double> sheetPartHeight, string sheetType)
        {
            // Throws KeyNotFoundException when the sheet type was not collected from GetSheets.
            return sheetPartHeight[sheetType];
        }

        /// <summary>
        /// 処理内容:MarkCategory⇒ImgFile⇒ImgAdjustPoint
        /// カテゴリーIDで取得する（Parts、ScannedDataCell（左上基準で編集））
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        public static void createOutputData(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, DataTable dt, string readDataFolderPath)
        {
            // For each category ID returned by GetIsUsedFalse, the columns tied to that category
            // are dropped from dt unless the category's own displayName is already a column.
            string[] _markCategoryIds = scannedDataEntity.GetIsUsedFalse(Definition.Enums.Attribute.IsUsed);
                foreach (string markCategoryId in _markCategoryIds)
                {
                    DataRow[] _markCategoryToCategoryIds =  scannedDataEntity.GetMarkCategoryToCategoryID(int.Parse(markCategoryId));
                    DataRow _markCategoryToCategoryId =_markCategoryToCategoryIds.First();
                    // Only the first row returned for the category is checked, and its displayName
                    // decides whether the removal step runs.
                    if (!dt.Columns.Contains(_markCategoryToCategoryId["displayName"].ToString()))
                    {
                        string[] markCategoryDescriptions = sheetInfoEntity.getMarkCategoryDescription(markCategoryId);
                        foreach (string markCategoryDescription in markCategoryDescriptions)
                        {
                            DataRow[] scannedText = scannedDataEntity.GetMarkCategoryToCategoryID(int.Parse(markCategoryDescription));
                            // The column name is read from position 4 of the looked-up row's
                            // ItemArray, so this depends on that table's column order. The
                            // Contains check prevents ArgumentException on repeated or missing
                            // names.
                            if (dt.Columns.Contains(scannedText[0].ItemArray[4].ToString()))
                            {
                            dt.Columns.Remove(scannedText[0].ItemArray[4].ToString());
                            }
                        }
                    }
                }
                // Every non-deleted row is paired with every read type; a pair produces an image
                // only when a scanned cell exists.
                string[] freeCommentType = scannedDataEntity.getMarkCategoryReadType();

                foreach (DataRow dt_row in dt.Rows)
                {
                    foreach (string type in freeCommentType)
                    {
                        if (dt_row.RowState == DataRowState.Deleted) { continue; }
                        DataRow _scannedDataCell = scannedDataEntity.GetScannedDataCell(Convert.ToInt32(dt_row["sheetOrderNumber"]), type);
                        if (_scannedDataCell != null)
                        {
                            DataRow group = scannedDataEntity.GetGroup((int)Convert.ToSingle(_scannedDataCell["groupID"]));
                            // The unboxing cast requires orderNumber to be stored as a long,
                            // otherwise InvalidCastException; the next line converts the same
                            // value through Convert.ToSingle instead.
                            string[] columnNames = scannedDataEntity.GetColumnNamesByMarkGroupTypeAns((long)group["orderNumber"]);
                            string sheetType = columnNames.First().ToString();
                            // The group's orderNumber is passed as the category ID that createPic
                            // uses to fetch parts, and the first column name is passed as the
                            // expected sheet type.
                            createPic(scannedDataEntity, sheetInfoEntity, _scannedDataCell, (int)Convert.ToSingle(group["orderNumber"]), dt_row, type, sheetType, readDataFolderPath);
                        }
                    }
                }
        }

        private static void createPic(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity , DataRow scannedDataCell, int markCategoryId, DataRow dt_row, string item , string sheetType, string readDataFolderPath) 
        {
            // Callers already skip null cells, so this check only matters for other callers.
            if (scannedDataCell != null)
            {
                //指定カテゴリーのScannedDataCell
                int imageFileOrderNumber = (int)scannedDataCell.Field<long>("imageFileOrderNumber");
                DataRow imageFile = scannedDataEntity.GetImageFile(imageFileOrderNumber);

                // The page ID is resolved through the image file row, not from the scanned cell
                // directly.
                int targetScannedDataPage = (int)imageFile.Field<long>("scannedDataPageID");                         //ConfirmerレコードID
                DataRow scannedDataPageRow = scannedDataEntity.GetScannedDataPage(targetScannedDataPage);
                int targetImageFile = (int)imageFile.Field<long>("imageFileOrderNumber");
                // These user adjust points of the scanned image are paired with the sheet's
                // reference points to build the location adjuster.
                DataRow[] adjustPoints = scannedDataEntity.GetImageAdjustPoint(targetImageFile);                     //イメージファイル⇒ユーザ調整点

                //指定カテゴリーのParts
                DataRow[] parts = scannedDataEntity.GetParts(markCategoryId);//カテゴリーで指定

                //Sheet情報
                DataRow sheetRow = sheetInfoEntity.GetSheet(scannedDataPageRow.Field<string>("sheetType"));

                // The crop runs only when the scanned page's sheet type equals the type the caller
                // derived; on a mismatch no file is written, and the Excel step later looks for a
                // missing file.
                if (sheetType == sheetRow.Field<string>("type"))
                {
                    //記入領域
                    DataRow markCategoryRow = parts.First();

                    // Position, size, display size and angle all come from the first part of the
                    // category.
                    PointF location = new PointF(Convert.ToSingle(markCategoryRow["X"]), Convert.ToSingle(markCategoryRow["Y"])); // 　識別枠から指定
                    SizeF size = new SizeF(Convert.ToSingle(markCategoryRow["width"]), Convert.ToSingle(markCategoryRow["height"])); // 　識別枠から指定
                    Size dispSize = new Size((int)Convert.ToSingle(markCategoryRow["dispwidth"]), (int)Convert.ToSingle(markCategoryRow["dispheight"]));// 　識別枠

                    //シートイメージ
                    DataRow sheetPage = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                    float sheetPageOriginalWidth = Convert.ToSingle(sheetPage.Field<object>("width"));// 　シートから指定
                    float sheetPageOriginalHeight = Convert.ToSingle(sheetPage.Field<object>("height"));// 　シートから指定
 
                    DataRow[] sheetAdjustPoints = sheetInfoEntity.GetAdjustPoint(imageFile.Field<string>("identifierValue"), sheetRow.Field<long>("ID"));// 　シートから指定
                    // The adjuster is built from the sheet's reference points and the scanned
                    // image's points, plus the page's original width/height, so the crop region
                    // follows the scanned page's layout.
                    LocationAdjuster adjuster = LocationAdjuster.NewLocationAdjuster(                                                                   // 識別枠の調整点起こす
                        sheetAdjustPoints, adjustPoints, sheetPageOriginalWidth, sheetPageOriginalHeight, scannedDataEntity.isFrameLess);
                    
                    DataRow imageFileRow = scannedDataEntity.GetImageFileRow((int)Convert.ToSingle(dt_row["sheetOrderNumber"]), item);
                    // Source images are read from read folder/sheet type, which is also the parent
                    // of the freeComment output folder.
                    string fileParentFolerName = Path.Combine(readDataFolderPath, sheetRow.Field<string>("type"));
                    string filename = Path.Combine(fileParentFolerName, imageFileRow["fileName"].ToString());
                    //コメントエリアの画像の書き変え
                    Image img_clone =  ImageControler.GetMarkImage(filename, location, size, dispSize, (int)Convert.ToSingle(markCategoryRow["angle"]), adjuster, scannedDataEntity.isFrameLess);
                    string dirName = Path.Combine(fileParentFolerName, "freeComment");
                    string no_Name = Path.Combine(dirName, dt_row["sheetOrderNumber"].ToString());
                    // CreateDirectory creates any missing intermediate folders and does nothing
                    // when the folder already exists.
                    System.IO.Directory.CreateDirectory(no_Name);
                    // Example output path for row 12 and type "Q5": read folder/sheet
                    // type/freeComment/12/12_Q5.jpg, the name freeCommentExport inserts later.
                    img_clone.Save(Path.Combine(no_Name, dt_row["sheetOrderNumber"].ToString() + "_" + item + ".jpg"));
                }
            }
        }
    }
}
