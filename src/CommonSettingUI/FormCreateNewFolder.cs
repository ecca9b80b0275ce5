/*
 * Lets the user name a new reading session and build a list of sheet types to use, then checks and
 * records that choice before closing with OK. The constructor stores the master sheet rows and the
 * connection strings and reads the used-sheet log once. Load fills the candidate list, restores
 * the two checkboxes from user settings and may move last time's sheets into the chosen list.
 * SetExtractionModel rebuilds the candidates and leaves out anything already chosen, and appending
 * removes moved items from the candidates, so the two lists never share an entry. Callers read
 * GetSaveFolderName and the sheet-type getters after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonSettingIF;
using CommonReaderIF;
using Core;


namespace CommonSettingUI
{
    public partial class FormCreateNewFolder : Form
    {
        #region privateメンバー


        /// <summary>
        /// 候補が選択されていなければ、-1になる。
        /// </summary>
        private const int nothingToSelected = -1;

        private string connStringReadSetting;
        private string connStringSheetInfo;
        private string customSheetDirectoryPath;
        /// <summary>
        /// Master rows; each must have a "type" column, and may have "trimedSheetType" and
        /// "visibleSheetType" columns, which are checked for before use.
        /// </summary>
        private DataRow[] sheetTypeRows;
        /// <summary>
        /// Snapshot of the used-sheet log taken in the constructor; the only later change is
        /// clearing it when the log is deleted.
        /// </summary>
        private IEnumerable<string> usedSheetTypes;

        #endregion

        #region 初期化

        public FormCreateNewFolder(
            DataRow[] sheets,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath
        )
        {
            InitializeComponent();

            // The default title is 8 digits, an underscore and 6 digits, 15 characters in all,
            // which stays within the 30-character limit.
            this.txtFolderName.Text = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            this.txtFolderName.MaxLength = 30;

            this.sheetTypeRows = sheets;

            this.connStringReadSetting = connStringReadSetting;
            this.connStringSheetInfo = connStringSheetInfo;
            this.customSheetDirectoryPath = customSheetDirectoryPath;

            this.usedSheetTypes = UsedSheetLogIF.GetUsedSheetTypes();
        }

        private void FormCreateNewFolder_Load(object sender, EventArgs e)
        {
            SetExtractionModel();
            // SetExtractionModel has already run with this box unchecked; if the stored value is
            // true, setting Checked raises CheckedChanged and the list is rebuilt from the log.
            // bool.Parse throws if the stored text is not a boolean string.
            this.chkOnlyMyUsedSheet.Checked = bool.Parse(ConfigControler.GetUserConfigValue("ShowUsedSheetType"
                                                                                            , "false"));
            this.cbxSameSheetTypeNextTime.Checked = bool.Parse(ConfigControler.GetUserConfigValue("SameSheetTypeNextTime"
                                                                                                   , "false"));
            if (cbxSameSheetTypeNextTime.Checked)
            {
                // Runs after the candidate list has its final contents, because preselection can
                // only pick items that are listed.
                selectLasTimeUsedSheetTypes();
            }
        }

        private void selectLasTimeUsedSheetTypes()
        {
            // Each logged type selects only the first candidate with an equal string. Types that
            // are filtered out or hidden are skipped without notice, and the matches are then
            // moved into the chosen list.
            this.lbxExtractionSheets.ClearSelected();
            var lasttimeUsedSheetTypes = UsedSheetLogIF.GetUsedSheetTypesLastTime();
            foreach (var lasttimeUsedSheetType in lasttimeUsedSheetTypes)
            {
                for (var i = 0; i < this.lbxExtractionSheets.Items.Count; i++)
                {
                    if (this.lbxExtractionSheets.Items[i].ToString() == lasttimeUsedSheetType)
                    {
                        this.lbxExtractionSheets.SetSelected(i, true);
                        break;
                    }
                }
            }
            appendSelectedSheet();
        }
        #endregion

        /// <summary>
        /// 選択した保存先フォルダ名を返します
        /// </summary>
        /// <returns></returns>
        public string GetSaveFolderName()
        {
            // Trimmed, the same check btnCommit_Click uses to reject an empty title.
            return this.txtFolderName.Text.Trim();
        }

        /// <summary>
        /// 選択したシート種別（トリム用シートを含む）を返します
        /// </summary>
        /// <returns></returns>
        public string[] GetSheetTypesAddTrimnSheet()
        {
            // Each chosen type is followed at once by its trim type, if it has one. For example,
            // if A has trim type A2 and B has none, choosing A and B gives A, A2, B.
            var sheetTypes = new List<string>();

            for (int i = 0; i < this.lbxSelectedSheets.Items.Count; i++)
            {
                var selectedSheetType = this.lbxSelectedSheets.Items[i].ToString();
                sheetTypes.Add(selectedSheetType);
                // First throws if no master row has this type; chosen items can only come from the
                // candidates, which are built from these rows.
                var sheetTypeRow = sheetTypeRows.First(r => r["type"].ToString() == selectedSheetType);
                if ( sheetTypeRow.Table.Columns.Contains("trimedSheetType"))
                {
                    // A database null becomes an empty string through ToString, so it counts as
                    // having no trim type, just as an empty value does.
                    if ( !string.IsNullOrEmpty((sheetTypeRow["trimedSheetType"]??"").ToString()))
                    {
                        sheetTypes.Add(sheetTypeRow["trimedSheetType"].ToString());
                    }
                }
            }
            return sheetTypes.ToArray();
        }

        /// <summary>
        /// 選択したシート種別を返します
        /// </summary>
        /// <returns></returns>
        public string[] GetSheetTypes()
        {
            // Same order as the chosen list, but without trim types.
            var sheetTypes = new List<string>();

            for (int i = 0; i < this.lbxSelectedSheets.Items.Count; i++)
            {
                var selectedSheetType = this.lbxSelectedSheets.Items[i].ToString();
                sheetTypes.Add(selectedSheetType);
            }
            return sheetTypes.ToArray();
        }

        private void txtExtractionModel_TextChanged(object sender, EventArgs e)
        {
            SetExtractionModel();
        }

        /// <summary>
        /// 使用シートの絞り込み
        /// </summary>
        private void SetExtractionModel()
        {
            // The list is rebuilt from scratch on every call, so any candidate selection is lost.
            // The filter is a case-sensitive substring match, and an empty filter matches every
            // type.
            this.lbxExtractionSheets.Items.Clear();

            var extractionModel = this.txtExtractionModel.Text;

            if( this.chkOnlyMyUsedSheet.Checked)
            {
                // 過去に使用したシートのログから抽出
                foreach (var usedSheetType in this.usedSheetTypes)
                {
                    // Log mode shows a logged type only if exactly one master row has that type;
                    // types with no row or with several rows are dropped.
                    if( usedSheetType.Contains(extractionModel))
                    {
                        // 重複登録はしない。
                        if ( !this.lbxSelectedSheets.Items.Contains(usedSheetType) )
                        {
                            // マスタに存在しているかもチェックする。
                            var rows = sheetTypeRows.Where(r => r["type"].ToString() == usedSheetType);
                            if ( rows.Count() == 1)
                            {
                                var row = rows.First();

                                // 表示非表用の項目があるかどうか
                                var visible = true;
                                if ( row.Table.Columns.Contains("visibleSheetType"))
                                {
                                    // 対象のシートの場合
                                    if (string.IsNullOrEmpty(row["visibleSheetType"].ToString()))
                                    {
                                        visible = true;
                                    }
                                    else
                                    {
                                        var bl = row["visibleSheetType"].ToString();
                                        // An empty or unparsable visibility value counts as
                                        // visible; only a parsed false hides the sheet.
                                        if ( !bool.TryParse( bl, out visible))
                                        {
                                            visible = true;
                                        }
                                    }
                                }

                                if (visible)
                                {
                                    this.lbxExtractionSheets.Items.Add(usedSheetType);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Full mode lists types in master row order, under the same visibility rule as log
                // mode.
                for (var i = 0; i < sheetTypeRows.Length; i++)
                {
                    var currentValue = sheetTypeRows[i].Field<string>("type");
                    if (currentValue.Contains(extractionModel))
                    {
                        // 重複登録はしない。
                        if (!this.lbxSelectedSheets.Items.Contains(currentValue))
                        {
                            // visibiltyがあるかどうかで、非表示用の判定に使わせるかどうかを判定する。
                            if ( sheetTypeRows[i].Table.Columns.Contains("visibleSheetType"))
                            {
                                // 列がある場合は項目を判定
                                if (string.IsNullOrEmpty(sheetTypeRows[i]["visibleSheetType"].ToString()))
                                {
                                    // 表示対象だとみなす

                                    this.lbxExtractionSheets.Items.Add(currentValue);
                                }
                                else
                                {
                                    bool rowVisible;
                                    // Short-circuit: if parsing fails, the item is shown; if it
                                    // succeeds, rowVisible decides.
                                    if (!bool.TryParse(sheetTypeRows[i]["visibleSheetType"].ToString(), out rowVisible) || rowVisible)
                                    {
                                        this.lbxExtractionSheets.Items.Add(currentValue);
                                    }
                                }
                            }
                            else
                            {
                                this.lbxExtractionSheets.Items.Add(currentValue);
                            }
                        }
                    }
                }
            }
            
        }

        private void btnAppendSelectedSheet_Click(object sender, EventArgs e)
        {
            appendSelectedSheet();
        }

        /// <summary>
        /// Selected candidates are copied into the chosen list first, skipping ones already there.
        /// Only after that are they removed, so SelectedItems is not changed while it is being
        /// iterated.
        /// </summary>
        private void appendSelectedSheet()
        {
            // 使用シートに追加（未登録のものだけ）
            foreach (var item in this.lbxExtractionSheets.SelectedItems)
            {
                if (!this.lbxSelectedSheets.Items.Contains(item))
                {
                    this.lbxSelectedSheets.Items.Add(item);
                }
            }

            // 使用シートへ追加したところを全て削除
            while (this.lbxExtractionSheets.SelectedIndex > nothingToSelected)
            {
                // SelectedIndex gives the lowest selected index, and removing that item also drops
                // it from the selection, so the loop ends once nothing is selected.
                this.lbxExtractionSheets.Items.RemoveAt(this.lbxExtractionSheets.SelectedIndex);
            }
        }

        private void btnRemoveEverySheet_Click(object sender, EventArgs e)
        {
            // 使用済みをすべてクリア
            this.lbxSelectedSheets.Items.Clear();

            // １ページ目が被るかもしれないので再表示（被っても被らなくても落ちないけど、使用したシートから削除したので）
            SetExtractionModel();
        }

        private void btnRemoveSelectedSheet_Click(object sender, EventArgs e)
        {
            // Same removal loop as appendSelectedSheet; the refill below brings the removed types
            // back into the candidate list.
            while (this.lbxSelectedSheets.SelectedIndex > nothingToSelected)
            {
                this.lbxSelectedSheets.Items.RemoveAt(this.lbxSelectedSheets.SelectedIndex);
            }

            // １ページ目が被るかもしれないので再表示（被っても被らなくても落ちないけど、使用したシートから削除したので）
            SetExtractionModel();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close tells the caller this was a cancel.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnCommit_Click(object sender, EventArgs e)
        {
            // Checks run in this order: a title, at least one sheet, then TWAIN compatibility of
            // the expanded list with trim types. Any failure shows a message and leaves the form
            // open.
            if (string.IsNullOrEmpty(this.txtFolderName.Text.Trim()))
            {
                MessageBox.Show("タイトル（読み取りデータ名）を入力してください。"
                                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Asterisk);
            }
            else if (this.lbxSelectedSheets.Items.Count == 0)
            {
                MessageBox.Show("シートを選択してください"
                                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Asterisk);
            }
            else
            {
                var sheetTypes = GetSheetTypesAddTrimnSheet();
                if (CommonReaderIF.CommonReaderIF.CheckCanUseTwain(this.connStringReadSetting,
                                                                   this.connStringSheetInfo,
                                                                   this.customSheetDirectoryPath,
                                                                   sheetTypes))
                {
                    // 使用したシート記録ファイルに保存
                    var sheetTypesArray = GetSheetTypesAddTrimnSheet();
                    UsedSheetLogIF.AddAndSaveUsedSheetTypes(sheetTypesArray);

                    // 今回使用したシートを記録
                    UsedSheetLogIF.SaveUsedSheetTypesThisTime(sheetTypesArray);

                    // 次回も同じシートを使用するかを保存
                    ConfigControler.SetUserConfigValue("SameSheetTypeNextTime", this.cbxSameSheetTypeNextTime.Checked.ToString());

                    // OKで閉じる
                    this.DialogResult = DialogResult.OK;
                    // The log, the last-time record and the setting are all saved before this
                    // point, so an OK result means all three are stored.
                    this.Close();
                }
                else
                {
                    MessageBox.Show("TWAIN方式で異なるサイズのシートの混在読み取りはできません。"
                                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Asterisk
                                    , MessageBoxDefaultButton.Button1);
                }
            }
        }


        private void btnToSetting_Click(object sender, EventArgs e)
        {
            // Opened as a modal child; this form's lists and the TWAIN check inputs are not
            // refreshed after it closes.
            var setting = new FormSetReadSetting(this.connStringReadSetting, BaseDAO.DBType.SQLite, false);
            setting.ShowDialog(this);
        }

        private void FormCreateNewFolder_FormClosed(object sender, FormClosedEventArgs e)
        {
            
        }

        private void chkOnlyMyUsedSheet_CheckedChanged(object sender, EventArgs e)
        {
            SetExtractionModel();
        }

        private void btnDeleteUsedSheetLog_Click(object sender, EventArgs e)
        {
            // The snapshot is emptied along with the stored log, so the refill in log mode shows
            // nothing without reading the log again.
            this.usedSheetTypes = new string[0];
            UsedSheetLogIF.DeleteUsedSheetLogTable();
            SetExtractionModel();
        }

        private void FormCreateNewFolder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saved on every close, both cancel and OK, while SameSheetTypeNextTime is saved only
            // on a successful commit.
            ConfigControler.SetUserConfigValue("ShowUsedSheetType", this.chkOnlyMyUsedSheet.Checked.ToString());
        }
    }
}
