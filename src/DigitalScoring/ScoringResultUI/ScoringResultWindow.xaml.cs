/*
 * Reads a test's scoring results into two tables behind a loading dialog and shows the attendee
 * table in a read-only grid. It re-sorts that table on demand while keeping the answer and
 * allocation rows on top, and exports whatever table the grid is bound to as CSV or Excel with
 * hidden columns dropped. Window_Loaded must run first, because it fills displayDt and
 * propertyKeyNameList, which sorting and export both rely on. Each sort replaces displayDt with a
 * new table and rebinds the grid. Export reads the grid's DataContext, so a subclass that binds
 * another table gets that table exported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;
using Core.Forms;
using Definition;
using ScoringResultIF;

namespace ScoringResultUI
{
    /// <summary>
    /// 採点結果画面。テストの採点結果（出席者の表 displayDt と、欠席者を含む表 displayDt3）を一覧にし、
    /// 並び替えとCSV・Excel出力を行う。表の先頭には正解行と配点行（isAnswerOrAllocation）が入る。
    /// デジタル採点用の画面（DigitalScoring.ScoringResultWindowForDigitalScoring）はこれを継承して出力を増やす。
    /// </summary>
    public partial class ScoringResultWindow : Window
    {
        /// <summary>
        /// 並び順の選択肢（cmbSortの順）：0 番号（用紙の読み取り順）、1 名簿属性のキー項目順、2 本人認証用ID順
        /// </summary>
        private static readonly string[] SORT_ITEMS = { "番号順", "名簿属性項目順", "本人認証用ID順" };

        protected SheetInfoEntity sheetInfoEntity;
        protected string settingConnectionString;
        protected long testID;
        protected string sheetType;
        /// <summary>
        /// TIFやCSVの親フォルダパス（読み取り画像の保存先）
        /// </summary>
        protected string directryPath;
        /// <summary>
        /// Used for the test name that is shown, for the export file name, and for the number_digit
        /// option.
        /// </summary>
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// GoogleClassroom用のエンティティ。GoogleClassroomで使用するときだけ値が入る
        /// </summary>
        protected DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;

        /// <summary>
        /// 出席者の採点結果
        /// </summary>
        protected DataTable displayDt;

        /// <summary>
        /// 欠席者（名簿にあって読み取りのない受験者）を含む採点結果
        /// </summary>
        protected DataTable displayDt3;

        /// <summary>
        /// 表示中の表の写し（表示を切り替えたときに取る）
        /// </summary>
        protected DataTable dtSeleted;

        /// <summary>
        /// 表示・出力の対象が解答・採点結果か（false なら得点）
        /// </summary>
        protected bool isWhereOutput;

        /// <summary>
        /// 画面・出力ファイルで使う結果の呼び名
        /// </summary>
        protected string RESULTNAME = "採点結果";

        /// <summary>
        /// 名簿属性のキー項目名（表にある列だけ、名簿の順）
        /// </summary>
        protected List<string> propertyKeyNameList = new List<string>();

        /// <summary>
        /// 欠席者を表示するかどうか。置き場所と有無は継承した画面が決める
        /// </summary>
        protected CheckBox cbxAttendant;

        /// <summary>
        /// Only stores the arguments; nothing is read until Window_Loaded.
        /// </summary>
        public ScoringResultWindow(SheetInfoEntity sheetInfoEntity, string settingConnectionString, Int64 testID, string sheetType, string directryPath, DataunitEntity dataunitEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            InitializeComponent();
            this.sheetInfoEntity = sheetInfoEntity;
            this.settingConnectionString = settingConnectionString;
            this.testID = testID;
            this.sheetType = sheetType;
            this.directryPath = directryPath;
            this.dataunitEntity = dataunitEntity;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
        }

        /// <summary>
        /// 採点結果の表（出席者のみと欠席者を含むもの）を作って表示する
        /// </summary>
        protected virtual void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbTestName.Text = this.dataunitEntity.GetDataunitName(this.testID);

            // This parent id feeds both table creators and the key-property list.
            long namelistParentID = DataunitEntity.GetNamelistParentIDForCorrectData(this.testID, this.dataunitEntity, this.settingConnectionString, BaseDAO.DBType.SQLite);
            string numberDigit = this.dataunitEntity.GetOptionValue(this.testID, "number_digit");
            // Assigned inside the loading callback and read only after ShowDialog returns.
            List<string> keyPropertyNameList = null;
            using (var formLoading = new FormLoadingRing((sender2, e2) =>
            {
                // The same connection string and SQLite type are passed for all three data-source
                // pairs. displayDt and displayDt3 are built from identical arguments and differ
                // only in the creator called.
                this.displayDt = DisplayDtCreatorIF.CreateDisplayDt(this.testID, namelistParentID, this.sheetInfoEntity, this.sheetType,
                    this.settingConnectionString, BaseDAO.DBType.SQLite, this.directryPath,
                    this.settingConnectionString, BaseDAO.DBType.SQLite,
                    this.settingConnectionString, BaseDAO.DBType.SQLite, numberDigit, this.downloadDataEntity_GGLCLSRM);
                this.displayDt3 = DisplayDtCreatorIF.CreateDisplayDt3(this.testID, namelistParentID, this.sheetInfoEntity, this.sheetType,
                    this.settingConnectionString, BaseDAO.DBType.SQLite, this.directryPath,
                    this.settingConnectionString, BaseDAO.DBType.SQLite,
                    this.settingConnectionString, BaseDAO.DBType.SQLite, numberDigit, this.downloadDataEntity_GGLCLSRM);
                using (var namelistEntity = new NamelistEntity(this.settingConnectionString, namelistParentID, (DataTable)null, BaseDAO.DBType.SQLite))
                {
                    keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();
                }
            }))
            {
                formLoading.ShowDialog();
            }
            // Keeps only key names that are columns of displayDt, in the name list's order, so the
            // by-property sort never names a missing column. For example, keys 学年, 組, 番号 with no
            // 学年 column give the sort [組],[番号].
            this.propertyKeyNameList = keyPropertyNameList.Where(name => this.displayDt.Columns.Contains(name)).ToList();

            this.cmbSort.ItemsSource = SORT_ITEMS;
            // displayDt3 is built but not bound here.
            this.dgScoringResullt.DataContext = this.displayDt;
        }

        /// <summary>
        /// 閉じるときに並び順を記録する
        /// </summary>
        protected virtual void Window_Closing(object sender, CancelEventArgs e)
        {
            // When nothing is selected in the combo box, -1 is stored here.
            ConfigControler.SetUserConfigValue("ScoringSortOrderType", this.cmbSort.SelectedIndex.ToString());
        }

        /// <summary>
        /// 選んだ並び順で出席者の表を並べ替えて表示し直す
        /// </summary>
        protected virtual void cmbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a selection change before Window_Loaded has built the table.
            if (this.displayDt == null)
            {
                return;
            }
            var dv = new DataView(this.displayDt);
            // Any other index, such as -1, leaves Sort empty, so ToTable copies the rows in their
            // current order.
            switch (this.cmbSort.SelectedIndex)
            {
                case 0:
                    dv.Sort = "[sheetOrderNumber]";
                    break;
                case 1:
                    // With no key columns the expression is empty and the row order stays as it
                    // was.
                    dv.Sort = string.Join(",", this.propertyKeyNameList.Select(name => "[" + name + "]"));
                    break;
                case 2:
                    dv.Sort = "[NAMELISTID]";
                    break;
            }
            // ToTable returns a new table, so the grid must be rebound below to show it.
            this.displayDt = dv.ToTable();
            // Sorting moves the answer and allocation rows to wherever their values fall, so they
            // are pulled back to the top.
            this.resetAnswerOrAllocationRow(false);
            this.resetAnswerOrAllocationRow(true);
            this.dgScoringResullt.DataContext = this.displayDt;
        }

        /// <summary>
        /// 並べ替えで動いた正解行（isAnswer が true）または配点行（false）を出席者の表の先頭へ戻す。
        /// 配点行、正解行の順に呼ぶと、先頭から正解行・配点行の並びになる。
        /// </summary>
        protected void resetAnswerOrAllocationRow(bool isAnswer)
        {
            // Tables without both marker columns are left as they are.
            if (!this.displayDt.Columns.Contains("isAnswerOrAllocation") || !this.displayDt.Columns.Contains("isAnswer"))
            {
                return;
            }
            // The DBNull checks come before the bool casts, which would otherwise throw on empty
            // cells.
            DataRow row = this.displayDt.AsEnumerable().FirstOrDefault(r =>
                r["isAnswerOrAllocation"] != DBNull.Value && (bool)r["isAnswerOrAllocation"]
                && r["isAnswer"] != DBNull.Value && (bool)r["isAnswer"] == isAnswer);
            // There is nothing to move when no such row exists or when it is already first.
            if (row == null || this.displayDt.Rows.IndexOf(row) == 0)
            {
                return;
            }
            // The values are taken before Remove and written into a fresh row that is inserted at
            // index 0.
            object[] values = row.ItemArray;
            this.displayDt.Rows.Remove(row);
            DataRow newRow = this.displayDt.NewRow();
            newRow.ItemArray = values;
            this.displayDt.Rows.InsertAt(newRow, 0);
        }

        /// <summary>
        /// 列の表示：Visible が false の列は隠す。列名の "_" はアクセスキーにならないよう二重にする。列見出しでの並べ替えはさせない
        /// </summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Uses the bound table when there is one, since it may not be displayDt, and otherwise
            // falls back to displayDt.
            DataTable dt = (this.dgScoringResullt.DataContext as DataTable) ?? this.displayDt;
            if (dt != null && dt.Columns.Contains(e.PropertyName))
            {
                DataColumn column = dt.Columns[e.PropertyName];
                // The flag is compared as text with false.ToString(), that is "False", the same
                // form GetCourseDt stores.
                if (column.ExtendedProperties.ContainsKey("Visible") && column.ExtendedProperties["Visible"].ToString() == false.ToString())
                {
                    e.Column.Visibility = Visibility.Collapsed;
                }
            }
            // For example, a column named 学籍_番号 becomes 学籍__番号 as a header, which displays as one
            // underscore.
            e.Column.Header = ((string)e.Column.Header).Replace("_", "__");
            e.Column.CanUserSort = false;
        }

        /// <summary>
        /// 採点結果は編集させない
        /// </summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// セルの選択が変わったとき（この画面では何もしない。継承した画面が出力チェックを写す）
        /// </summary>
        protected virtual void dgScoringResullt_CurrentCellChanged(object sender, EventArgs e)
        {
        }

        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            this.Output("CSV（カンマ区切り）(*.csv)|*.csv");
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            this.Output("Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 表示中の採点結果を一覧のファイル（CSVまたはExcel）に出力する
        /// </summary>
        /// <param name="filter">保存ダイアログのタイプファイルのフィルターの文字列</param>
        protected virtual void Output(string filter)
        {
            // This is the last used export folder; when it is unset or no longer exists, the
            // Documents folder is used instead.
            string outputDirectory = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            if (string.IsNullOrEmpty(outputDirectory) || !Directory.Exists(outputDirectory))
            {
                outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // For a test named 期末 this suggests 期末_採点結果一覧 before ToSafetyName; subclasses can
            // change RESULTNAME.
            saveFileDialog.FileName = Normalization.ToSafetyName(this.dataunitEntity.GetDataunitName(this.testID) + "_" + RESULTNAME + "一覧");
            saveFileDialog.InitialDirectory = outputDirectory;
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.Title = "名前を付けて保存";
            saveFileDialog.RestoreDirectory = true;
            // Cancelling the dialog writes nothing and keeps the stored folder.
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }
            try
            {
                // Works on a copy of the bound table so that removing hidden columns does not
                // touch what the grid shows.
                DataTable dt = ((this.dgScoringResullt.DataContext as DataTable) ?? this.displayDt).Copy();
                removeColumnOutputDt(ref dt);
                // The format range is computed from the trimmed copy, so it covers only exported
                // columns.
                FileCreator.OutputFile(dt, saveFileDialog.FileName, createNumberFormatList(dt));

                var savedFileInfo = new FileInfo(saveFileDialog.FileName);
                // The folder is remembered only after the write has succeeded.
                ConfigControler.SetUserConfigValue("OutputDirectoryPath", savedFileInfo.Directory.ToString());
                OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", this.Title, savedFileInfo.Directory.FullName);
            }
            catch (FilePathContainsBlanketException ex)
            {
                // Only these two exception types are turned into a message box; any other
                // exception leaves this method.
                MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 出力用のセルの書式：全体を文字列（"@"）にする
        /// </summary>
        protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
        {
            var numFormatList = new List<ExcelDealer.NumberFormat>();
            // The range starts at 1,1 and spans Rows.Count + 1 by Columns.Count, one row more than
            // the data; for example, 30 rows and 12 columns give 31 by 12.
            numFormatList.Add(new ExcelDealer.NumberFormat("", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count));
            return numFormatList;
        }

        /// <summary>
        /// 出力しない列（Visible が false の列）を削除する
        /// </summary>
        protected void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            // Walks from the last column down so that RemoveAt does not shift columns still to be
            // checked.
            for (int i = scoringResultDt.Columns.Count - 1; i >= 0; i--)
            {
                DataColumn column = scoringResultDt.Columns[i];
                if (column.ExtendedProperties.ContainsKey("Visible") && column.ExtendedProperties["Visible"].ToString() == false.ToString())
                {
                    scoringResultDt.Columns.RemoveAt(i);
                }
            }
        }
    }
}
