/*
 * Hosts the subject table and the lecture table of one year, and tracks which of the two the next
 * action targets. The tables are handed in after construction through setSubjectTable and
 * setWorkTable; until then the selection getters answer -1 or an empty list. selectedClear_Subject
 * and selectedClear_Work switch SelectTestType and update the other table's selection or row
 * colours.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// 出席管理の表：年度の科目の表と、選択中の科目の講義の表。
    /// 最後に選んだのが科目の表か講義の表か（SelectTestType）を覚え、削除などの対象を決めるのに使わせる。
    /// </summary>
    public partial class ucMainAttendancePanel : UserControl
    {
        /// <summary>
        /// Null until the matching setter runs; every method below checks for that before calling
        /// into a table.
        /// </summary>
        private UcMainSubjectTable subjectTable;
        private UcMainWorkTable workTable;

        /// <summary>
        /// 操作の対象の種類：科目（att_subject）か講義（att_coursework）
        /// </summary>
        public TestData.EnumTestType SelectTestType { get; set; } = TestData.EnumTestType.att_subject;

        public ucMainAttendancePanel()
        {
            InitializeComponent();
        }

        public void setSubjectTable(UcMainSubjectTable table)
        {
            subjectTable = table;
            // The panel is emptied first so it holds only the table just set; calling again
            // replaces the previous table.
            pnlSubjectTable.Children.Clear();
            pnlSubjectTable.Children.Add(table);
        }

        public void setWorkTable(UcMainWorkTable table)
        {
            workTable = table;
            pnlWorkTable.Children.Clear();
            pnlWorkTable.Children.Add(table);
        }

        public void setYearStr(string yearStr)
        {
            tblYear.Text = yearStr;
        }

        public void setSubjectStr(string subjectStr)
        {
            tblSubject.Text = subjectStr;
        }

        public long getSelectionDataUnitID_Subject()
        {
            // Answers -1 when no subject table has been set.
            return subjectTable == null ? -1 : subjectTable.getSelectionDataUnitID();
        }

        public long getSelectionDataUnitID_Work()
        {
            return workTable == null ? -1 : workTable.getSelectionDataUnitID();
        }

        public List<long> getSelectionDataUnitIDList_Subject()
        {
            // A new empty list when no table is set, so callers can iterate without a null check.
            return subjectTable == null ? new List<long>() : subjectTable.getSelectionDataUnitIDList();
        }

        public List<long> getSelectionDataUnitIDList_Work()
        {
            return workTable == null ? new List<long>() : workTable.getSelectionDataUnitIDList();
        }

        /// <summary>
        /// 講義の表で選んだとき：対象を講義にし、科目の行は「講義を選択中」の色にする（科目の選択は講義の表の元なので残す）
        /// </summary>
        public void selectedClear_Subject()
        {
            SelectTestType = TestData.EnumTestType.att_coursework;
            if (subjectTable != null)
            {
                subjectTable.dgSubject_chageRowColor();
            }
        }

        /// <summary>
        /// 科目の表で選んだとき：講義の選択を外し、対象を科目にする
        /// </summary>
        public void selectedClear_Work()
        {
            if (workTable != null)
            {
                // The lecture selection is cleared before the target switches back to subjects and
                // the subject row colours are redone.
                workTable.dgWork_clearSelectedItem();
            }
            SelectTestType = TestData.EnumTestType.att_subject;
            if (subjectTable != null)
            {
                subjectTable.dgSubject_ResetRowColor();
                subjectTable.dgSubject_setSelectRowColor();
            }
        }
    }
}
