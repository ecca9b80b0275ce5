/*
 * Builds the correction panel for one scanned sheet. It walks the display columns that exist in
 * the source table, finds each column's mark group, and lays out a grade/class/number panel, an
 * attendance panel with three fixed options, or a plain group panel, in order from left to right.
 * It may then add a name list control, linked to every text box already placed in the panel. The
 * configured application display name decides which name list type is used and whether
 * create_AttendanceStatusTable adds an attendance status per name by matching key columns against
 * the source table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerIF;
using Core;
using Definition;
using static Definition.Enums;
using Definition.License;

namespace CommonConfirmerUI
{
    public class CorrectGroupCorrectPanelForScoring : CorrectGroupCorrectPanel
    {
        /// <summary>
        /// Set only when a name list was built. Otherwise it stays null and checkAddToNameList
        /// reports false.
        /// </summary>
        private UcNamelist ucNameList;

        public bool checkAddToNameList
        {
            get
            {
                if (ucNameList == null)
                {
                    return false;
                }
                return ucNameList.checkAddToNameList;
            }
        }

        /// <summary>
        /// These fields are assigned only in the first application-name branch below. Every other
        /// branch leaves them at "" and null.
        /// </summary>
        private string hiddenExamineeDataStr = "";
        private Definition.License.License adminLicense;

        public CorrectGroupCorrectPanelForScoring(int sheetOrderNumber, String[] columnDisplayNames,
            String imageFileDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity,
            DataTable sourceTable, ScoringConfirmerIF scoringConfirmerIF,
            string currentSaveDirectoryPath, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, string hiddenExamineeDataStr = "", Definition.License.License adminLicense = null) : base()
        {

            this.AutoSize = true;

            //氏名フリガナ表示処理
            //ふりがな
            string preGroupName = "";
            List<DataRow> nameGroupRows = new List<DataRow>();
            List<string> ruby = new List<string>();

            // Each column that passes both skip checks overwrites this. So only the last such
            // column decides whether a name list is added. If no column qualifies, it stays true
            // and the list is still added.
            bool isKey = true;

            for (int i = 0; i < columnDisplayNames.Length; ++i)
            {
                String columnDisplayName = columnDisplayNames[i];

                if (!sourceTable.Columns.Contains(columnDisplayName))
                {
                    continue;
                }

                // Takes this sheet's cell text and passes it to the panels as the reading text.
                // First() throws if no non-deleted row has this sheetOrderNumber. Convert.ToInt32
                // accepts any numeric storage type for that column.
                var ruby_v = sourceTable.AsEnumerable().Where(
                    row => row.RowState != DataRowState.Deleted).Where(
                    row => Convert.ToInt32(row.Field<object>("sheetOrderNumber")) == sheetOrderNumber).Select(
                    row => row.Field<string>(columnDisplayName)).First();

                var dataRowCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnDisplayName);

                // The group ID is stored as Int64 and narrowed to int for the lookups that follow.
                int groupIdCell = (int)dataRowCell.Field<Int64>("groupID");

                DataRow[] result = scannedDataEntity.GetMarkCategory(groupIdCell);
                // Columns with no mark category add no panel and leave isKey unchanged.
                if (result == null || result.Length == 0)
                {
                    continue;
                }
                MarkGroupType markGroupType = (MarkGroupType)(result.First().Field<Int64>("markGroupType"));

                DataRow markGroupRow = scannedDataEntity.GetGroup(groupIdCell);
                // The flag is stored as text. bool.Parse accepts "True" or "False" in any letter
                // case and throws on anything else.
                isKey = bool.Parse(markGroupRow.Field<string>("isKey"));
                // Name-reading groups (gradeClassNumber) are buffered, not added at once: consecutive
                // columns with the same markGroupName are collected into one grade/class/number
                // panel, and a panel is emitted only when the name changes. This relies on
                // columnDisplayNames listing a group's columns next to each other; the same name
                // split by another column yields two panels.
                if ((markGroupType & MarkGroupType.gradeClassNumber) == MarkGroupType.gradeClassNumber)
                {
                    String groupName = markGroupRow.Field<string>("markGroupName");
                    // For the first buffered column, preGroupName is "" and the buffer is empty,
                    // so the else branch just starts the buffer.
                    if (groupName != preGroupName && nameGroupRows.Count > 0)
                    {
                        Panel gradeClassNumberGroupPanel = CreateGradeClassNumberGroupPanel(nameGroupRows, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, ruby, preGroupName);
                        ControlAdder.AddControlHorizontal(this, gradeClassNumberGroupPanel);

                        // After the finished group is emitted, the buffer restarts with the
                        // current row so that it is not lost.
                        preGroupName = groupName;
                        nameGroupRows = new List<DataRow>();
                        ruby = new List<string>();
                        nameGroupRows.Add(markGroupRow);
                        ruby.Add(ruby_v);
                    }
                    else
                    {
                        preGroupName = groupName;
                        nameGroupRows.Add(markGroupRow);
                        ruby.Add(ruby_v);
                    }
                }
                else if ((markGroupType & MarkGroupType.attendance) == MarkGroupType.attendance)
                {
                    //出欠
                    string[] options = new string[] { "出席", "病欠", "欠席" };
                    Panel absencePanel = new GroupCorrectPanel(sheetOrderNumber, columnDisplayName, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, ruby_v,
                        currentSaveDirectoryPath, sheetSaveDirectoryPathCreator, hiddenExamineeDataStr, adminLicense, options);
                    ControlAdder.AddControlHorizontal(this, absencePanel);
                }
                else
                {
                    Panel groupPanel = new GroupCorrectPanel(sheetOrderNumber, columnDisplayName, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, ruby_v,
currentSaveDirectoryPath, sheetSaveDirectoryPathCreator, hiddenExamineeDataStr, adminLicense);
                    ControlAdder.AddControlHorizontal(this, groupPanel);
                }
            }

            // Flushes the last buffered group. Without this step, the final grade/class/number
            // panel would never be added.
            if (nameGroupRows.Count > 0)
            {
                Panel gradeClassNumberGroupPanel = CreateGradeClassNumberGroupPanel(nameGroupRows, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, ruby, preGroupName);
                ControlAdder.AddControlHorizontal(this, gradeClassNumberGroupPanel);
            }
            if (isKey)
            {
                DataTable nameListTable = ScoringConfirmerIF.GetNameListTable(scoringConfirmerIF.GetNameList());

                // This runs after every group panel has been added, so the name list is linked to
                // the text boxes inside those panels.
                Control[] selectorNameList = FormControler.GetControlFromChildren<TextBox>(this);

                List<TextBox> nameListTextBoxes = new List<TextBox>();

                foreach (Control ctrl in selectorNameList)
                {
                    nameListTextBoxes.Add(ctrl as TextBox);
                }

                UcNamelist ucNameList = null;
                // The display name is read again for each comparison. Only exact matches select a
                // special branch, and any other value falls through to the plain name list.
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                {
                    this.hiddenExamineeDataStr = hiddenExamineeDataStr;
                    this.adminLicense = adminLicense;

                    // This branch is the only one that passes the hidden examinee string and the
                    // license, and it uses the attendance-annotated table.
                    ucNameList = new UcNamelistForDigitalScoring(create_AttendanceStatusTable(nameListTable, sourceTable, scoringConfirmerIF), scannedDataEntity.GetConnectionString(), nameListTextBoxes, hiddenExamineeDataStr,adminLicense);
                }
                else if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "授業アンケート実施ソフト")
                {
                    // This branch keeps the raw name list table and passes false as the extra
                    // constructor argument.
                    ucNameList = new UcNamelist(nameListTable, scannedDataEntity.GetConnectionString(), nameListTextBoxes, false);
                }
                else if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3"|| ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3Lite")
                {
                    // This branch uses the attendance-annotated table but keeps the base
                    // UcNamelist type.
                    ucNameList = new UcNamelist(create_AttendanceStatusTable(nameListTable, sourceTable, scoringConfirmerIF), scannedDataEntity.GetConnectionString(), nameListTextBoxes);
                }
                else
                {
                    ucNameList = new UcNamelist(nameListTable, scannedDataEntity.GetConnectionString(), nameListTextBoxes);
                }



                // The minimum height is set before the next line copies this.Height, so the name
                // list takes at least that height. The top and bottom anchors keep it stretched as
                // the panel grows.
                this.MinimumSize = new Size(0, 250);

                ucNameList.Height = this.Height;
                ucNameList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
                ControlAdder.AddControlHorizontal(this, ucNameList);


                // The local variable shadows the field, so the field is assigned only here, after
                // the control is in place.
                this.ucNameList = ucNameList;
            }

        }

        /// <summary>
        /// 欠席者の情報（成績処理の読み取り結果、出力されたシートを進んで含む）を作成
        /// </summary>
        /// <param name="confirmingNamelistDt"></param>
        /// <param name="sourceTable"></param>
        /// <param name="scoringConfirmerIF"></param>
        /// <returns></returns>
        DataTable create_AttendanceStatusTable(DataTable confirmingNamelistDt, DataTable sourceTable, ScoringConfirmerIF scoringConfirmerIF)
        {
            // Works on copies so that adding the attendance column and changing CaseSensitive
            // never touch the caller's tables.
            DataTable namelistTable = confirmingNamelistDt.Copy();
            DataTable copySourceTable = sourceTable.Copy();
            // Makes the Select filters below compare key values with case sensitivity.
            copySourceTable.CaseSensitive = true;

            // IndexOf returns -1 when the parent ID column is absent, so the attendance column
            // would then be inserted at ordinal 0.
            int parentIDColumnNameIndex = namelistTable.Columns.IndexOf(NamelistEntity.GetColumnName_namelist_PARENTID());

            if (namelistTable.Columns.Contains(NamelistEntity.GetColumnName_namelist_ATTENDANCE()) == false)
            {
                // The new attendance column is placed directly after the parent ID column.
                namelistTable.Columns.Add(NamelistEntity.GetColumnName_namelist_ATTENDANCE(), typeof(string)).SetOrdinal(parentIDColumnNameIndex + 1);
            }

            foreach (DataRow nameListRow in namelistTable.Rows)
            {
                string selectCondition = "";

                foreach (string KeycolumnDisplayName in scoringConfirmerIF. GetKeyColumnDisplayNames())
                {

                    if (selectCondition.Length > 0)
                    {
                        selectCondition += " AND ";
                    }
                    // Builds one equality term per key column, joined with AND. Values are quoted
                    // as strings, and embedded single quotes are doubled. For example, keys Class
                    // and No with values 2 and O'Neil give "Class = '2' AND No = 'O''Neil'". Each
                    // name list row must contain every key column, or the indexer throws.
                    selectCondition += KeycolumnDisplayName+ " = '" + nameListRow[KeycolumnDisplayName].ToString().Replace("'", "''")+ "'";

                }

                // With no key columns the condition stays empty, and Select returns every row.
                DataRow[] sourceRows = copySourceTable.Select(selectCondition);
                string attendance = "";

                // The match count decides the status. Exactly one source row means attended, two
                // or more means duplication, and zero means absent.
                if (sourceRows.Length == 1)
                {
                    attendance = NamelistEntity.GetAttendance_Attend();
                }
                else if (sourceRows.Length > 1)
                {
                    attendance = NamelistEntity.GetAttendance_AbsenceDuplication();
                }
                else
                {
                    attendance = NamelistEntity.GetAttendance_Absence();
                }

                nameListRow[NamelistEntity.GetColumnName_namelist_ATTENDANCE()] = attendance;
            }

            copySourceTable.CaseSensitive = false;

            return namelistTable;
        }
    }
}
