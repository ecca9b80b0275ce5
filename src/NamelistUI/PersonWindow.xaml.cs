/*
 * Builds a dialog for adding or editing one person entry of a name list. SetControl creates one
 * UcPerson input per row of the entity's property table and, when editing, fills those inputs from
 * the first row of editDt. On OK, the inputs become a name-to-value dictionary that
 * NamelistManager checks first. Rows in other name lists whose shared columns differ from the
 * entered values are collected, and the user must confirm overwriting them; those rows are then
 * updated before the own entry is edited or added. Any exception is written to a log file and
 * shown in an error window instead.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using CommonWpfUI;
using System.IO;
using Core.Forms;
using NamelistIF;

namespace NamelistUI
{
    public partial class PersonWindow : System.Windows.Window
    {
        /// <summary>
        /// Name list that receives the added or edited entry; it is passed by ref to
        /// NamelistManager on OK.
        /// </summary>
        public NamelistEntity namelistEntity;
        /// <summary>
        /// Other name lists searched for rows that the entered values would overwrite; when null,
        /// that search and its prompt are skipped entirely.
        /// </summary>
        private List<NamelistEntity> NamelistEntitys;
        /// <summary>
        /// When false, SetControl disables some inputs by the key rule; when true, every input
        /// stays enabled. Whether OK edits or adds is decided by editDt, not by this flag.
        /// </summary>
        bool addAttributeFlag = true;
        /// <summary>
        /// Entry to edit; null means OK adds a new entry. Only row 0 is read, and its columns other
        /// than the id and parent id must line up in order with the property rows.
        /// </summary>
        public DataTable editDt;
        private bool isInput;
        /// <summary>
        /// Used only to name each affected list's parent, and to choose its label, in the overwrite
        /// prompt.
        /// </summary>
        private DataunitEntity dataunitEntity;

        #region Constractor

        /// <summary>
        /// Only stores the arguments; the input controls are built when the window loads.
        /// </summary>
        public PersonWindow(ref NamelistEntity _namelistEntity, DataTable _editDt, bool _addAttributeFlag, DataunitEntity DataunitEntity, List<NamelistEntity> NamelistEntitys, bool isInput)
        {
            InitializeComponent();
            namelistEntity = _namelistEntity;
            this.NamelistEntitys = NamelistEntitys;
            editDt = _editDt;
            addAttributeFlag = _addAttributeFlag;
            dataunitEntity = DataunitEntity;
            this.isInput = isInput;
        }

        #endregion

        #region Event Handler
        /// <summary>
        /// Input controls in property-row order; SetControl fills them by index, and
        /// CreateExamineeDictionary reads them back in the same order.
        /// </summary>
        List<UcPerson> ucPersonList;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ucPersonList = new List<UcPerson>();
            SetControl();
        }
        private void SetControl()
        {
            // In the edit layout, an input is disabled when its row is not a key and the row
            // before it is not a key either. The first row, and a non-key row right after a key
            // row, stay enabled. Example: ISKEY values true, false, false give enabled, enabled,
            // disabled.
            if (!addAttributeFlag)
            {
                // 件数取得
                for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
                {
                    DataRow row = namelistEntity.PropertyDt.Rows[i];
                    UcPerson uc = new UcPerson((string)row[NamelistEntity.GetColumnName_property_PROPERTYNAME()], "");
                    uc.Width = 210;
                    ucPersonList.Add(uc);
                    object value = row[NamelistEntity.GetColumnName_property_ISKEY()];
                    // The key flag is parsed from its text form, so the cell must read as True or
                    // False; a DBNull cell would make bool.Parse throw.
                    if (!bool.Parse(value.ToString()))
                    {
                        if (i > 0)
                        {
                            if (!bool.Parse(namelistEntity.PropertyDt.Rows[i - 1][NamelistEntity.GetColumnName_property_ISKEY()].ToString()))
                            {
                                uc.IsEnabled = false;
                            }
                        }
                    }
                    wPanel.Children.Add(uc);
                }
            }
            else
            {
                // Add layout: every property gets an enabled, empty input.
                foreach (DataRow row in namelistEntity.PropertyDt.Rows)
                {
                    UcPerson uc = new UcPerson((string)row[NamelistEntity.GetColumnName_property_PROPERTYNAME()], "");
                    uc.Width = 210;
                    ucPersonList.Add(uc);

                    wPanel.Children.Add(uc);
                }
            }

            if (editDt != null)
            {
                int count = 0;
                // Requires editDt to hold at least one row.
                DataRow dataRow = editDt.Rows[0];
                foreach (DataColumn col in editDt.Columns)
                {
                    // After the id and parent id columns are skipped, the remaining value columns
                    // map to inputs purely by position: the n-th remaining column fills the n-th
                    // input. More remaining columns than inputs would throw on the index.
                    if (col.ColumnName != NamelistEntity.GetColumnName_namelist_NAMELISTID() && (col.ColumnName != NamelistEntity.GetColumnName_namelist_PARENTID()))
                    {
                        // The cast needs a string cell; a DBNull value would throw here.
                        ucPersonList[count].tbxValue.Text = (string)dataRow[col.ColumnName];
                        count++;
                    }
                }
            }

        }

        /// <summary>
        /// Both branches follow the same steps: build the values, get an alert text (any non-empty
        /// text blocks saving), find rows in other lists that the values would change, confirm,
        /// update those rows, then save the own entry. Only editDt decides between EditExaminee and
        /// AddExaminee.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region edit
                if (editDt != null)
                {
                    Dictionary<string, string> propertyValues = CreateExamineeDictionary();

                    // Row id of the entry being edited, parsed from the text of its id column.
                    long nameListID = long.Parse(editDt.Rows[0][NamelistEntity.GetColumnName_namelist_NAMELISTID()].ToString());
                    string alertMessage = NamelistManager.GetAlert_RegistExaminee(nameListID, propertyValues, namelistEntity);
                    if (alertMessage.Length > 0)
                    {
                        DisplayMessageWindow.ShowDialog(alertMessage, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, Icon, this, MessageBoxResult.OK);
                        return;
                    }
                    else
                    {
                        string existExaminName = "";
                        List<long> parentIdList = new List<long>();
                        List<long> nameLisIDtList = new List<long>();
                        // Overwrite check; when NamelistEntitys is null, the entry is saved
                        // without looking at other lists.
                        if (NamelistEntitys != null)
                        {
                            #region 編集・追加の影響を受ける試験名簿の検索＆更新

                            List<NamelistEntity> effectEntityList = new List<NamelistEntity>();
                            foreach (NamelistEntity effectNameList in NamelistEntitys)
                            {
                                // NamelistManager picks the candidate rows of this list for the
                                // entered values, and the loop below keeps only the rows that
                                // would actually change.
                                DataRow[] effectRows = NamelistManager.GetTargetRow(propertyValues, effectNameList);

                                foreach (DataRow row in effectRows)
                                {
                                    // flag becomes true at the first shared column whose text
                                    // differs from the entered value. Columns missing from this
                                    // list are ignored, so a row equal in every shared column is
                                    // left out of both the prompt and the update.
                                    bool flag = false;
                                    foreach (KeyValuePair<string, string> item in propertyValues)
                                    {
                                        if (row.Table.Columns.Contains(item.Key))
                                        {
                                            if (row[item.Key].ToString() != item.Value)
                                            {
                                                flag = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (flag)
                                    {
                                        long parentID = effectNameList.ParentID;
                                        parentIdList.Add(parentID);

                                        long nameListID2 = long.Parse(row["NAMELISTID"].ToString());
                                        nameLisIDtList.Add(nameListID2);
                                        effectEntityList.Add(effectNameList);

                                        // Each affected row adds one line to the prompt, labeled
                                        // by the dataunit type of the list's parent. A list with
                                        // several affected rows therefore appears once per row.
                                        if (dataunitEntity.GetDataunitType(parentID) == DataunitType.type1)
                                        {
                                            existExaminName += dataunitEntity.GetDataunitName(parentID) + "(試験名簿)" + "\r\n";
                                        }
                                        else
                                        {
                                            existExaminName += dataunitEntity.GetDataunitName(parentID) + "(テスト名簿)" + "\r\n";
                                        }
                                    }
                                }
                            }
                            if (existExaminName != "")
                            {
                                existExaminName = "既に存在する以下の名簿を上書きしますか？" + "\r\n" + existExaminName;
                                // Cancel returns before any list is changed, so the dialog stays
                                // open for further editing.
                                bool result = DisplayMessageWindow.ShowDialog(existExaminName, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, Icon, this, MessageBoxResult.OK);
                                if (!result)
                                {
                                    return;
                                }
                            }
                            #endregion

                            // nameLisIDtList and effectEntityList are filled in pairs, and this
                            // loop applies each recorded row id to the list it was found in.
                            for (int i = 0; i < nameLisIDtList.Count; i++)
                            {
                                NamelistEntity namelistEntity2 = effectEntityList[i];
                                long tagNameListID = nameLisIDtList[i];
                                NamelistManager.EditExaminee(tagNameListID, propertyValues, ref namelistEntity2);
                            }
                        }

                        // Other lists are updated before the own entry. An exception in either
                        // step skips DialogResult and leaves the window open.
                        NamelistManager.EditExaminee(nameListID, propertyValues, ref namelistEntity);
                    }

                }
                #endregion
                #region add
                else
                {
                    Dictionary<string, string> propertyValues = CreateExamineeDictionary();

                    // The add variant of the alert check takes no row id, because the entry does
                    // not exist yet.
                    string alertMessage = NamelistManager.GetAlert_RegistExaminee(propertyValues, namelistEntity);
                    if (alertMessage.Length > 0)
                    {
                        DisplayMessageWindow.ShowDialog(alertMessage, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, Icon, this, MessageBoxResult.OK);
                        return;
                    }
                    else
                    {
                        string existExaminName = "";
                        List<long> parentIdList = new List<long>();
                        List<long> nameLisIDtList = new List<long>();
                        if (NamelistEntitys != null)
                        {
                            #region 編集・追加の影響を受ける試験名簿の検索＆更新

                            List<NamelistEntity> effectEntityList = new List<NamelistEntity>();
                            foreach (NamelistEntity effectNameList in NamelistEntitys)
                            {
                                DataRow[] effectRows = NamelistManager.GetTargetRow(propertyValues, effectNameList);

                                foreach (DataRow row in effectRows)
                                {
                                    bool flag = false;
                                    foreach (KeyValuePair<string, string> item in propertyValues)
                                    {
                                        if (row.Table.Columns.Contains(item.Key))
                                        {
                                            if (row[item.Key].ToString() != item.Value)
                                            {
                                                flag = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (flag)
                                    {
                                        long parentID = effectNameList.ParentID;
                                        parentIdList.Add(parentID);

                                        long nameListID = long.Parse(row["NAMELISTID"].ToString());
                                        nameLisIDtList.Add(nameListID);
                                        effectEntityList.Add(effectNameList);

                                        if (dataunitEntity.GetDataunitType(parentID) == DataunitType.type1)
                                        {
                                            existExaminName += dataunitEntity.GetDataunitName(parentID) + "(試験名簿)" + "\r\n";
                                        }
                                        else
                                        {
                                            existExaminName += dataunitEntity.GetDataunitName(parentID) + "(テスト名簿)" + "\r\n";
                                        }
                                    }
                                }
                            }
                            if (existExaminName != "")
                            {
                                existExaminName = "既に存在する以下の名簿を上書きしますか？" + "\r\n" + existExaminName;
                                bool result = DisplayMessageWindow.ShowDialog(existExaminName, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, Icon, this, MessageBoxResult.OK);
                                if (!result)
                                {
                                    return;
                                }
                            }
                            #endregion

                            for (int i = 0; i < nameLisIDtList.Count; i++)
                            {
                                NamelistEntity namelistEntity2 = effectEntityList[i];
                                long tagNameListID = nameLisIDtList[i];
                                NamelistManager.EditExaminee(tagNameListID, propertyValues, ref namelistEntity2);
                            }
                        }

                        // The new entry is added only after all confirmed overwrites of other
                        // lists have been applied.
                        NamelistManager.AddExaminee(propertyValues, ref namelistEntity);
                    }
                }
                #endregion
                // When the window is shown as a dialog, setting DialogResult to true closes it and
                // reports success to the caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Log directory: the configured save root if it exists, otherwise the desktop,
                // with a Log subfolder appended in both cases.
                string exceptionOutputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (exceptionOutputDir == null || !Directory.Exists(exceptionOutputDir))
                {
                    exceptionOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                exceptionOutputDir = System.IO.Path.Combine(exceptionOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, exceptionOutputDir, true);
                ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "名簿の登録に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 入力値コレクション
        /// </summary>
        private Dictionary<string, string> CreateExamineeDictionary()
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();            // 入力値コレクション

            foreach (UcPerson uc in ucPersonList)
            {
                // Keys are the inputs' group-box headers and values are the trimmed text. Two
                // inputs with the same header would make Add throw, which btnOK_Click catches and
                // reports.
                propertyValues.Add((string)uc.gbxName.Header, uc.tbxValue.Text.Trim());
            }
            return propertyValues;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without saving anything.
            DialogResult = false;
        }
        #endregion
    }
}
