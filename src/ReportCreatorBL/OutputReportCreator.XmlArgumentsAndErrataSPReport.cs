/*
 * Produces one Excel workbook per child test of the current data unit, filling the template
 * worksheets at indexes 1 and 2 with a per-examinee grid of answer marks and an SP-style chart. It
 * also turns XML argument nodes into DataTables for calls made through callUpTargetMethod.
 * createErrataSPReport_Exam filters the child tests and points the shared reportItemCreator at
 * each one through setParentDataunitId. It then hands a temporary copy of the template to
 * createErrataSPReport_Test, which builds a one-row argument table and passes it to setErrata and
 * then setSPChart. Both sheet writers rewrite that row's ExamineeId before every reportItemCreator
 * lookup, so the row is mutable state shared across their calls. CreateArugument and
 * createRowFromXml call each other to build nested arguments, filling placeholders from DataUnitId
 * and an examinee id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.IO;

using Definition;
using Definition.QuestionSetting;

using Core;

using OfficeOpenXml;

using ReportCreatorBL;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// Each 引数 child of valueNode becomes one row. The column set comes only from the first 引数
        /// node's child element names, so later nodes may use only those names. Returns null, not
        /// an empty table, when there are no 引数 children, and createRowFromXml relies on that to
        /// pass a null argument array. The default ExamineeId of -1 turns off the examinee-specific
        /// substitution for ExamineePropertyValue.
        /// </summary>
        private DataTable CreateArugument(XmlNode valueNode, Int64 ExamineeId = -1)
        {
            DataTable dt = new DataTable();

            XmlNodeList valueNodeChildList = valueNode.SelectNodes("引数");
            if (valueNodeChildList != null && valueNodeChildList.Count > 0)
            {
                for (int i = 0; i < valueNodeChildList.Count; i++)
                {
                    XmlNode argumentNode = valueNodeChildList[i];
                    XmlNodeList argumentNodeChildList = argumentNode.ChildNodes;

                    // Columns are added once, from the first argument node, before its row is
                    // built, because NewRow needs the schema already in place.
                    if (i == 0)
                    {
                        dt = addColumnFromXml(dt, argumentNodeChildList);
                    }

                    DataRow dr = createRowFromXml(dt, argumentNodeChildList, ExamineeId);

                    dt.Rows.Add(dr);
                }
            }
            else
            {
                dt = null;
            }

            return dt;
        }

        /// <summary>
        /// Adds one string column per child element, named after the element, so createRowFromXml
        /// can index the row by the same names. Two children with the same element name make
        /// Columns.Add throw DuplicateNameException.
        /// </summary>
        private DataTable addColumnFromXml(DataTable dt, XmlNodeList ChildNodeList)
        {
            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int i = 0; i < ChildNodeList.Count; i++)
                {
                    XmlNode childNode = ChildNodeList[i];
                    string ColumnName = childNode.Name;

                    dt.Columns.Add(ColumnName, Type.GetType("System.String"));
                }
            }

            return dt;
        }

        /// <summary>
        /// A Method attribute takes precedence over the element name. Known method names map to
        /// DataUnitId or the ExamineeId argument. Any other name is passed to callUpTargetMethod
        /// together with the child's own 引数 table, which CreateArugument builds by recursing back
        /// into this method for nested arguments.
        /// </summary>
        private DataRow createRowFromXml(DataTable dt, XmlNodeList ChildNodeList, Int64 ExamineeId = -1)
        {
            DataRow dr = dt.NewRow();

            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int i = 0; i < ChildNodeList.Count; i++)
                {
                    XmlNode childNode = ChildNodeList[i];
                    string ColumnName = childNode.Name;
                    string value = "";
                    XmlAttribute childNodeMethodAtt = childNode.Attributes["Method"];
                    if (childNodeMethodAtt != null)
                    {
                        switch (childNodeMethodAtt.Value.ToString())
                        {
                            case "NamelistParentId":
                                // NamelistParentId and GetThisDataUnitId both resolve to this
                                // object's DataUnitId.
                                value = DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                // With the default ExamineeId of -1 this stores the text "-1".
                                value = ExamineeId.ToString();
                                break;
                            case "GetThisDataUnitId":
                                value = DataUnitId.ToString();

                                break;
                            default:
                                // Args is a one-element array holding the nested table, or null
                                // when the child has no 引数 children, so callUpTargetMethod gets
                                // either a single DataTable or a null array.
                                object[] Args = new object[1];
                                DataTable ArgsDt = new DataTable();
                                ArgsDt = CreateArugument(childNode, ExamineeId);
                                if (ArgsDt == null)
                                {
                                    Args = null;
                                }
                                else
                                {
                                    Args[0] = ArgsDt;
                                }
                                // The result is stored as text, so the target method has to return
                                // a non-null value for ToString to succeed.
                                value = callUpTargetMethod(childNodeMethodAtt.Value.ToString(), Args).ToString();
                                break;
                        }
                    }
                    else
                    {
                        // Without a Method attribute the element name decides: NamelistParentId
                        // and DataunitId take DataUnitId, and any unlisted name keeps its inner
                        // text verbatim.
                        switch (ColumnName)
                        {
                            case "NamelistParentId":
                                value = DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                // Only the literal text GetExamineeId is replaced by the
                                // ExamineeId argument; any other text is kept, so a fixed id can
                                // be written directly in the XML.
                                if(childNode.InnerText.ToString() == "GetExamineeId")
                                {
                                    value = ExamineeId.ToString();
                                }
                                else
                                {
                                    value = childNode.InnerText.ToString();
                                }
                                break;
                            case "DataunitId":
                                value = DataUnitId.ToString();
                                break;
                            case "ExamineePropertyValue":
                                // With ExamineeId 42 and inner text 属性値 the value becomes 属性値42;
                                // with the default -1 the plain text 属性値 is kept.
                                if (ExamineeId > -1 && childNode.InnerText.ToString() == "属性値")
                                {
                                    value = "属性値" + ExamineeId.ToString();
                                }
                                else
                                {
                                    value = childNode.InnerText.ToString();
                                }
                                break;
                            default:
                                value = childNode.InnerText.ToString();
                                break;
                        }
                    }

                    // ColumnName must match a column created from the first 引数 node, or the
                    // DataRow indexer throws.
                    dr[ColumnName] = value;
                }
            }

            return dr;
        }

        /// <summary>
        /// Walks the child data units that GetChildDataunitIdList_removeJikosaiten returns for
        /// DataUnitId and writes one workbook per qualifying test. If that list is empty or every
        /// test is skipped, hasError never becomes true and the method returns false.
        /// </summary>
        private Boolean createErrataSPReport_Exam(string tmpFileName, string outputFileDir)
        {
            Boolean hasError = false;
            Boolean anyFailed = false;

            var testDataunitList = this.dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.DataUnitId, this.dataUnitEntity);

            foreach (var testDataunitId in testDataunitList)
            {
                // チェック：取込みデータがあるか
                int count = ScannedDataEntityUseDataUnit.GetReadCount(this.connectionString_Master, testDataunitId, BaseDAO.DBType.SQLite);
                // Tests with no read scanned data are skipped and do not affect the result.
                if (count < 1)
                    continue;

                // チェック：設問情報が登録されているか
                if (!QuestionSettingEntity.CheckRegistedQuestionSetting(this.connectionString_Master, testDataunitId, BaseDAO.DBType.SQLite) 
                    && "自己採点シート" != this.dataUnitEntity.GetOptionValue(this.DataUnitId, "科目").ToString())
                    continue;

                // A test without registered question settings is still processed when the 科目
                // option of the parent data unit is 自己採点シート. The creator is pointed at this test
                // before the call because createErrataSPReport_Test reads its attending examinees
                // through it without passing the id.
                this.reportItemCreator.setParentDataunitId = testDataunitId;

                // Each test gets its own temporary copy of the template, because
                // createErrataSPReport_Test deletes the file it is given in its finally block
                // while tmpFileName has to survive for the next test.
                string copyFileName = System.IO.Path.GetTempFileName();
                System.IO.File.Copy(tmpFileName, copyFileName, true);

                hasError = this.createErrataSPReport_Test(copyFileName, outputFileDir, testDataunitId);

                if (System.IO.File.Exists(copyFileName)){
                    System.IO.File.Delete(copyFileName);
                }

                // hasError is true on success, despite its name. A test that fails or has no
                // attending examinees is recorded, and the remaining tests are still processed.
                // The caller receives true only if every processed test succeeded.
                if (!hasError)
                    anyFailed = true;

            } // foreach

            // With three processed tests where the second fails, anyFailed is true, so false is
            // returned even though hasError holds the last test's true.
            return hasError && !anyFailed;
        }

        /// <summary>
        /// Returns true only after the workbook has been saved. An empty attendee list returns
        /// false without writing a file, and any exception is logged and also yields false. The
        /// finally block deletes the temp file on every path, including the early return.
        /// </summary>
        private Boolean createErrataSPReport_Test(string tmpFileName, string outputFileDir, Int64 dataunitId)
        {
            Boolean hasError = false;

            string sheetNum = this.dataUnitEntity.getSheetNum(dataunitId);

            try
            {
                string parentTestName = this.reportItemCreator.GetTestName(dataunitId);

                // create arguments
                List<Int64> ExamineeIdList = this.reportItemCreator.GetExamineeIdList_Attending();
                if (ExamineeIdList.Count == 0)
                    return hasError;

                // The single row carries the arguments the reportItemCreator getters read: a test
                // label, the examinee id and a test attribute name. ExamineeId starts as the
                // placeholder text GetExamineeId and is overwritten with each real id by setErrata
                // and setSPChart. Columns added by name only are string-typed, so ids are stored
                // as text.
                DataTable dt = new DataTable();
                dt.Columns.Add("テスト");
                dt.Columns.Add("ExamineeId");
                dt.Columns.Add("テスト属性名称");
                DataRow dr = dt.NewRow();
                dr["テスト"] = "テスト1";
                dr["ExamineeId"] = "GetExamineeId";
                dr["テスト属性名称"] = "startDate";
                dt.Rows.Add(dr);

                DataTable dt2 = dt.Copy();


                FileInfo file = new FileInfo(tmpFileName);

                // The package is opened on the temporary template copy and written to a new path
                // with SaveAs, so the copy serves only as the source.
                using (ExcelPackage xlsPackage = new ExcelPackage(file))
                {

                    // setErrata runs first and leaves ExamineeId set to the last attendee's id,
                    // which is the row state setSPChart receives for its question and ordering
                    // lookups.
                    this.setErrata(xlsPackage, dt, ExamineeIdList);

                    this.setSPChart(xlsPackage, dt);

                    // save excel
                    string filename = System.IO.Path.Combine(outputFileDir, parentTestName + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_正誤表(SP表).xlsx");
                    // The output name is the test name, a yyyyMMddHHmmss local timestamp and the
                    // 正誤表(SP表) suffix, placed in outputFileDir.
                    System.IO.FileInfo fileout = new System.IO.FileInfo(filename);

                    xlsPackage.SaveAs(fileout);

                } // using


                // Set only after SaveAs returns, so true means a file was written.
                hasError = true;

            }
            catch (Exception ee)
            {
                // Logs go to the Log subfolder of the configured RootSaveDirectoryPath, falling
                // back to the desktop when the setting is null, empty or names a missing
                // directory.
                string outputErrorPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if (outputErrorPath == null || !Directory.Exists(outputErrorPath))
                {
                    outputErrorPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputErrorPath = Path.Combine(outputErrorPath, "Log");

                OutputException.OutputExceptionFile(ee, outputErrorPath, true);
            }
            finally
            {
                if (System.IO.File.Exists(tmpFileName)){
                    System.IO.File.Delete(tmpFileName);
                }
            }

            return hasError;
        }


        /// <summary>
        /// Fills the worksheet at index 1. The test name goes in D1 and question labels across row
        /// 4 from column E. Each attending examinee gets a row from row 6, in ExamineeIdList order,
        /// and a 正解者数 summary row sits directly below the last examinee. Each examinee row holds A
        /// key value, B name, C score, D rank, then one mark per question.
        /// </summary>
        private void setErrata(ExcelPackage xlsPackage, DataTable dt, List<Int64> ExamineeIdList)
        {

            ExcelWorksheet xlsSheetErrata = xlsPackage.Workbook.Worksheets[1];

            string testName = this.reportItemCreator.GetTestName(this.DataUnitId);
            xlsSheetErrata.Cells[1, 4].Value = testName;


            List<string> QuestionNumberList_row4 = this.reportItemCreator.GetQuestionNumberListForErrata(dt);
            // One counter per question, indexed like the question columns, counts the examinees
            // whose mark is ○.
            List<int> CorrectQuestionCountList_EA_col = new List<int>();

            int i = 5;
            foreach (string QuestionNumberValue in QuestionNumberList_row4)
            {
                xlsSheetErrata.Cells[4, i].Value = QuestionNumberValue;
                xlsSheetErrata.Cells[4, i].Style.Font.Size = 9;
                xlsSheetErrata.Cells[4, i].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                i++;

                CorrectQuestionCountList_EA_col.Add(0);
            }

            // The rank lookup takes its own two-column table with the same test label; the
            // placeholder 0 is replaced for each examinee.
            DataTable rankArgDt = new DataTable();
            rankArgDt.Columns.Add("テスト");
            rankArgDt.Columns.Add("ExamineeId");

            DataRow dr = rankArgDt.NewRow();
            dr[0] = "テスト1";
            dr[1] = (Int64)0;
            rankArgDt.Rows.Add(dr);

            int j = 6;
            foreach (Int64 iExamineeId in ExamineeIdList)
            {
                // Ids are narrowed to int before being stored, so they are expected to fit in
                // Int32.
                int ExamineeId = (int)iExamineeId;

                // Both argument rows are updated before any lookup for this examinee, since every
                // getter reads the id from row 0.
                dt.Rows[0]["ExamineeId"] = ExamineeId;
                rankArgDt.Rows[0]["ExamineeId"] = ExamineeId;

                xlsSheetErrata.Cells[j, 1].Value = this.reportItemCreator.GetExamineeKeyValueString(dt);
                xlsSheetErrata.Cells[j, 1].Style.ShrinkToFit = true;

                xlsSheetErrata.Cells[j, 2].Value = this.reportItemCreator.GetExamineeName(dt);
                xlsSheetErrata.Cells[j, 2].Style.ShrinkToFit = true;

                xlsSheetErrata.Cells[j, 3].Value = this.reportItemCreator.GetExamineeScore_Test(dt);
                xlsSheetErrata.Cells[j, 3].Style.ShrinkToFit = true;

                // The rank string must parse as an integer; otherwise int.Parse throws, and
                // createErrataSPReport_Test logs the exception and returns false.
                xlsSheetErrata.Cells[j, 4].Value = int.Parse(this.reportItemCreator.GetExamineeRank_Test(rankArgDt));
                xlsSheetErrata.Cells[j, 4].Style.ShrinkToFit = true;

                var ErrataValueList = this.reportItemCreator.GetErrataValueListForErrata(dt);
                i = 5;
                // Mark n goes to column 5 + n, matching the header order of row 4. The mark list
                // must not be longer than the question list, or the counter index goes out of
                // range.
                for (int errataCnt = 0; errataCnt < ErrataValueList.Count(); errataCnt++)
                {
                    xlsSheetErrata.Cells[j, i + errataCnt].Value = ErrataValueList[errataCnt];
                    xlsSheetErrata.Cells[j, 4].Style.ShrinkToFit = true;

                    if(ErrataValueList[errataCnt] == "○")
                    {
                        CorrectQuestionCountList_EA_col[errataCnt]++;
                    }
                }

                j++;
            }

            // The range runs from E6 to the last question column (4 + question count) on the
            // summary row 6 + N. With 10 questions and 3 examinees that is columns 5 to 14 and
            // rows 6 to 9.
            xlsSheetErrata.Cells["E" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (6 + ExamineeIdList.Count())].Style.Font.Size = 9;

            xlsSheetErrata.Cells[6 + ExamineeIdList.Count(), 3].Value = "正解者数";

            i = 5;
            foreach (int iCorrectQuestionCount in CorrectQuestionCountList_EA_col)
            {
                xlsSheetErrata.Cells[6 + ExamineeIdList.Count(), i].Value = iCorrectQuestionCount;
                xlsSheetErrata.Cells[6 + ExamineeIdList.Count(), i].Style.ShrinkToFit = true;
                xlsSheetErrata.Cells[6 + ExamineeIdList.Count(), i].Style.Font.Size = 9;
                xlsSheetErrata.Cells[6 + ExamineeIdList.Count(), i].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                i++;
            }


            // Dotted grid on the two header rows 4 and 5, from column A to the last question
            // column.
            xlsSheetErrata.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + 5].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + 5].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + 5].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + 5].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            // Examinee rows 6 to 5 + N get only vertical dotted lines, plus the single bottom line
            // under the last examinee row set below.
            xlsSheetErrata.Cells["A" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (5 + ExamineeIdList.Count())].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["A" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (5 + ExamineeIdList.Count())].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            // The summary row is boxed from column C, matching the merged C:D label cell.
            xlsSheetErrata.Cells["C" + (6 + ExamineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (6 + ExamineeIdList.Count())].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["C" + (6 + ExamineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (6 + ExamineeIdList.Count())].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["C" + (6 + ExamineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (6 + ExamineeIdList.Count())].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetErrata.Cells["C" + (6 + ExamineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (6 + ExamineeIdList.Count())].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            xlsSheetErrata.Cells["A" + (5 + ExamineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + QuestionNumberList_row4.Count()) + (5 + ExamineeIdList.Count())].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            // The merge comes after the values are written, and the 正解者数 label sits in C, the
            // top-left cell of the merge, so it survives.
            xlsSheetErrata.Cells["C" + (6 + ExamineeIdList.Count()) + ":D" + (6 + ExamineeIdList.Count())].Merge = true;


        }

        /// <summary>
        /// Fills the worksheet at index 2 the same way as the errata sheet, with these differences:
        /// question order comes from GetQuestionNumberListForSP, and examinees follow
        /// GetExamineeIdList_OrderByCorrectQuestionCount. There is an extra 正答数 column at 5 +
        /// question count, plus two step lines, a blue right border per examinee row and a red
        /// bottom border per question column.
        /// </summary>
        private void setSPChart(ExcelPackage xlsPackage, DataTable dt)
        {

            ExcelWorksheet xlsSheetSPChart = xlsPackage.Workbook.Worksheets[2];

            string testName = this.reportItemCreator.GetTestName(this.DataUnitId);
            xlsSheetSPChart.Cells[1, 4].Value = testName;

            var questionNumberList_row4 = this.reportItemCreator.GetQuestionNumberListForSP(dt);
            // Per-question counts of ○ marks; they fill the summary row and position the red
            // borders.
            List<int> CorrectQuestionCountList_EA_col = new List<int>();

            int qLoop = 5;
            foreach (string questionNumber in questionNumberList_row4)
            {
                xlsSheetSPChart.Cells[4, qLoop].Value = questionNumber;
                xlsSheetSPChart.Cells[4, qLoop].Style.Font.Size = 9;
                xlsSheetSPChart.Cells[4, qLoop].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                qLoop++;
                CorrectQuestionCountList_EA_col.Add(0);
            }

            var examineeIdList = this.reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount(dt);

            // Vertical dotted lines cover columns A to 5 + question count, one column wider than
            // the errata sheet, to include the per-examinee 正答数 column. The horizontal dotted
            // lines inside the grid stop at the last question column.
            xlsSheetSPChart.Cells["A" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(5 + questionNumberList_row4.Count()) + (5 + examineeIdList.Count)].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["A" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(5 + questionNumberList_row4.Count()) + (5 + examineeIdList.Count)].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            xlsSheetSPChart.Cells["E" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (5 + examineeIdList.Count)].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["E" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (5 + examineeIdList.Count)].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            xlsSheetSPChart.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + 5].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + 5].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + 5].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["A" + 4 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + 5].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            xlsSheetSPChart.Cells["C" + (6 + examineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (6 + examineeIdList.Count)].Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["C" + (6 + examineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (6 + examineeIdList.Count)].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["C" + (6 + examineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (6 + examineeIdList.Count)].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells["C" + (6 + examineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (6 + examineeIdList.Count)].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            // Bottom line under the last examinee row, again reaching the 正答数 column.
            xlsSheetSPChart.Cells["A" + (5 + examineeIdList.Count()) + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(5 + questionNumberList_row4.Count()) + (5 + examineeIdList.Count)].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;

            DataTable rankArgDt = new DataTable();
            rankArgDt.Columns.Add("テスト");
            rankArgDt.Columns.Add("ExamineeId");

            DataRow dr_forExamId = rankArgDt.NewRow();
            dr_forExamId[0] = "テスト1";
            dr_forExamId[1] = (Int64)0;
            rankArgDt.Rows.Add(dr_forExamId);

            int examLoop = 6;
            foreach (Int64 iExamineeId in examineeIdList)
            {
                int ExamineeId = (int)iExamineeId;

                dt.Rows[0]["ExamineeId"] = ExamineeId;
                rankArgDt.Rows[0]["ExamineeId"] = ExamineeId;

                xlsSheetSPChart.Cells[examLoop, 1].Value = this.reportItemCreator.GetExamineeKeyValueString(dt);
                xlsSheetSPChart.Cells[examLoop, 1].Style.ShrinkToFit = true;

                xlsSheetSPChart.Cells[examLoop, 2].Value = this.reportItemCreator.GetExamineeName(dt);
                xlsSheetSPChart.Cells[examLoop, 2].Style.ShrinkToFit = true;

                xlsSheetSPChart.Cells[examLoop, 3].Value = this.reportItemCreator.GetExamineeScore_Test(dt);
                xlsSheetSPChart.Cells[examLoop, 3].Style.ShrinkToFit = true;

                xlsSheetSPChart.Cells[examLoop, 4].Value = int.Parse(this.reportItemCreator.GetExamineeRank_Test(rankArgDt));
                xlsSheetSPChart.Cells[examLoop, 4].Style.ShrinkToFit = true;

                // １人の受験者の全問に対する正誤表記（○or×）を取得
                var ErrataValueList = this.reportItemCreator.GetErrataValueListForSP(dt);
                // Counts this examinee's ○ marks; the count both fills the 正答数 column and
                // positions the blue border.
                int correctAnswerCountHoleExamines = 0;
                qLoop = 5;
                for (int errataCnt = 0; errataCnt < ErrataValueList.Count(); errataCnt++)
                {
                    xlsSheetSPChart.Cells[examLoop, qLoop + errataCnt].Value = ErrataValueList[errataCnt];

                    // ○の場合、受験者の正答数と設問ごとの正解者数を加算
                    if (ErrataValueList[errataCnt] == "○")
                    {
                        correctAnswerCountHoleExamines++;
                        CorrectQuestionCountList_EA_col[errataCnt]++;
                    }
                }

                // 受験者ごとの正答数を右端のセルに設定
                xlsSheetSPChart.Cells[examLoop, 5 + questionNumberList_row4.Count()].Value = correctAnswerCountHoleExamines;
                xlsSheetSPChart.Cells[examLoop, 5 + questionNumberList_row4.Count()].Style.Font.Size = 11;

                // The blue right border sits on column 4 + correct count. With 7 correct it is
                // column 11, the seventh question column; with 0 it falls on rank column D, so the
                // line runs left of the first question. The position counts cells from column E
                // regardless of where the ○ marks are.
                xlsSheetSPChart.Cells[examLoop, 4 + correctAnswerCountHoleExamines].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                xlsSheetSPChart.Cells[examLoop, 4 + correctAnswerCountHoleExamines].Style.Border.Right.Color.SetColor(System.Drawing.Color.Blue);

                examLoop++;
            }

            // 「正答数」の見出しを正答数列の上に設定
            xlsSheetSPChart.Cells["E" + 6 + ":" + Core.OutputData_ElectionManager.changeNumberToAlphabet(4 + questionNumberList_row4.Count()) + (6 + examineeIdList.Count)].Style.Font.Size = 9;
            // The heading goes in row 5, the lower header row, above the per-examinee counts. The
            // size 9 range just above covers only the mark columns and summary row, so the count
            // column keeps size 11.
            xlsSheetSPChart.Cells[5, 5 + questionNumberList_row4.Count()].Value = "正答数";
            xlsSheetSPChart.Cells[5, 5 + questionNumberList_row4.Count()].Style.Font.Size = 11;
            xlsSheetSPChart.Cells[5, 5 + questionNumberList_row4.Count()].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells[5, 5 + questionNumberList_row4.Count()].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            xlsSheetSPChart.Cells[5, 5 + questionNumberList_row4.Count()].Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Dotted;
            // AutoFit runs after the counts and heading are written, so the width fits them.
            xlsSheetSPChart.Column(5 + questionNumberList_row4.Count()).AutoFit();

            xlsSheetSPChart.Cells[6 + examineeIdList.Count(), 3].Value = "正解者数";
            xlsSheetSPChart.Cells["C" + (6 + examineeIdList.Count()) + ":D" + (6 + examineeIdList.Count)].Merge = true;

            qLoop = 5;
            foreach (int iCorrectQuestionCount in CorrectQuestionCountList_EA_col)
            {
                xlsSheetSPChart.Cells[6 + examineeIdList.Count(), qLoop].Value = iCorrectQuestionCount;
                xlsSheetSPChart.Cells[6 + examineeIdList.Count(), qLoop].Style.ShrinkToFit = true;
                xlsSheetSPChart.Cells[6 + examineeIdList.Count(), qLoop].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                // The red bottom border sits on row 5 + correct answerers. With 3 it is row 8, the
                // third examinee row; with 0 it is row 5, the header row. It counts rows in the
                // order from GetExamineeIdList_OrderByCorrectQuestionCount and does not mark which
                // examinees answered correctly.
                xlsSheetSPChart.Cells[5 + iCorrectQuestionCount, qLoop].Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                xlsSheetSPChart.Cells[5 + iCorrectQuestionCount, qLoop].Style.Border.Bottom.Color.SetColor(System.Drawing.Color.Red);

                qLoop++;
            }
        } // setSPChart

    } // public class OutputReportCreator
}
