/*
 * Adds an output-flag column, per-question scoring and several export paths to the base scoring
 * result window. The constructor builds the extra buttons, the radio pair and the absentee box.
 * Window_Loaded then scores each question column, builds the answer/result copy and fills the
 * attendance tables from the scored ones. SetControle binds one of four tables: scores or
 * answer/result, each with or without absentees. Every check button updates both tables of the
 * active pair, so the pair must stay row-aligned. Each export filters checked rows, and the PDF
 * and license-gated exports lock the window between EnableWindow and reEnableWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

using Core;
using DigiRakuCore;
using DigiRakuIF;
using QuestionSettingBL.QuestionScorer;
using ScoringResultUI;
using CommonConfirmerBL;
using Definition;
using Definition.QuestionSetting;
using ScoringResultIF;

namespace DigitalScoring
{
    public class ScoringResultWindowForDigitalScoring : ScoringResultWindow
    {
        private string licenseOptions = ConfigControler.GetUserConfigValue("LicenseOptions", "");
        /// <summary>
        /// Name of the Boolean output-flag column that Window_Loaded inserts at ordinal 0 of
        /// displayDt and displayDt3. Every check button, changeCheckValue, ExistSelectedRow and
        /// each export filter find rows by this name. Output removes the column just before writing
        /// the list file, so it never reaches the file.
        /// </summary>
        private const string CHECKBOX_COLUMNNAME = "出力";
        private string connStringScannedData;

        /// <summary>
        /// Win32 imports used only by EnableWindow and reEnableWindow. Passing 0 as bRevert returns
        /// the window's current system menu, whose items are then grayed or re-enabled by command
        /// ID.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);

        [DllImport("USER32.dll")]
        private static extern Boolean EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// System command IDs and menu flags for EnableMenuItem. EnableWindow and reEnableWindow
        /// pass SC_CLOSE and SC_MOUSEMENU, with MF_GRAYED to lock and MF_ENABLED to restore.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;
        private const uint SC_MOUSEMENU = 0xF090;
        private const uint SC_MINIMIZE = 0xF020;
        private const uint SC_MAXIMIZE = 0xF030;
        internal const uint MF_ENABLED = 0x00000000;
        internal const uint MF_GRAYED = 0x00000001;
        internal const uint MF_DISABLED = 0x00000002;

        #region 各種定数
        // ウィンドウスタイルを変更するには下記を使わないといけないらしい
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_CONTEXTHELP = 0x400;
        // × ボタン非表示にするにはこれをスタイルから除外する
        public const int WS_MAXIMIZEBOX = 0x10000;  // 最大化ボタン
        public const int WS_MINIMIZEBOX = 0x20000;  // 最小化ボタン
        public const int WS_SYSMENU = 0x80000;  // タイトルバーにアイコンとシステムメニュー
        #endregion

        /// <summary>
        /// Number of leading rows treated apart from data rows in every table. They start
        /// unchecked, the scoring loops and check-all start below them, and
        /// GetWithoutNotCheckedRowTable and Output never remove them. The constructor sets it to 0
        /// in questionnaire mode, so every row is then a data row. With the default 2, a table of
        /// 10 rows has 8 data rows.
        /// </summary>
        private int DISABLED_ROWS_COUNT = 2;

        /// <summary>
        /// Copy of displayDt taken in Window_Loaded before any score is written, so it keeps the
        /// raw cell text. Judge-by-user columns are reformatted for display. It backs the
        /// answer/result view and must keep displayDt's row order, because check changes write both
        /// tables by row position.
        /// </summary>
        private DataTable displayDt2;
        /// <summary>
        /// Copy of displayDt3 whose data rows are overwritten from displayDt2 by roster key. It is
        /// the answer/result counterpart of displayDt3, bound when the absentee box is checked and
        /// the answer/result radio is chosen.
        /// </summary>
        private DataTable displayDt4;
        private RadioButton rbtnOutputScore;
        private RadioButton rbtnOutputValue;
        private Grid gridGradeClassCheck;
        private ComboBox ddlGradeClassCheck;
        /// <summary>
        /// Grade/class combo entry. ToString supplies the display text, the de-duplication key in
        /// addGradeClassToCombx and the sort key in SetDdlGradeClassCheck. GradeValue and
        /// ClassValue are compared as text against the 年 and クラス columns when rows are checked.
        /// </summary>
        private class ddlItemGradeClassCheck
        {
            public string GradeValue;
            public string ClassValue;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ddlItemGradeClassCheck()
            {
                this.GradeValue = "";
                this.ClassValue = "";
            }

            /// <summary>
            /// 文字列表現で返す
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Each empty part is left out. Grade "2" with class "3" gives "2年3組", grade "2"
                // alone gives "2年", and two empty parts give an empty string.
                string result = "";
                if (!string.IsNullOrEmpty(this.GradeValue)) { result += this.GradeValue + "年"; }
                if (!string.IsNullOrEmpty(this.ClassValue)) { result += this.ClassValue + "組"; }
                return result;
            }
        }

        /// <summary>
        /// Used for the test name in export file names and passed to the export interface calls.
        /// The constructor also reads it directly for the isPriderenTest option lookup.
        /// </summary>
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// The export handlers take the folder two levels above this path and look for
        /// choiceOutPutsetting.xml there. A path with fewer than two parent levels makes
        /// GetDirectoryName return null, and Path.Combine then throws.
        /// </summary>
        private string customSheetInfoDirectoryPath;

        /// <summary>
        /// Four output options read back from the PDF dialog after it returns true, then forwarded
        /// to the PDF creator. The folder export dialog refreshes only the first two. The two frame
        /// flags therefore keep the values from the last PDF dialog, or false if no PDF dialog has
        /// been accepted yet.
        /// </summary>
        private bool IsCheckedOutputCategoryScore; //カテゴリー別得点出力
        private bool IsCheckedOutoutScoringResultBinarization; //答案用紙二値化出力
        private bool IsCheckedOutputTotalScoringFrameOutput; //総合得点枠表示
        private bool IsCheckedOutputCategoryScoringFrameOutput; //カテゴリー別得点枠表示

        /// <summary>
        /// Set by the constructor argument. It renames RESULTNAME, hides the output controls and
        /// zeroes DISABLED_ROWS_COUNT. In Window_Loaded it removes the answer and allocation rows
        /// and the 得点 column.
        /// </summary>
        private bool isDigiRakuQuestionnaire; //アンケート用デジらく採点かどうか
        private bool isFrameLess; //枠外採点かどうか
        /// <summary>
        /// True when dataunitEntity.OptionDt has a row whose parent ID matches testID and whose
        /// option name is "isPriderenTest". When set, each export forces
        /// IsCheckedOutputCategoryScore to true after its dialog, whatever the user chose.
        /// </summary>
        private bool isPrideren;
        /// <summary>
        /// ResizeMode saved by EnableWindow so that reEnableWindow can put back the mode the window
        /// had before the export locked it.
        /// </summary>
        private ResizeMode tmpRMode;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="settingConnectionString">設定PCのローカルDB接続文字列</param>
        /// <param name="testID">テストID</param>
        /// <param name="sheetType">シートの種類名</param>
        /// <param name="directryPath">TIFやCSVの親フォルダパス</param>
        /// <param name="connStringScannedData">読み込みPCのローカルDB接続文字列</param>
        /// <param name="customSheetInfoDirectoryPath">カスタムシート情報のフォルダパス</param>
        /// <param name="downloadDataEntity_GGLCLSRM">GoogleClassroom用のエンティティ。GoogleClassroomで使用するときだけ値が入る</param>
        public ScoringResultWindowForDigitalScoring(SheetInfoEntity sheetInfoEntity, string settingConnectionString, Int64 testID, string sheetType, string directryPath, DataunitEntity dataunitEntity, string connStringScannedData, string customSheetInfoDirectoryPath, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isDigiRakuQuestionnaire, bool isFrameLess, bool isCombineTest)
            : base(sheetInfoEntity, settingConnectionString, testID, sheetType, directryPath, dataunitEntity, downloadDataEntity_GGLCLSRM)
        {
            // Keeps the arguments the base constructor does not take. connStringScannedData is the
            // SQLite source for question settings, roster data and the export calls used later in
            // this window.
            this.connStringScannedData = connStringScannedData;
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            this.dataunitEntity = dataunitEntity;

            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            // RESULTNAME must be replaced before the buttons below take their captions from it.
            // Otherwise the PDF button and the dialog titles would use the default result name.
            if (isDigiRakuQuestionnaire)
            {
                RESULTNAME = "アンケート結果";
            }

            this.isFrameLess = isFrameLess;

            //専用テストかどうか確認
            if (dataunitEntity.OptionDt.AsEnumerable().Where(r => (r[DataunitEntity.GetColumnName_OptionTable_ParentID()].ToString() == testID.ToString() && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isPriderenTest")).ToArray().Length != 0)
            {
                // Any matching option row is enough. The option's value is never read, so only the
                // row's presence decides this flag.
                this.isPrideren = true;
            }
            else
            {
                this.isPrideren = false;
            }

            //①行複数選択を許可
            this.dgScoringResullt.SelectionMode = DataGridSelectionMode.Extended;
            // Extended, full-row selection lets the selected-row check buttons act on several rows
            // at once through SelectedItems. It also lets changeCheckValue use SelectedIndex as a
            // row index.
            this.dgScoringResullt.SelectionUnit = DataGridSelectionUnit.FullRow;

            //②出力ボタンを配置するために高さ拡張
            this.grid1_row3.Height = new GridLength(this.grid1_row3.Height.Value + 27);

            // The license is read once here. LicenseOptions_org is then searched with a plain
            // substring test for each gated button.
            Definition.License.License license = Definition.License.License.GetLicense();

            ///ボタンをここで作成して追加
            //PDFボタン
            var buttonPDF = new Button();
            // Every button is inserted at index 0 of the panel holding btnCSV, so each later
            // insertion lands in front of the earlier ones. The panel therefore shows them in
            // reverse creation order.
            buttonPDF.Content = RESULTNAME + "PDF出力";
            buttonPDF.Click += btnOutputScoringResultPDF_Click;
            buttonPDF.Width = 100;
            buttonPDF.Height = 25;
            buttonPDF.VerticalAlignment = VerticalAlignment.Top;
            buttonPDF.HorizontalAlignment = HorizontalAlignment.Right;
            buttonPDF.Margin = new Thickness(0, 15, 5, 0);
            Grid.SetColumn(buttonPDF, 1);
            Grid.SetRow(buttonPDF, 1);
            ((StackPanel)btnCSV.Parent).Children.Insert(0, buttonPDF);

            // manaba用出力ボタン
            var buttonManaba = new Button();
            buttonManaba.Content = "manaba用出力";
            buttonManaba.Click += btnOutputScoringResultMANABA_Click;
            buttonManaba.Width = 100;
            buttonManaba.Height = 25;
            buttonManaba.VerticalAlignment = VerticalAlignment.Top;
            buttonManaba.HorizontalAlignment = HorizontalAlignment.Right;
            buttonManaba.Margin = new Thickness(0, -15, 110 - 210, 0);
            Grid.SetColumnSpan(buttonManaba, 1);
            Grid.SetColumn(buttonManaba, 1);
            Grid.SetRow(buttonManaba, 1);
            ((StackPanel)btnCSV.Parent).Children.Insert(0, buttonManaba);
            //ライセンスにオプションがない場合、またはGoogleClassroom用名簿を使用している場合は非表示にする
            if (!license.LicenseOptions_org.Contains("manaba") || (this.downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true))
            {
                // The button is collapsed when the license string lacks its option or when the
                // roster flag on downloadDataEntity_GGLCLSRM is set. The click handler stays
                // attached either way.
                buttonManaba.Visibility = Visibility.Collapsed;
            }

            // c4th用出力ボタン
            var buttonC4th = new Button();
            buttonC4th.Content = "C4th用出力";
            buttonC4th.Click += btnOutputScoringResultC4th_Click;
            buttonC4th.Width = 100;
            buttonC4th.Height = 25;
            buttonC4th.VerticalAlignment = VerticalAlignment.Top;
            buttonC4th.HorizontalAlignment = HorizontalAlignment.Right;
            buttonC4th.Margin = new Thickness(0, -15, 210 - 415, 0);
            Grid.SetColumnSpan(buttonC4th, 1);
            Grid.SetColumn(buttonC4th, 1);
            Grid.SetRow(buttonC4th, 1);
            ((StackPanel)btnCSV.Parent).Children.Insert(0, buttonC4th);
            //ライセンスにオプションがない場合、またはGoogleClassroom用名簿を使用している場合は非表示にする
            if (!license.LicenseOptions_org.Contains("c4th") || (this.downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true))
            {
                // The same rule as the first gated button, keyed on its own license substring. The
                // questionnaire branch at the end of the constructor may collapse it again.
                buttonC4th.Visibility = Visibility.Collapsed;
            }

            //③チェック操作用ボタンの追加
            StackPanel mySp2 = new StackPanel();
            // Horizontal bar for the check buttons and the grade/class group, added to grid1 in
            // row 3 across both columns and anchored bottom-left.
            mySp2.VerticalAlignment = VerticalAlignment.Bottom;
            mySp2.HorizontalAlignment = HorizontalAlignment.Left;
            mySp2.Margin = new Thickness(0);
            mySp2.Orientation = Orientation.Horizontal;
            Grid.SetColumn(mySp2, 0);
            Grid.SetColumnSpan(mySp2, 2);
            Grid.SetRow(mySp2, 3);
            this.grid1.Children.Add(mySp2);

            var buttonAllChecked = new Button();
            // Check-all and the three buttons after it route to handlers that write the output
            // flag. They use displayDt3 and displayDt4 when the absentee box is checked, and
            // displayDt and displayDt2 otherwise. Each change therefore survives a switch of the
            // radio buttons.
            buttonAllChecked.Content = "全チェック";
            buttonAllChecked.Click += this.btnAllCheck_Click;
            buttonAllChecked.Width = 96;
            buttonAllChecked.Height = 22;
            buttonAllChecked.VerticalAlignment = VerticalAlignment.Bottom;
            buttonAllChecked.Margin = new Thickness(0, 0, 5, 0);
            mySp2.Children.Add(buttonAllChecked);

            var buttonALlUnChecked = new Button();
            buttonALlUnChecked.Content = "全チェック解除";
            buttonALlUnChecked.Click += this.btnAllUnCheck_Click;
            buttonALlUnChecked.Width = 96;
            buttonALlUnChecked.Height = 22;
            buttonALlUnChecked.VerticalAlignment = VerticalAlignment.Bottom;
            buttonALlUnChecked.Margin = new Thickness(0, 0, 15, 0);
            mySp2.Children.Add(buttonALlUnChecked);

            var buttonSelectedRowChecked = new Button();
            buttonSelectedRowChecked.Content = "選択行チェック";
            buttonSelectedRowChecked.Click += this.btnSelectedRowCheck_Click;
            buttonSelectedRowChecked.Width = 112;
            buttonSelectedRowChecked.Height = 22;
            buttonSelectedRowChecked.VerticalAlignment = VerticalAlignment.Bottom;
            buttonSelectedRowChecked.Margin = new Thickness(0, 0, 5, 0);
            mySp2.Children.Add(buttonSelectedRowChecked);

            var buttonSelectedRowUnChecken = new Button();
            buttonSelectedRowUnChecken.Content = "選択行チェック解除";
            buttonSelectedRowUnChecken.Click += this.btnSelectedRowUnCheck_Click;
            buttonSelectedRowUnChecken.Width = 112;
            buttonSelectedRowUnChecken.Height = 22;
            buttonSelectedRowUnChecken.VerticalAlignment = VerticalAlignment.Bottom;
            buttonSelectedRowUnChecken.Margin = new Thickness(0, 0, 15, 0);
            mySp2.Children.Add(buttonSelectedRowUnChecken);


            // Grade/class group: a combo box with two buttons placed under it by top margin.
            // SetControle makes it visible only when SetDdlGradeClassCheck finds at least one
            // grade/class entry in the bound table or the roster.
            this.gridGradeClassCheck = new Grid();
            this.gridGradeClassCheck.VerticalAlignment = VerticalAlignment.Top;
            this.gridGradeClassCheck.Margin = new Thickness(0, 0, 10, 0);

            this.ddlGradeClassCheck = new ComboBox();
            this.ddlGradeClassCheck.Width = 197;
            this.ddlGradeClassCheck.Height = 22;
            this.ddlGradeClassCheck.HorizontalAlignment = HorizontalAlignment.Center;
            this.ddlGradeClassCheck.VerticalAlignment = VerticalAlignment.Top;
            this.ddlGradeClassCheck.Margin = new Thickness(0, 0, 0, 0);
            this.ddlGradeClassCheck.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.ddlGradeClassCheck.VerticalContentAlignment = VerticalAlignment.Center;
            this.gridGradeClassCheck.Children.Add(this.ddlGradeClassCheck);

            var btnGradeClassCheck_Check = new Button();
            btnGradeClassCheck_Check.Content = "チェック";
            btnGradeClassCheck_Check.Click += this.btnGradeClassCheck_Click;
            btnGradeClassCheck_Check.Width = 96;
            btnGradeClassCheck_Check.Height = 22;
            btnGradeClassCheck_Check.HorizontalAlignment = HorizontalAlignment.Left;
            btnGradeClassCheck_Check.VerticalAlignment = VerticalAlignment.Top;
            // A top margin of 22 + 5 = 27 puts this button just below the 22-high combo box. The
            // uncheck button below also gets a left margin of 96 + 5 = 101 so that it sits beside
            // this one.
            btnGradeClassCheck_Check.Margin = new Thickness(0, this.ddlGradeClassCheck.Height + 5, 0, 0);
            this.gridGradeClassCheck.Children.Add(btnGradeClassCheck_Check);

            var btnGradeClassCheck_UnCheck = new Button();
            btnGradeClassCheck_UnCheck.Content = "チェック解除";
            btnGradeClassCheck_UnCheck.Click += this.btnGradeClassUnCheck_Click;
            btnGradeClassCheck_UnCheck.Width = 96;
            btnGradeClassCheck_UnCheck.Height = 22;
            btnGradeClassCheck_UnCheck.HorizontalAlignment = HorizontalAlignment.Left;
            btnGradeClassCheck_UnCheck.VerticalAlignment = VerticalAlignment.Top;
            btnGradeClassCheck_UnCheck.Margin = new Thickness(btnGradeClassCheck_Check.Width + 5, this.ddlGradeClassCheck.Height + 5, 0, 0);
            this.gridGradeClassCheck.Children.Add(btnGradeClassCheck_UnCheck);

            mySp2.Children.Add(this.gridGradeClassCheck);


            //④出力形式選択の追加

            GroupBox outputChoice = new GroupBox();
            // Output/display group box placed in grid row 1, spanning both columns. It holds the
            // score and answer/result radios and the absentee box in one horizontal panel.
            Grid.SetRow(outputChoice, 1);
            Grid.SetColumnSpan(outputChoice, 2);
            outputChoice.HorizontalAlignment = HorizontalAlignment.Left;
            outputChoice.Margin = new Thickness(200, -23, 0, 0);
            outputChoice.Width = 260;
            outputChoice.Header = "出力・表示";
            grid1.Children.Add(outputChoice);
            StackPanel outputChoicePanel = new StackPanel();
            outputChoicePanel.HorizontalAlignment = HorizontalAlignment.Left;
            outputChoicePanel.Margin = new Thickness(0);
            outputChoicePanel.Orientation = Orientation.Horizontal;
            outputChoice.Content = outputChoicePanel;

            //出力形式選択のラジオボタン1
            bool isOutputScore = bool.Parse(ConfigControler.GetUserConfigValue("IsOutputScore_Scoring", "false"));
            rbtnOutputScore = new RadioButton();
            rbtnOutputScore.Content = "得点";
            rbtnOutputScore.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rbtnOutputScore.Margin = new Thickness(5, -14, 5, 5);
            //出力形式設定を得点に選択されるように
            rbtnOutputScore.IsChecked = isOutputScore;
            // The Checked handler is attached after IsChecked is set, so the initial value does
            // not raise it. The handler also returns early until the window has loaded.
            rbtnOutputScore.Checked += Rbtn1_Checked;
            outputChoicePanel.Children.Add(rbtnOutputScore);

            //出力形式選択のラジオボタン2
            rbtnOutputValue = new RadioButton();
            rbtnOutputValue.Content = "解答・採点結果";
            rbtnOutputValue.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rbtnOutputValue.Margin = new Thickness(40, -14, 5, 5);
            //出力形式設定を解答や採点結果に選択されるように
            if (isOutputScore)
            {
                // isWhereOutput mirrors the radio choice: false is the score view, true the
                // answer/result view. cmbSort_SelectionChanged reads it to decide which re-sorted
                // table to bind.
                rbtnOutputValue.IsChecked = false;
                //初期値を別途に設定
                this.isWhereOutput = false;
            }
            else
            {
                rbtnOutputValue.IsChecked = true;
                //初期値を別途に設定
                this.isWhereOutput = true;
            }
            rbtnOutputValue.Checked += Rbtn2_Checked;
            outputChoicePanel.Children.Add(rbtnOutputValue);

            //出力形式選択のチェックボックス
            this.cbxAttendant = new CheckBox();
            this.cbxAttendant.Content = "欠席者";
            this.cbxAttendant.Width = 60;
            this.cbxAttendant.Margin = new Thickness(-317, 25, 5, 0);
            // The absentee toggle is live only for the two listed application names. Otherwise it
            // stays unchecked and hidden, with no handlers attached.
            if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                // Questionnaire mode always starts with absentees off. Other modes restore
                // IsCheckedAttendance_Scoring, which Window_Closing saves. The handlers are
                // attached after the value is set, so restoring it does not fire them.
                if (isDigiRakuQuestionnaire == true)
                {
                    cbxAttendant.IsChecked = false;
                }
                else
                {
                    cbxAttendant.IsChecked = bool.Parse(ConfigControler.GetUserConfigValue("IsCheckedAttendance_Scoring", "false"));
                }
                cbxAttendant.Checked += CbxAttendant_Checked;
                cbxAttendant.Unchecked += CbxAttendant_Unchecked;
            }
            else
            {
                this.cbxAttendant.IsChecked = false;
                this.cbxAttendant.Visibility = Visibility.Collapsed;
            }
            outputChoicePanel.Children.Add(this.cbxAttendant);

            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;

            // Questionnaire mode collapses every added output control and sets DISABLED_ROWS_COUNT
            // to 0, so Window_Loaded treats every row as data. A combined test only hides the PDF
            // button and the first gated button with Hidden, which keeps their layout space in the
            // panel.
            if (this.isDigiRakuQuestionnaire == true)
            {
                Title = RESULTNAME;
                outputChoice.Visibility = Visibility.Collapsed;
                buttonPDF.Visibility = Visibility.Collapsed;
                buttonManaba.Visibility = Visibility.Collapsed;
                buttonC4th.Visibility = Visibility.Collapsed;
                DISABLED_ROWS_COUNT = 0;
            }
            else if(isCombineTest == true)
            {
                buttonPDF.Visibility = Visibility.Hidden;
                buttonManaba.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 画面がロード時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The base load runs first. Everything below reshapes displayDt and displayDt3 as they
            // stand after it, so this call must stay at the top.
            base.Window_Loaded(sender, e);


            //出力カラムを表示用とそうでないものの両方のデータセットに追加
            DataColumn dc = new DataColumn(CHECKBOX_COLUMNNAME, typeof(Boolean));
            // The column is added and then moved to ordinal 0, so it becomes the first grid
            // column. dgScoringResullt_BeginningEdit tests for column index 0 when it allows
            // editing of the flag.
            this.displayDt.Columns.Add(dc);
            //追加位置を先頭位置に指定
            dc.SetOrdinal(0);

            //出力チェックの初期値設定
            foreach (DataRow dr in displayDt.Rows)
            {
                // Rows before DISABLED_ROWS_COUNT start unchecked and the rest checked. With the
                // default 2, rows 0 and 1 get false and every later row true; in questionnaire
                // mode (0) every row starts checked.
                if (displayDt.Rows.IndexOf(dr) < DISABLED_ROWS_COUNT)
                {
                    dr[CHECKBOX_COLUMNNAME] = false;
                }
                else
                {
                    dr[CHECKBOX_COLUMNNAME] = true;
                }
            }

            // 出力カラムを表示用とそうでないものの両方のデータセットに追加
            DataColumn dc2 = new DataColumn(CHECKBOX_COLUMNNAME, typeof(Boolean));
            // The same column, set up the same way, for displayDt3. displayDt4 is copied from
            // displayDt3 later, so it inherits the column and its initial values.
            this.displayDt3.Columns.Add(dc2);

            // 追加位置を先頭位置に指定
            dc2.SetOrdinal(0);

            // 出力チェックの初期値設定
            foreach (DataRow dr in displayDt3.Rows)
            {
                if (displayDt3.Rows.IndexOf(dr) < DISABLED_ROWS_COUNT)
                {
                    dr[CHECKBOX_COLUMNNAME] = false;
                }
                else
                {
                    dr[CHECKBOX_COLUMNNAME] = true;
                }
            }

            //読み込んだデジらく採点データ所属シートがアンケート用かどうか判定し、答案・配点データを除く処理
            if (this.isDigiRakuQuestionnaire)
            {
                // i advances only when a row is kept, because RemoveAt shifts the next row into
                // position i. For flags true, false, true: row 0 goes, i stays 0, the false row is
                // kept and i becomes 1, the last row goes, and one row is left.
                for (int i = 0; i < displayDt.Rows.Count; )
                {
                    if (Convert.ToBoolean(displayDt.Rows[i]["isAnswerOrAllocation"]))
                    {
                        displayDt.Rows.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                // Questionnaire results carry no score column, so 得点 is removed from both tables.
                // DataColumnCollection.Remove throws if the table lacks that column.
                displayDt.Columns.Remove("得点");

                for (int i = 0; i < displayDt3.Rows.Count; )
                {
                    if (Convert.ToBoolean(displayDt3.Rows[i]["isAnswerOrAllocation"]))
                    {
                        displayDt3.Rows.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                displayDt3.Columns.Remove("得点");
            }

            // Rebuilding displayDt through a DataView yields a new table object, which is what the
            // grid binds to next. References to the old displayDt object no longer see later
            // changes.
            DataView myDataView = new DataView(displayDt);
            this.displayDt = myDataView.ToTable();

            this.dgScoringResullt.DataContext = this.displayDt;

            //デジタル採点用の採点ロジック
            //カテゴリ配点を少数で保持する方には対応していない
            QuestionSettingEntity entity = new QuestionSettingEntity(this.connStringScannedData, this.testID, this.sheetInfoEntity, this.sheetType, Core.BaseDAO.DBType.SQLite);
            // The question list drives the scoring loop. settingDt supplies each question's
            // scoring type and allocation text, looked up by question name.
            List<string> questionNamelist = entity.GetQuestionNamelist();
            DataTable settingDt = entity.DisplayQuestionSettingDt;

            // displayDt2 is copied before any score is written, so it keeps each answer cell's
            // text. Only the judge-by-user branch rewrites it, and only in that question's column.
            this.displayDt2 = this.displayDt.Copy();
            // Remembers the scoring type of the last question handled by the classified and
            // related branches. The repeat case reads it, so question order in questionNamelist
            // matters.
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingEntity.ScoringTypeEnum.none;

            foreach (string questionName in questionNamelist)
            {
                // Questions without a matching column in displayDt are skipped entirely. They
                // neither change any cell nor update scoringType.
                if (this.displayDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                {
                    // The loop expects every listed question to have a setting row. The row is
                    // used without a null check on the next line.
                    DataRow questionSettingEntityRow = settingDt.AsEnumerable().FirstOrDefault(r => r.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_QuestionName()) == questionName);

                    // The stored type is parsed from text as Int64 and cast to the enum. A value
                    // not named in the switch leaves the column as it was and does not update
                    // scoringType.
                    QuestionSettingEntity.ScoringTypeEnum scoringType2 = (QuestionSettingEntity.ScoringTypeEnum)(int)Int64.Parse(questionSettingEntityRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                    switch (scoringType2)
                    {
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                            {
                                // The allocation is the first comma-separated entry of the score
                                // text. For "5,3" the correct mark is worth 5 points.
                                decimal pointAllocation = decimal.Parse(questionSettingEntityRow.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_Score()).Split(',').DefaultIfEmpty("0").First());

                                string symbolWhenCorrect = "○";
                                string symbolWhenPartialCorrect = "△";
                                string symbolWhenIncorrect = "×";

                                // Scoring starts at DISABLED_ROWS_COUNT, so the leading rows keep
                                // their text. A null from CreateCellValueToScore, meaning no
                                // symbol was found, blanks the cell instead of leaving the raw
                                // answer.
                                for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                {
                                    DataRow myDr = this.displayDt.Rows[i];
                                    decimal? scoreWhenCell = CreateCellValueToScore(myDr.Field<string>(questionName), pointAllocation, symbolWhenCorrect, symbolWhenPartialCorrect, symbolWhenIncorrect);
                                    if (scoreWhenCell == null)
                                    {
                                        myDr.SetField<string>(questionName, "");
                                    }
                                    else
                                    {
                                        myDr.SetField<string>(questionName, scoreWhenCell.ToString());
                                    }
                                }

                                // The display copy gets formatted answer text from
                                // ScoringCriteriaIF.CreateDisplayCellValue, not points. The
                                // answer/result view therefore shows judgements while displayDt
                                // shows scores in the same column.
                                if (this.displayDt2.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                                {
                                    for (int i = DISABLED_ROWS_COUNT; i < this.displayDt2.Rows.Count; i++)
                                    {
                                        DataRow myDr = this.displayDt2.Rows[i];
                                        string s = ScoringCriteriaIF.CreateDisplayCellValue(myDr.Field<string>(questionName));
                                        myDr.SetField<string>(questionName, s);
                                    }
                                }
                                break;
                            }

                        case QuestionSettingEntity.ScoringTypeEnum.group:
                            {
                                // A group question is scored from several columns. The DataSet
                                // whose 設問名 table starts with this question's name is chosen; with
                                // several matches the last one wins, because the loop does not
                                // stop. Each name in that table then supplies one cell value, in
                                // table order.
                                List<DataSet> questionSettingDsList = new QuestionSettingDsListGetter().GetQuestionSettingDsList(settingDt, entity.GetQuestionCategoryNameList());
                                DataSet scoreCalcEntity = null;
                                foreach (DataSet ds in questionSettingDsList)
                                {
                                    DataTable dtName = ds.Tables["設問名"];
                                    if (dtName.Rows.Count > 0 && questionName == dtName.Rows[0][0].ToString())
                                    {
                                        scoreCalcEntity = ds;
                                    }
                                }
                                for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                {
                                    DataRow dr = this.displayDt.Rows[i];
                                    // Without a matching DataSet every data row of the column is
                                    // blanked, so the score view never shows unscored answer text
                                    // for this question.
                                    if (scoreCalcEntity == null)
                                    {
                                        dr.SetField<string>(questionName, "");
                                    }
                                    else
                                    {
                                        List<string> cellvalueList = new List<string>();
                                        foreach (DataRow myDr in ((DataSet)scoreCalcEntity).Tables["設問名"].Rows)
                                        {
                                            cellvalueList.Add(dr[myDr[0].ToString()].ToString());
                                        }
                                        // IGetScoreFactory picks a scorer from the DataSet's
                                        // contents. A null score blanks the cell; otherwise the
                                        // decimal's text is stored, so the column holds numbers as
                                        // strings.
                                        decimal? score = IGetScoreFactory.CreateIGetScore((DataSet)scoreCalcEntity).GetScore((DataSet)scoreCalcEntity, cellvalueList);
                                        if (score == null)
                                        {
                                            dr.SetField<string>(questionName, "");
                                        }
                                        else
                                        {
                                            dr.SetField<string>(questionName, score.ToString());
                                        }
                                    }
                                }
                                // Recording the type lets a following repeat question decide
                                // whether to reuse the ABC/partial-match scoring. After a group
                                // question it blanks instead.
                                scoringType = scoringType2;
                                break;
                            }

                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                            {
                                // Unlike the group case, a DataSet matches when this name appears
                                // in any row of its 設問名 table, and the last match wins. Only this
                                // question's own cell is passed to the scorer.
                                List<DataSet> questionSettingDsList = new QuestionSettingDsListGetter().GetQuestionSettingDsList(settingDt, entity.GetQuestionCategoryNameList());
                                DataSet scoreCalcEntity = null;
                                foreach (DataSet ds in questionSettingDsList)
                                {
                                    DataTable dtName = ds.Tables["設問名"];
                                    if (dtName.Rows.Count > 0)
                                    {
                                        foreach (DataRow myDr in dtName.Rows)
                                        {
                                            if (questionName == myDr[0].ToString())
                                            {
                                                scoreCalcEntity = ds;
                                            }
                                        }
                                    }
                                }
                                for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                {
                                    DataRow dr = this.displayDt.Rows[i];
                                    if (scoreCalcEntity == null)
                                    {
                                        dr.SetField<string>(questionName, "");
                                    }
                                    else
                                    {
                                        List<string> cellvalueList = new List<string>();
                                        cellvalueList.Add(dr[questionName].ToString());
                                        decimal? score = IGetScoreFactory.CreateIGetScore((DataSet)scoreCalcEntity).GetScore((DataSet)scoreCalcEntity, cellvalueList);
                                        if (score == null)
                                        {
                                            dr.SetField<string>(questionName, "");
                                        }
                                        else
                                        {
                                            dr.SetField<string>(questionName, score.ToString());
                                        }
                                    }
                                }
                                scoringType = scoringType2;
                                break;
                            }

                        case QuestionSettingEntity.ScoringTypeEnum.none:
                        case QuestionSettingEntity.ScoringTypeEnum.Skip:
                            {
                                // None and Skip questions are blanked in every data row. Recording
                                // their type makes a following repeat question blank too.
                                for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                {
                                    DataRow dr = this.displayDt.Rows[i];
                                    dr.SetField<string>(questionName, "");
                                }
                                scoringType = scoringType2;
                                break;
                            }
                        // A repeat question is scored like the ABC/partial-match case only when
                        // the last recorded type is one of those two; otherwise it is blanked. For
                        // example, ABC then repeat gives the repeat a score, and group then repeat
                        // blanks it. Judge-by-user and repeat never update scoringType, so a run
                        // of repeats follows the last earlier recorded type.
                        case QuestionSettingEntity.ScoringTypeEnum.repeat:
                            {
                                //採点結果と同じような最小押しバッグ得点を表示するための処理
                                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring
                                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial)
                                {
                                    List<DataSet> questionSettingDsList = new QuestionSettingDsListGetter().GetQuestionSettingDsList(settingDt, entity.GetQuestionCategoryNameList());
                                    DataSet scoreCalcEntity = null;
                                    foreach (DataSet ds in questionSettingDsList)
                                    {
                                        DataTable dtName = ds.Tables["設問名"];
                                        if (dtName.Rows.Count > 0)
                                        {
                                            foreach (DataRow myDr in dtName.Rows)
                                            {
                                                if (questionName == myDr[0].ToString())
                                                {
                                                    scoreCalcEntity = ds;
                                                }
                                            }
                                        }
                                    }
                                    for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                    {
                                        DataRow dr = this.displayDt.Rows[i];
                                        if (scoreCalcEntity == null)
                                        {
                                            dr.SetField<string>(questionName, "");
                                        }
                                        else
                                        {
                                            List<string> cellvalueList = new List<string>();
                                            cellvalueList.Add(dr[questionName].ToString());
                                            decimal? score = IGetScoreFactory.CreateIGetScore((DataSet)scoreCalcEntity).GetScore((DataSet)scoreCalcEntity, cellvalueList);
                                            if (score == null)
                                            {
                                                dr.SetField<string>(questionName, "");
                                            }
                                            else
                                            {
                                                dr.SetField<string>(questionName, score.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The fallback clears the repeat column in every data row,
                                    // matching how none and Skip questions appear.
                                    for (int i = DISABLED_ROWS_COUNT; i < this.displayDt.Rows.Count; i++)
                                    {
                                        this.displayDt.Rows[i].SetField<string>(questionName, "");
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            //表示対象に得点列を追加
            this.dgScoringResullt.DataContext = this.displayDt;

            // displayDt4 is copied from displayDt3 before displayDt3 is refreshed below. Both
            // start with the same row order and count, so the same index i addresses matching rows
            // in each.
            this.displayDt4 = this.displayDt3.Copy();
            // Attendance rows are matched to scored rows by roster key: the per-user ID column
            // when the roster flag on downloadDataEntity_GGLCLSRM is set, otherwise NAMELISTID. A
            // key is copied only when it occurs exactly once in displayDt. Missing or duplicated
            // keys leave the attendance row unchanged.
            if (this.downloadDataEntity_GGLCLSRM != null && this.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true)
            {
                // Copying starts at row 2 and column 1. The first two rows and column 0, the
                // output flag, keep their own values, so a row's check state is not overwritten by
                // the scored table's.
                for (int i = 2; i < displayDt3.Rows.Count; i++)
                {
                    DataRow dr = displayDt3.Rows[i];
                    DataRow dr2 = displayDt4.Rows[i];
                    String namelistID = dr["userID_GoogleClassroom"].ToString();
                    if (displayDt.AsEnumerable().Where(x => x["userID_GoogleClassroom"].ToString() == namelistID.ToString()).Select(x => x).Count() == 1)
                    {
                        DataTable dt2 = displayDt.AsEnumerable().Where(x => x["userID_GoogleClassroom"].ToString() == namelistID.ToString()).CopyToDataTable();
                        for (int j = 1; j < dr.Table.Columns.Count; j++)
                        {
                            // Values are copied by column position. displayDt3 and displayDt4 must
                            // therefore share the column layout of displayDt and displayDt2,
                            // including the flag at ordinal 0.
                            dr[j] = dt2.Rows[0][j];
                        }
                        DataTable dt3 = displayDt2.AsEnumerable().Where(x => x["userID_GoogleClassroom"].ToString() == namelistID.ToString()).CopyToDataTable();
                        for (int j = 1; j < dr2.Table.Columns.Count; j++)
                        {
                            dr2[j] = dt3.Rows[0][j];
                        }
                    }
                }
            }
            else
            {
                for (int i = 2; i < displayDt3.Rows.Count; i++)
                {
                    DataRow dr = displayDt3.Rows[i];
                    DataRow dr2 = displayDt4.Rows[i];
                    // NAMELISTID is parsed as Int64 and compared with displayDt as text. A value
                    // that is not a whole number throws here and stops the load.
                    Int64 namelistID = Int64.Parse(dr["NAMELISTID"].ToString());
                    if (displayDt.AsEnumerable().Where(x => x["NAMELISTID"].ToString() == namelistID.ToString()).Select(x => x).Count() == 1)
                    {
                        DataTable dt2 = displayDt.AsEnumerable().Where(x => x["NAMELISTID"].ToString() == namelistID.ToString()).CopyToDataTable();
                        for (int j = 1; j < dr.Table.Columns.Count; j++)
                        {
                            dr[j] = dt2.Rows[0][j];
                        }
                        DataTable dt3 = displayDt2.AsEnumerable().Where(x => x["NAMELISTID"].ToString() == namelistID.ToString()).CopyToDataTable();
                        for (int j = 1; j < dr2.Table.Columns.Count; j++)
                        {
                            dr2[j] = dt3.Rows[0][j];
                        }
                    }
                }
            }

            //初回起動時の出力形式の情報を利用して
            //データソートの設定、使用するデータセットを選択
            this.SetControle();
        }

        /// <summary>
        /// 出力形式選択の情報を利用して
        /// データソートの設定、使用するデータセットを選択
        /// </summary>
        private void SetControle()
        {

            // Chooses among four tables from two switches. Absentees on fixes the sort at index 2
            // and locks the sort box. Absentees off restores the saved sort index. For example,
            // absentees off with answer/result chosen binds displayDt2, and absentees on with
            // scores chosen binds displayDt3.
            var dt = new DataTable();
            if (cbxAttendant.IsChecked == true)
            {
                this.cmbSort.SelectedIndex = 2;
                this.cmbSort.IsEnabled = false;
                if (this.rbtnOutputScore.IsChecked == true)
                {
                    dt = this.displayDt3;
                }
                else
                {
                    dt = this.displayDt4;
                }

            }
            else
            {
                // Int32.Parse of the ScoringSortOrderType setting that Window_Closing writes back
                // on close. It defaults to 0, the sheet-order sort.
                this.cmbSort.SelectedIndex = Int32.Parse(ConfigControler.GetUserConfigValue("ScoringSortOrderType", "0"));
                if (this.rbtnOutputScore.IsChecked == true)
                {
                    dt = this.displayDt;
                }
                else
                {
                    dt = this.displayDt2;
                }
            }

            //使用するデータセットを選択
            this.dgScoringResullt.DataContext = dt;

            //クラス・学年でチェック機能の表示/非表示
            if (this.SetDdlGradeClassCheck(dt))
            {
                // The grade/class controls appear only when the chosen table, together with the
                // roster, yields at least one entry. The combo box is rebuilt from dt on every
                // call.
                this.gridGradeClassCheck.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridGradeClassCheck.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ウィンドウが閉じられたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //処理中は閉じられないようにする
            if (!this.IsEnabled)
            {
                // A disabled window means an export is in progress, because EnableWindow clears
                // IsEnabled, so closing is refused. The settings below are saved even when the
                // close is cancelled.
                e.Cancel = true;
            }
            // Saves the radio state, the sort index and the absentee state that the constructor
            // and SetControle read on the next opening. The bool? values are written as
            // "True"/"False", which bool.Parse reads back.
            ConfigControler.SetUserConfigValue("IsOutputScore_Scoring", this.rbtnOutputScore.IsChecked.ToString());
            //ソート設定
            ConfigControler.SetUserConfigValue("ScoringSortOrderType", this.cmbSort.SelectedIndex.ToString());
            //欠席者判定を表示及び記録する
            ConfigControler.SetUserConfigValue("IsCheckedAttendance_Scoring", this.cbxAttendant.IsChecked.ToString());
        }

        /// <summary>
        /// Turns one judged cell into points. Text from the first '[' on is dropped, then symbols
        /// are tested in the order correct, incorrect, partial. With an allocation of 5: "○" gives
        /// 5, "×" gives 0, "△2.5" gives 2.5, and "" gives null. A cell holding both the correct and
        /// partial symbols counts as correct. cellValue must not be null.
        /// </summary>
        public static decimal? CreateCellValueToScore(string cellValue, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect)
        {
            if (cellValue.Contains('['))
            {
                cellValue = cellValue.Substring(0, cellValue.IndexOf('['));
            }
            if (cellValue.Contains(symbolCorrect))
            {
                return allocationCorrect;
            }
            else if (cellValue.Contains(symbolIncorrect))
            {
                return 0;
            }
            else if (cellValue.Contains(symbolPartial))
            {
                // The partial score is the number written with the symbol. Any other text left
                // after the symbol is removed makes Decimal.Parse throw.
                return Decimal.Parse(cellValue.Replace(symbolPartial, ""));
            }
            return null;
        }


        /// <summary>
        /// ソートコンボボックスの選択が変更されたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void cmbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // displayDt2 is null until Window_Loaded copies it, so a sort change that arrives
            // earlier creates it from displayDt. That keeps the two-table re-sort below from
            // failing.
            if(this.displayDt2 == null)
            {
                this.displayDt2 = this.displayDt.Copy();
            }

            // Both score-side tables are re-sorted with the same key, so they stay row-aligned for
            // changeCheckValue and the selected-row buttons. The attendance tables are not
            // re-sorted here. resetAnswerOrAllocationRow then runs once for each flag value.
            this.displayDt = this.sortSelection(this.displayDt);
            this.displayDt2 = this.sortSelection(this.displayDt2);
            this.resetAnswerOrAllocationRow(false);
            this.resetAnswerOrAllocationRow(true);

            // isWhereOutput picks the bound table, so this handler binds only displayDt or
            // displayDt2 and never an attendance table.
            if (this.isWhereOutput == false)
            {

                this.dgScoringResullt.DataContext = this.displayDt;
            }
            else
            {

                this.dgScoringResullt.DataContext = this.displayDt2;
            }

        }
        /// <summary>
        /// Returns a new sorted table built through a DataView and leaves the input table as it
        /// was. Index 0 sorts by sheetOrderNumber, 1 by every propertyKeyNameList column in order,
        /// and 2 by NAMELISTID. Any other index leaves Sort empty, so the current order is kept.
        /// </summary>
        private DataTable sortSelection(DataTable dt)
        {
            var dw = new DataView(dt);
            //選択されたソート順で並べ替え
            switch (this.cmbSort.SelectedIndex)
            {
                case 0:
                    //番号ソートの場合はシート規定順に並べ替え
                    dw.Sort = "[sheetOrderNumber]";
                    break;
                case 1:
                    // The keys are joined as a DataView sort string. For the keys A and B, the
                    // sort becomes "[A],[B]". An empty key list gives an empty sort, which keeps
                    // the current order.
                    string orderbyString = "";
                    //名簿属性項目ソートの場合は名簿属性キー項目の順にソート
                    foreach (var settings in this.propertyKeyNameList)
                    {
                        if (orderbyString.Length > 0)
                            orderbyString += ",";
                        orderbyString += "[" + settings + "]";
                    }
                    dw.Sort = orderbyString;
                    break;
                case 2:
                    //本人認証用IDソートの場合はその番号順に並べ替え
                    dw.Sort = "[NAMELISTID]";
                    break;
            }
            dt = dw.ToTable();
            return dt;
        }

        /// <summary>
        /// セルの編集を開始するときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // After the base decision, the flag column (index 0) is editable for rows at or beyond
            // DISABLED_ROWS_COUNT. For every other cell, the base decision stands.
            base.dgScoringResullt_BeginningEdit(sender, e);

            // 出力有無欄の2行目（合格点）と3行目（満点）は変更不可
            if (this.dgScoringResullt.Columns.IndexOf(e.Column) == 0 &&
                this.dgScoringResullt.ItemContainerGenerator.IndexFromContainer(e.Row) >= DISABLED_ROWS_COUNT)
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// セルの選択が変更された（イベント時）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void dgScoringResullt_CurrentCellChanged(object sender, EventArgs e)
        {
            // A failure while syncing the check value is logged to a Log folder under
            // RootSaveDirectoryPath, or under the desktop when that folder is missing, and shown
            // in an error window instead of propagating. The export handlers log their failures
            // the same way.
            try
            {
                this.changeCheckValue();
            }
            catch (Exception ex)
            {//エラーの場合
                String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                {
                    outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                OutputException.OutputExceptionFile(ex, outputDirectoryForException, true);
                Core.Forms.ErrorMessageWindow.Show(this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                    "セルの選択に失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        /// 選択された行のチェックの値を両方のデータセットに反映させる
        /// </summary>
        private void changeCheckValue()
        {
            // Copies the selected row's flag into both tables of the active pair by position.
            // SelectedIndex is used directly as a row index, so the grid must list rows in the
            // tables' order. With absentees on, both displayDt3 and displayDt4 are written
            // whichever of them is bound.
            if (this.dgScoringResullt.SelectedItem != null)
            {

                if (this.cbxAttendant.IsChecked == true)
                {
                    int num = this.dgScoringResullt.SelectedIndex;
                    Boolean value = (bool)((DataRowView)this.dgScoringResullt.SelectedItem).Row[CHECKBOX_COLUMNNAME];
                    //変更する
                    this.displayDt3.Rows[num][CHECKBOX_COLUMNNAME] = value;
                    this.displayDt4.Rows[num][CHECKBOX_COLUMNNAME] = value;
                }
                else
                {
                    int num = this.dgScoringResullt.SelectedIndex;
                    Boolean value = (Boolean)((DataRowView)this.dgScoringResullt.SelectedItem).Row[CHECKBOX_COLUMNNAME];
                    //変更する
                    this.displayDt.Rows[num][CHECKBOX_COLUMNNAME] = value;
                    this.displayDt2.Rows[num][CHECKBOX_COLUMNNAME] = value;
                }
            }
        }

        /// <summary>
        /// 出力ボタンがクリックされたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOutputScoringResultPDF_Click(object sender, RoutedEventArgs e)
        {
            //全行排除の場合こちらでも弾く
            if (ExistSelectedRow() == true)
            {
                // With absentees on, a trial copy of displayDt3 drops unchecked rows and rows with
                // an empty sheetOrderNumber, scanning from the end down to row 2 so removals do
                // not shift rows still to visit. Fewer than 3 rows left means only the leading
                // rows remain. The exported rows are rebuilt later by
                // GetWithoutNotCheckedRowTable.
                if (this.cbxAttendant.IsChecked == true)
                {
                    DataTable dt = this.displayDt3.Copy();
                    for (int i = dt.Rows.Count - 1; i >= 2; i--)
                    {
                        DataRow dr = dt.Rows[i];
                        if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                        {
                            dt.Rows.Remove(dr);
                        }
                        else if (dr["sheetOrderNumber"].ToString() == "")
                        {
                            dt.Rows.Remove(dr);
                        }
                    }
                    if (dt.Rows.Count < 3)
                    {
                        MessageBox.Show("出力対象が見つかりません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                //ここでコントロールを全制御
                this.EnableWindow();

                //出力設定ファイルのパス
                string customSetXmlFileFullPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "choiceOutPutsetting.xml");

                //解答欄表示判別
                bool visibleMarkZone = false;
                //採点結果欄表示判別
                bool visibleScoringResultZone = false;
                // The answer and scoring-result areas are offered in the dialog as soon as any
                // page of the sheet has a category score area. The loop stops at the first such
                // page; with none, both stay false.
                long sheetID = this.sheetInfoEntity.GetSheet(this.sheetType).Field<long>("ID");

                //ページオブジェクトを取り出す
                foreach (DataRow sheetPageDr in this.sheetInfoEntity.GetSheetPages((int)sheetID))
                {
                    //採点領域オブジェクトを取り出す
                    DataRow[] categoryScoreArea = this.sheetInfoEntity.GetCategoryScoreArea(Convert.ToInt32(sheetPageDr["ID"]));
                    if (categoryScoreArea != null && categoryScoreArea.Any())
                    {
                        visibleMarkZone = true;
                        visibleScoringResultZone = true;
                        break;
                    }
                }

                // The dialog gets the absentee state, the settings file path, the two visibility
                // flags and the sheet mode flags. Its option methods are read back only when it
                // returns true.
                OutputPdfWindowForDigitalScoring myOutputPdfWindowForDigitalScoring = new OutputPdfWindowForDigitalScoring(cbxAttendant.IsChecked.Value, customSetXmlFileFullPath, visibleMarkZone, visibleScoringResultZone, isPrideren, isFrameLess);

                myOutputPdfWindowForDigitalScoring.Icon = this.Icon;
                myOutputPdfWindowForDigitalScoring.Owner = this;
                bool? result = myOutputPdfWindowForDigitalScoring.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        IsCheckedOutputCategoryScore = myOutputPdfWindowForDigitalScoring.IsCheckedOutputCategoryScore();
                        IsCheckedOutoutScoringResultBinarization = myOutputPdfWindowForDigitalScoring.IsCheckedOutputScoringResultBinarization();
                        IsCheckedOutputTotalScoringFrameOutput = myOutputPdfWindowForDigitalScoring.IsCheckedOutputTotalScoringFrameOutput();
                        IsCheckedOutputCategoryScoringFrameOutput = myOutputPdfWindowForDigitalScoring.IsCheckedOutputCategoryScoringFrameOutput();

                        //専用テスト出力時のオプションを指定
                        if (this.isPrideren)
                        {
                            this.IsCheckedOutputCategoryScore = true;
                        }
                        // The dialog's choice selects one merged file or one file per person. Any
                        // other option value exports nothing.
                        switch (myOutputPdfWindowForDigitalScoring.OutputOption)
                        {
                            case OutputPdfWindowForDigitalScoring.OutputOptionEnum.一つのファイルに結合:
                                OutputPDF_一つのファイルに結合();
                                break;
                            case OutputPdfWindowForDigitalScoring.OutputOptionEnum.一人分毎に一ファイル:
                                OutputPDF_一人分毎に一ファイル();
                                break;
                        }
                    }
                    catch (PathTooLongException myE)
                    {//フルパスが長すぎる場合

                        String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                        {
                            outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                        OutputException.OutputExceptionFile(myE, outputDirectoryForException, true);
                        MessageBox.Show("指定されたパス、ファイル名、またはその両方が長すぎます。完全限定型名は 260 文字未満で指定し、ディレクトリ名は 248 未満で指定してください。\r\n名簿に登録されている氏名が長い場合、260文字以上になる場合があります。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                    catch (Exception ex)
                    {//エラーの場合

                        String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                        {
                            outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                        OutputException.OutputExceptionFile(ex, outputDirectoryForException, true);
                        Core.Forms.ErrorMessageWindow.Show(this,
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            RESULTNAME + "PDF出力に失敗しました。",
                            ex.ToString());
                    }
                }
                // Runs after success, failure or a cancelled dialog. It is not reached when the
                // no-target check returned early, and that check also returns before EnableWindow
                // has locked anything.
                this.reEnableWindow();
            }
            else
            {
                MessageBox.Show("出力するデータが選択されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        /// <summary>
        /// 出力ボタンがクリックされたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOutputScoringResultMANABA_Click(object sender, RoutedEventArgs e)
        {
            // EnableWindow is the first step, and every later exit, including the early returns,
            // passes through finally. The window is therefore unlocked on all paths.
            try
            {
                //ここでコントロールを全制御
                this.EnableWindow();
                //出力対象の行があるか確認
                if (ExistSelectedRow() == true)
                {
                    DataTable dt = new DataTable();
                    if (this.cbxAttendant.IsChecked == true)
                    {
                        dt = displayDt3.Copy();
                    }
                    else
                    {
                        dt = displayDt.Copy();
                    }
                    // Only unchecked data rows are dropped here. Rows with an empty
                    // sheetOrderNumber stay, unlike the PDF path, and this filtered copy is
                    // exactly what gets exported.
                    for (int i = dt.Rows.Count - 1; i >= 2; i--)
                    {
                        DataRow dr = dt.Rows[i];
                        if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                        {
                            dt.Rows.Remove(dr);
                        }
                    }
                    if (dt.Rows.Count < 3)
                    {
                        MessageBox.Show("出力対象が見つかりません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    //出力設定ファイルのパス
                    string customSetXmlFileFullPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "choiceOutPutsetting.xml");

                    //解答欄表示判別
                    bool visibleMarkZone = false;
                    //採点結果欄表示判別
                    bool visibleScoringResultZone = false;
                    long sheetID = this.sheetInfoEntity.GetSheet(this.sheetType).Field<long>("ID");

                    //ページオブジェクトを取り出す
                    foreach (DataRow sheetPageDr in this.sheetInfoEntity.GetSheetPages((int)sheetID))
                    {
                        //採点領域オブジェクトを取り出す
                        DataRow[] categoryScoreArea = this.sheetInfoEntity.GetCategoryScoreArea(Convert.ToInt32(sheetPageDr["ID"]));
                        if (categoryScoreArea != null && categoryScoreArea.Any())
                        {
                            visibleMarkZone = true;
                            visibleScoringResultZone = true;
                            break;
                        }
                    }

                    // Built with the same settings path and visibility flags as the PDF dialog.
                    // Only its first two option methods are read back after it returns true.
                    OutputManabaWindowForDigitalScoring myOutputManabaWindow = new OutputManabaWindowForDigitalScoring(cbxAttendant.IsChecked.Value, customSetXmlFileFullPath, visibleMarkZone, visibleScoringResultZone, isPrideren, isFrameLess);

                    myOutputManabaWindow.Icon = this.Icon;
                    myOutputManabaWindow.Owner = this;
                    bool? result = myOutputManabaWindow.ShowDialog();
                    if (result == true)
                    {
                        //ダイアログで出力形式等の扱い
                        IsCheckedOutputCategoryScore = myOutputManabaWindow.IsCheckedOutputCategoryScore();
                        IsCheckedOutoutScoringResultBinarization = myOutputManabaWindow.IsCheckedOutputScoringResultBinarization();

                        //専用テスト出力時のオプションを指定
                        if (this.isPrideren)
                        {
                            this.IsCheckedOutputCategoryScore = true;
                        }
                        #region manabaデータ出力
                        //ファイル出力時の保存先の指定
                        String outputDirectory = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
                        if (!Directory.Exists(outputDirectory))
                        {
                            outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                        dialog.Description = "出力先を選択してください。";
                        dialog.ShowNewFolderButton = true;
                        dialog.SelectedPath = outputDirectory;
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                        {
                            return;
                        }
                        outputDirectory = dialog.SelectedPath;
                        ConfigControler.SetUserConfigValue("OutputDirectoryPath", outputDirectory);
                        ScoringResultWindowForDigitalScoringIF.outputManaba(
                            sheetInfoEntity,
                            dataunitEntity,
                            connStringScannedData,
                            connStringScannedData,
                            outputDirectory,
                            testID,
                            this.sheetType,
                            this.directryPath,
                            dt,
                            this.IsCheckedOutputCategoryScore,
                            this.IsCheckedOutoutScoringResultBinarization,
                            this.IsCheckedOutputTotalScoringFrameOutput,
                            this.IsCheckedOutputCategoryScoringFrameOutput,
                            this.downloadDataEntity_GGLCLSRM
                            , cbxAttendant.IsChecked.Value
                            , this
                            , isFrameLess
                            , isPrideren
                            );
                        #endregion
                    }
                }
                else
                {
                    MessageBox.Show("出力するデータが選択されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (PathTooLongException myE)
            {//フルパスが長すぎる場合

                String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                {
                    outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                OutputException.OutputExceptionFile(myE, outputDirectoryForException, true);
                MessageBox.Show("指定されたパス、ファイル名、またはその両方が長すぎます。完全限定型名は 260 文字未満で指定し、ディレクトリ名は 248 未満で指定してください。\r\n名簿に登録されている氏名が長い場合、260文字以上になる場合があります。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Error);

            }
            catch (Exception ex)
            {//エラーの場合

                String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                {
                    outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                OutputException.OutputExceptionFile(ex, outputDirectoryForException, true);
                Core.Forms.ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "manaba用出力に失敗しました。",
                        ex.ToString());
            }
            finally
            {
                reEnableWindow();
            }
        }

        /// <summary>
        /// 出力ボタンがクリックされたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOutputScoringResultC4th_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation runs before EnableWindow. The roster must have exactly three key
                // columns: a count of 1 and any count other than 3 each give the same warning and
                // stop. The first question category must also have at least one item.
                long scannedDataPropertyTestID = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(this.testID, this.dataunitEntity, connStringScannedData, Core.BaseDAO.DBType.SQLite);
                CommonConfirmerBL.Namelist namelist = new CommonConfirmerBL.Namelist(this.connStringScannedData, scannedDataPropertyTestID, Core.BaseDAO.DBType.SQLite);

                //名簿属性名称条件文作成
                //ここで分けるのは、読み込み対象元が年クラス番号以外ならエラーを表示させるため

                //名簿属性がない場合は、年クラス番号0桁なし以外はエラーを表示
                if (namelist.keyColumnNameList.Count == 1)
                {
                    MessageBox.Show("このテストではC4th連携出力を行えません。\r\n年クラス番号シート（0桁なし）を利用してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (namelist.keyColumnNameList.Count != 3)
                {
                    MessageBox.Show("このテストではC4th連携出力を行えません。\r\n年クラス番号シート（0桁なし）を利用してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //分類が設定されていない場合はエラーとして弾く
                QuestionSettingEntity questionSettingEntity = new QuestionSettingEntity(connStringScannedData, testID, this.sheetInfoEntity, this.sheetType, Core.BaseDAO.DBType.SQLite);
                var result = questionSettingEntity.GetQuestionCategoryNameList();
                if (result.Any())
                {//先頭の分類を確認。0件の場合もエラーを表示
                    // The loop runs once, so only the first category in result is checked for
                    // items.
                    for (int i = 0; i < 1; i++)
                    {
                        if (!questionSettingEntity.GetQuestionCategoryItemNamelist(result[i]).Any())
                        {
                            MessageBox.Show("分類が設問に設定されていない場合は連携出力を行えません。\r\n年クラス番号シート（0桁なし）を利用してください。",
                                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                }
                else
                {
                    MessageBox.Show("分類が設問に設定されていない場合は連携出力を行えません。\r\n年クラス番号シート（0桁なし）を利用してください。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                       MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                //ここでコントロールを全制御
                this.EnableWindow();
                //出力対象の行があるか確認
                if (ExistSelectedRow() == true)
                {
                    DataTable dt = new DataTable();
                    if (this.cbxAttendant.IsChecked == true)
                    {
                        dt = displayDt3.Copy();
                    }
                    else
                    {
                        dt = displayDt.Copy();
                    }
                    // targetTable drops the first two rows and is used only for the number checks
                    // below. Those checks cover every data row, checked or not.
                    DataTable targetTable = dt.Copy();
                    targetTable.Rows.RemoveAt(0);
                    targetTable.Rows.RemoveAt(0);
                    //出力にチェックが入っているもの
                    if (cbxAttendant.IsChecked == true)
                    {
                        //欠席ののものをチェック
                        if (targetTable.AsEnumerable().Where(row => row.Field<Nullable<Int32>>("sheetOrderNumber") == null).ToArray().Length != 0)
                        {
                            MessageBox.Show("番号欄にエラーがあるため、出力できません。\r\nデータ確認・修正画面で修正を行ってください。",
                                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                     MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    else
                    {
                        //出席者分の番号が被ってないかチェック
                        if (targetTable.AsEnumerable().Where(row => targetTable.AsEnumerable().Where(_row => row.Field<Nullable<Int64>>("NAMELISTID") == _row.Field<Nullable<Int64>>("NAMELISTID") && row.Field<Nullable<Int64>>("NAMELISTID") != 0).Select(_row => row["NAMELISTID"]).Count() > 1).ToArray().Length != 0)
                        {
                            MessageBox.Show("番号欄にエラーがあるため、出力できません。\r\nデータ確認・修正画面で修正を行ってください。",
                                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                     MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        //番号が未入力のものをチェック
                        if (targetTable.AsEnumerable().Where(row => row.Field<Nullable<Int64>>("NAMELISTID") == 0).ToArray().Length != 0)
                        {
                            MessageBox.Show("番号欄にエラーがあるため、出力できません。\r\nデータ確認・修正画面で修正を行ってください。",
                                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                     MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // Only after validation are unchecked data rows removed. Fewer than 3 rows
                    // left means no checked data row remains.
                    for (int i = dt.Rows.Count - 1; i >= 2; i--)
                    {
                        DataRow dr = dt.Rows[i];
                        if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                        {
                            dt.Rows.Remove(dr);
                        }
                    }
                    if (dt.Rows.Count < 3)
                    {
                        MessageBox.Show("出力対象が見つかりません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    OutputC4thWindowForDigitalScoring myOutputC4thWindow = new OutputC4thWindowForDigitalScoring(this.dataunitEntity, this.testID, this.connStringScannedData, this.testID, sheetInfoEntity, sheetType);

                    myOutputC4thWindow.Icon = this.Icon;
                    myOutputC4thWindow.Owner = this;
                    bool? result1 = myOutputC4thWindow.ShowDialog();
                    if (result1 == true)
                    {
                        List<String> categoryList = myOutputC4thWindow.GetSelectedCategoryList();
                        List<String> c4thCategoryList = myOutputC4thWindow.GetSelectedC4thCategoryList();
                        String firstCategory = myOutputC4thWindow.GetFirstCategory();

                        #region c4th連携データ出力

                        // The dialog's year value, semester text and two text boxes are passed
                        // through with the category lists. cmbYear must have a selected value, or
                        // its ToString call throws.
                        ScoringResultWindowForDigitalScoringIF.outputC4th(dt, firstCategory, categoryList, c4thCategoryList
                            , myOutputC4thWindow.rbtnCategory.IsChecked == true
                            , myOutputC4thWindow.cmbYear.SelectedValue.ToString()
                            , myOutputC4thWindow.cmbSemester.Text.ToString()
                            , myOutputC4thWindow.txtbTestName.Text
                            , myOutputC4thWindow.txtbExamName.Text,this);
                        #endregion
                    }
                }
                else
                {
                    MessageBox.Show("出力するデータが選択されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (PathTooLongException myE)
            {//フルパスが長すぎる場合

                String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                {
                    outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                OutputException.OutputExceptionFile(myE, outputDirectoryForException, true);
                MessageBox.Show("指定されたパス、ファイル名、またはその両方が長すぎます。完全限定型名は 260 文字未満で指定し、ディレクトリ名は 248 未満で指定してください。\r\n名簿に登録されている氏名が長い場合、260文字以上になる場合があります。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Error);

            }
            catch (Exception ex)
            {//エラーの場合

                String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                {
                    outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                OutputException.OutputExceptionFile(ex, outputDirectoryForException, true);
                Core.Forms.ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "C4th用出力に失敗しました。",
                        ex.ToString());
            }
            finally
            {
                reEnableWindow();
            }
        }

        /// <summary>
        /// 行が1行でも選択されているかどうか確認
        /// </summary>
        /// <returns></returns>
        private Boolean ExistSelectedRow()
        {
            // Returns true when any row of the active score table has its flag set. The
            // answer/result tables are not consulted because check changes keep each pair in step.
            if (this.cbxAttendant.IsChecked == true)
            {
                return this.displayDt3.AsEnumerable().Any(r => r.Field<Boolean>(CHECKBOX_COLUMNNAME));
            }
            else
            {
                return this.displayDt.AsEnumerable().Any(r => r.Field<Boolean>(CHECKBOX_COLUMNNAME));
            }
        }

        /// <summary>
        /// ウィンドウ内のコントロールを全て無効にする
        /// </summary>
        private void EnableWindow()
        {
            // Clearing IsEnabled also makes Window_Closing refuse to close. The Close and
            // mouse-menu system items are grayed, and resizing is turned off with the previous
            // mode kept in tmpRMode. The window must already have an HWND, which it has once
            // shown.
            this.IsEnabled = false;

            //閉じる・最大化・ウィンドウ移動を無効
            //用紙出力時の画面操作を制約するため
            IntPtr systemMenu = GetSystemMenu((((HwndSource)PresentationSource.FromVisual(this)).Handle), 0);
            EnableMenuItem(systemMenu, SC_CLOSE, MF_GRAYED);
            EnableMenuItem(systemMenu, SC_MOUSEMENU, MF_GRAYED);
            tmpRMode = this.ResizeMode;
            this.ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// ウィンドウ内のコントロールを有効に戻す
        /// </summary>
        private void reEnableWindow()
        {
            // Undoes EnableWindow. The menu items are re-enabled and ResizeMode is restored from
            // tmpRMode before the window itself is enabled.
            IntPtr systemMenu = GetSystemMenu((((HwndSource)PresentationSource.FromVisual(this)).Handle), 0);
            EnableMenuItem(systemMenu, SC_CLOSE, MF_ENABLED);
            EnableMenuItem(systemMenu, SC_MOUSEMENU, MF_ENABLED);
            this.ResizeMode = tmpRMode;
            this.IsEnabled = true;
        }

        /// <summary>
        /// PDF出力時でPDFを一つにして出力するときの処理
        /// </summary>
        private void OutputPDF_一つのファイルに結合()
        {
            ///テスト名からファイルダイアログを作成
            ///もし、フォルダが上手く展開できない場合はデスクトップ指定に
            string outputDirectory = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            // Falls back to the desktop when the saved folder is missing. The save dialog suggests
            // "<test name>_<RESULTNAME>", and the chosen folder is stored for the next export.
            string testName = this.dataunitEntity.GetDataunitName(this.testID);

            if (!Directory.Exists(outputDirectory))
            {
                outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog1.AddExtension = true;
            saveFileDialog1.DefaultExt = ".pdf";
            saveFileDialog1.FileName = testName + "_" + RESULTNAME;
            saveFileDialog1.Filter = "PDFファイル(*.pdf)|*.pdf|すべてのファイル(*.*)|*.*";
            saveFileDialog1.InitialDirectory = outputDirectory;
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.Title = RESULTNAME + "PDF出力";

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            outputDirectory = System.IO.Path.GetDirectoryName(saveFileDialog1.FileName);
            ConfigControler.SetUserConfigValue("OutputDirectoryPath", outputDirectory);

            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
            //出力ファイルパスが閉じていない場合はエラーを投げて終了
            try
            {
                // Opening the target for writing and closing it at once shows whether another
                // program holds the file. An IOException stops the export with a message. The call
                // creates the file if it did not exist.
                using (File.OpenWrite(saveFileDialog1.FileName))
                {
                }
            }
            catch (IOException exception)
            {
                MessageBox.Show(
                    exception.Message + "\r\n" +
                    "対象のファイルを閉じてから、もう一度お試ししてください。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            //一時ディレクトリにPDFを出力する。
            string tempOutputDirectory = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DateTime.Now.ToString("yyyyMMddHHmmss") + "_scoringresult");
            // Per-sheet PDFs are written to a temp folder named with a timestamp to the second,
            // then merged into the chosen file. The folder is deleted in finally, and a failed
            // delete is swallowed so that the export's own outcome is reported.
            try
            {
                Directory.CreateDirectory(tempOutputDirectory);
                //出力データ作成
                var outputDataTable = this.GetWithoutNotCheckedRowTable();

                // Filled by the PDF creator through its out parameter, then handed unchanged to
                // MargePDF with the file list.
                Dictionary<string, string> dicManabaStudentNoForStampName;
                //pdfを一時出力

                IEnumerable<string> filePathList = ScoringResultPdfCreatorIF.OutputScoringResultPDF(
                    this.sheetInfoEntity,
                    this.connStringScannedData,
                    this.connStringScannedData,
                    this.testID,
                    this.sheetType,
                    this.directryPath,
                    outputDataTable,
                    tempOutputDirectory,
                    this,
                    out dicManabaStudentNoForStampName,
                    this.IsCheckedOutputCategoryScore,
                    this.IsCheckedOutoutScoringResultBinarization,
                    this.IsCheckedOutputTotalScoringFrameOutput,
                    this.IsCheckedOutputCategoryScoringFrameOutput,
                    this.downloadDataEntity_GGLCLSRM,
                    this.isFrameLess,
                    this.isPrideren);

                // An empty file list cancels before merging, so MargePDF is never called with
                // nothing to merge.
                if (filePathList.Count() == 0)
                {
                    MessageBox.Show("出力対象が見つかりません。\r\n出力をキャンセルします。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ScoringResultPdfCreatorIF.MargePDF(saveFileDialog1.FileName, filePathList, dicManabaStudentNoForStampName);


                // Problems collected by the PDF creator without stopping it are split.
                // AggregateStampLoadException entries are unpacked into one comment-failure report
                // and removed from the list. Whatever remains is treated as binarization failures,
                // logged and shown. The completion prompt follows in both cases.
                List<Exception> exceptionList = ScoringResultPdfCreatorIF.GetNonstopExceptionList();
                if (exceptionList != null && exceptionList.Count > 0)
                {
                    //コメント読み込み失敗通知
                    List<StampLoadException> stampExceptionList = new List<StampLoadException>();
                    // num advances only when no item is removed. For the list [stamp A, B, stamp
                    // C], A and C are unpacked and removed, and [B] is left for the binarization
                    // report.
                    for (Int32 num = 0; num < exceptionList.Count; )
                    {
                        if (exceptionList[num] is AggregateStampLoadException)
                        {
                            stampExceptionList.AddRange(((AggregateStampLoadException)exceptionList[num]).ErrorStampDataList);
                            exceptionList.RemoveAt(num);
                        }
                        else
                        {
                            num++;
                        }
                    }

                    if (stampExceptionList.Count > 0)
                    {

                        AggregateStampLoadException commentException = new AggregateStampLoadException(stampExceptionList);
                        Core.Forms.ErrorMessageWindow.Show(this,
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            "出力は完了しましたが、一部コメントの読み込みに失敗したまま出力されております。",
                            commentException.ToString());
                    }
                    if (exceptionList.Count > 0)
                    {
                        #region 二値化失敗通知
                        StringBuilder sb = new StringBuilder();
                        foreach (var myEx in exceptionList)
                        {
                            sb.AppendLine(myEx.ToString());
                            sb.AppendLine();
                        }

                        Exception binarizationException = new Exception(sb.ToString());
                        String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                        {
                            outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                        OutputException.OutputExceptionFile(binarizationException, outputDirectoryForException, true);
                        Core.Forms.ErrorMessageWindow.Show(this,
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            "出力は完了しましたが、一部答案用紙の二値化に失敗しカラー画像のまま出力されております。",
                            binarizationException.ToString());
                        #endregion
                    }
                    // When warnings were shown, the completion prompt leaves out the "finished"
                    // sentence but still offers to open the output folder.
                    Core.Forms.OutputCompleteForm.Show("出力先のフォルダを開きますか。",
                        this.Title,
                        outputDirectory,
                        this);
                }
                else
                {//成功した場合
                    Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。",
                        this.Title,
                        outputDirectory,
                        this);
                }
            }
            finally
            {
                try
                {
                    Directory.Delete(tempOutputDirectory, true);
                } catch { }
            }
        }

        /// <summary>
        /// PDF出力時で個人別にPDFを出力して出力するときの処理
        /// </summary>
        private void OutputPDF_一人分毎に一ファイル()
        {
            ///テスト名からファイルダイアログを作成
            ///もし、フォルダが上手く展開できない場合はデスクトップ指定に
            string outputDirectory = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            // Same desktop fallback and saved-folder handling as the merged export, but with a
            // folder dialog instead of a file dialog.
            if (!Directory.Exists(outputDirectory))
            {
                outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "出力先を指定してください";
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = outputDirectory;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            outputDirectory = dialog.SelectedPath;
            ConfigControler.SetUserConfigValue("OutputDirectoryPath", outputDirectory);

            string testName = this.dataunitEntity.GetDataunitName(this.testID);
            string strDataunitName = "_採点結果_";
            string dirName;

            // The subfolder name joins the test name, a fixed middle part and the current time to
            // the second. Two exports started in the same second reuse one folder, since it is
            // created only when missing.
            dirName = testName + strDataunitName + DateTime.Now.ToString("yyyyMMdd_HHmmss");

            outputDirectory = System.IO.Path.Combine(outputDirectory, dirName);

            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // This overload writes one file per person straight into the new subfolder. The
            // returned file count decides whether nothing was exported; the subfolder already
            // exists even then.
            if (ScoringResultPdfCreatorIF.OutputScoringResultPDF(
                this.sheetInfoEntity,
                this.connStringScannedData,
                this.connStringScannedData,
                this.testID,
                this.sheetType,
                this.directryPath,
                this.GetWithoutNotCheckedRowTable(),
                outputDirectory,
                this.IsCheckedOutputCategoryScore,
                this.IsCheckedOutoutScoringResultBinarization,
                this.IsCheckedOutputTotalScoringFrameOutput,
                this.IsCheckedOutputCategoryScoringFrameOutput,
                this, this.downloadDataEntity_GGLCLSRM, this.isFrameLess, this.isPrideren).Count() == 0)
            {
                MessageBox.Show("出力対象が見つかりません。\r\n出力をキャンセルします。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The warnings are handled as in the merged export: stamp failures first, then the
            // rest as binarization failures, then the completion prompt.
            List<Exception> exceptionList = ScoringResultPdfCreatorIF.GetNonstopExceptionList();
            if (exceptionList != null && exceptionList.Count > 0)
            {
                //コメント読み込み失敗通知
                List<StampLoadException> stampExceptionList = new List<StampLoadException>();
                for (Int32 num = 0; num < exceptionList.Count; )
                {
                    if (exceptionList[num] is AggregateStampLoadException)
                    {
                        stampExceptionList.AddRange(((AggregateStampLoadException)exceptionList[num]).ErrorStampDataList);
                        exceptionList.RemoveAt(num);
                    }
                    else
                    {
                        num++;
                    }
                }

                if (stampExceptionList.Count > 0)
                {

                    AggregateStampLoadException commentException = new AggregateStampLoadException(stampExceptionList);
                    Core.Forms.ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "出力は完了しましたが、一部コメントの読み込みに失敗したまま出力されております。",
                        commentException.ToString());
                }
                if (exceptionList.Count > 0)
                {
                    #region 二値化失敗通知
                    StringBuilder sb = new StringBuilder();
                    foreach (var myEx in exceptionList)
                    {
                        sb.AppendLine(myEx.ToString());
                        sb.AppendLine();
                    }

                    Exception binarizationException = new Exception(sb.ToString());
                    String outputDirectoryForException = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (outputDirectoryForException == null || !Directory.Exists(outputDirectoryForException))
                    {
                        outputDirectoryForException = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    outputDirectoryForException = System.IO.Path.Combine(outputDirectoryForException, "Log");
                    OutputException.OutputExceptionFile(binarizationException, outputDirectoryForException, true);
                    Core.Forms.ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "出力は完了しましたが、一部答案用紙の二値化に失敗しカラー画像のまま出力されております。",
                        binarizationException.ToString());
                    #endregion
                }
                Core.Forms.OutputCompleteForm.Show("出力先のフォルダを開きますか。",
                    this.Title,
                    outputDirectory,
                    this);
            }
            else
            {//成功した場合
                Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。",
                    this.Title,
                    outputDirectory,
                    this);
            }
        }

        /// <summary>
        /// 選択行がチェックされていない行を除外したデータテーブルを取得する
        /// </summary>
        /// <returns></returns>
        private DataTable GetWithoutNotCheckedRowTable()
        {
            // Copies the active score table and removes unchecked data rows, scanning backwards so
            // RemoveAt does not skip any row. With absentees on, rows with an empty
            // sheetOrderNumber are removed too. Leading rows are always kept. The PDF exports use
            // this, so they always receive score tables, never the answer/result copies.
            DataTable outputDataTable = new DataTable();

            if (this.cbxAttendant.IsChecked == true)
            {
                outputDataTable = displayDt3.Copy();
                for (int i = outputDataTable.Rows.Count - 1; i >= DISABLED_ROWS_COUNT; i--)
                {
                    DataRow dr = outputDataTable.Rows[i];
                    if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                    {
                        outputDataTable.Rows.RemoveAt(i);
                    }
                    else if (dr["sheetOrderNumber"].ToString() == "")
                    {
                        outputDataTable.Rows.RemoveAt(i);
                    }
                }
            }
            else
            {
                outputDataTable = displayDt.Copy();
                for (int i = outputDataTable.Rows.Count - 1; i >= DISABLED_ROWS_COUNT; i--)
                {
                    DataRow dr = outputDataTable.Rows[i];
                    if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                    {
                        outputDataTable.Rows.RemoveAt(i);
                    }
                }
            }
            return outputDataTable;
        }

        /// <summary>
        /// 採点結果を一覧に出力する
        /// </summary>
        /// <param name="filter">保存ダイアログのタイプファイルのフィルターの文字列</param>
        protected override void Output(string filter)
        {
            // 出力先フォルダの取得
            string outputDirectory = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            // Falls back to the Personal (documents) folder when the saved path is null, empty or
            // missing.
            if (outputDirectory == null || outputDirectory.Length == 0 || !Directory.Exists(outputDirectory))
            {
                outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog1.FileName = this.dataunitEntity.GetDataunitName(this.testID) + "_" + RESULTNAME + "一覧";
            saveFileDialog1.InitialDirectory = outputDirectory;
            saveFileDialog1.Filter = filter;
            saveFileDialog1.FilterIndex = 0;
            saveFileDialog1.Title = "名前を付けて保存";
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == true)
            {
                DataTable dt;
                // Unlike the PDF path, the list export follows both switches. It writes scores or
                // answer/result text, each with or without absentees.
                if (this.rbtnOutputScore.IsChecked == true)
                {
                    if (this.cbxAttendant.IsChecked == true)
                    {
                        dt = this.displayDt3.Copy();
                    }
                    else
                    {
                        dt = this.displayDt.Copy();
                    }
                }
                else
                {
                    if (this.cbxAttendant.IsChecked == true)
                    {
                        dt = this.displayDt4.Copy();
                    }
                    else
                    {
                        dt = this.displayDt2.Copy();
                    }
                }
                // Unchecked data rows are removed from a copy, scanning backwards. The bound table
                // and its flags stay unchanged.
                for (int i = dt.Rows.Count - 1; i >= DISABLED_ROWS_COUNT; i--)
                {
                    DataRow dr = dt.Rows[i];
                    if (!dr.Field<Boolean>(CHECKBOX_COLUMNNAME))
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                // Fewer than DISABLED_ROWS_COUNT + 1 rows means no data row survived. With the
                // default 2, a table left with 2 rows cancels; in questionnaire mode an empty
                // table cancels.
                if (dt.Rows.Count < DISABLED_ROWS_COUNT + 1)
                {
                    MessageBox.Show("出力対象が見つかりません。\r\n出力をキャンセルします。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The base column removal runs first, then the output flag column is dropped so it
                // never reaches the file. The number format list is built from this trimmed table.
                removeColumnOutputDt(ref dt);
                dt.Columns.Remove(CHECKBOX_COLUMNNAME);
                try
                {



                    FileCreator.OutputFile(dt, saveFileDialog1.FileName, createNumberFormatList(dt));

                    FileInfo savedFileInfo = new FileInfo(saveFileDialog1.FileName);

                    ConfigControler.SetUserConfigValue("OutputDirectoryPath", savedFileInfo.Directory.ToString());

                    Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。",
                        this.Title,
                        System.IO.Path.GetDirectoryName(saveFileDialog1.FileName));
                }
                catch (FilePathContainsBlanketException myEx)
                {
                    // A path error may leave a partly written file, so it is deleted if present. A
                    // failed delete is swallowed after the message has been shown.
                    MessageBox.Show(myEx.Message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Error);

                    if (File.Exists(saveFileDialog1.FileName))
                    {
                        try
                        {
                            File.Delete(saveFileDialog1.FileName);
                        }
                        catch (Exception) { }
                    }
                }
                catch (IOException myEx)
                {
                    // An IOException only shows its message. Any file already written stays in
                    // place, and OutputDirectoryPath is not updated.
                    MessageBox.Show(myEx.Message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// 全てのチェックを設定または解除するボタンのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAllCheck_Click(object sender, RoutedEventArgs e)
        {

            // Both tables of the active pair are updated, so the checks survive a switch between
            // the score and answer/result views. The inactive pair keeps its own flags.
            if (this.cbxAttendant.IsChecked == true)
            {
                this.AllCheckOrAllUnCheck(displayDt3, 0);
                this.AllCheckOrAllUnCheck(displayDt4, 0);
            }
            else
            {
                this.AllCheckOrAllUnCheck(displayDt, 0);
                this.AllCheckOrAllUnCheck(displayDt2, 0);
            }
        }
        /// <summary>
        /// 全てのチェックを設定または解除のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAllUnCheck_Click(object sender, RoutedEventArgs e)
        {

            if (this.cbxAttendant.IsChecked == true)
            {
                this.AllCheckOrAllUnCheck(this.displayDt3, 1);
                this.AllCheckOrAllUnCheck(this.displayDt4, 1);
            }
            else
            {
                this.AllCheckOrAllUnCheck(displayDt, 1);
                this.AllCheckOrAllUnCheck(displayDt2, 1);
            }
        }

        /// <summary>
        /// 内部処理
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="intCheckOrUnCheck"></param>
        private void AllCheckOrAllUnCheck(DataTable dt, int intCheckOrUnCheck)
        {
            // Mode 0 checks only rows from DISABLED_ROWS_COUNT on. Mode 1 clears every row,
            // leading ones included. Any other value changes nothing.
            switch (intCheckOrUnCheck)
            {
                case 0:
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dt.Rows.IndexOf(dr) >= DISABLED_ROWS_COUNT)
                        {
                            dr[CHECKBOX_COLUMNNAME] = true;
                        }
                    }
                    break;
                case 1:
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr[CHECKBOX_COLUMNNAME] = false;
                    }
                    break;
            }
        }


        /// <summary>
        /// 選択行を設定または解除するボタンのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectedRowCheck_Click(object sender, RoutedEventArgs e)
        {

            if (this.cbxAttendant.IsChecked == true)
            {
                this.selectedRowCheckOrUnCheck(displayDt3, 0);
                this.selectedRowCheckOrUnCheck(displayDt4, 0);
            }
            else
            {
                this.selectedRowCheckOrUnCheck(displayDt, 0);
                this.selectedRowCheckOrUnCheck(displayDt2, 0);
            }
        }
        /// <summary>
        /// 選択行を設定または解除のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectedRowUnCheck_Click(object sender, RoutedEventArgs e)
        {

            if (this.cbxAttendant.IsChecked == true)
            {
                this.selectedRowCheckOrUnCheck(this.displayDt3, 1);
                this.selectedRowCheckOrUnCheck(this.displayDt4, 1);
            }
            else
            {
                this.selectedRowCheckOrUnCheck(displayDt, 1);
                this.selectedRowCheckOrUnCheck(displayDt2, 1);
            }
        }

        /// <summary>
        /// 内部処理
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="intCheckOrUnCheck"></param>
        private void selectedRowCheckOrUnCheck(DataTable dt, int intCheckOrUnCheck)
        {
            // Each selected grid item is mapped to its position in the grid's Items, and that
            // position is written into dt. The bound table and dt must share row order. Checking
            // skips leading positions; unchecking applies to every selected row.
            switch (intCheckOrUnCheck)
            {
                case 0:
                    foreach (var item in this.dgScoringResullt.SelectedItems)
                    {
                        int num = this.dgScoringResullt.Items.IndexOf(item);
                        if (num >= DISABLED_ROWS_COUNT)
                        {
                            dt.Rows[num][CHECKBOX_COLUMNNAME] = true;
                        }
                    }
                    break;
                case 1:
                    foreach (var item in this.dgScoringResullt.SelectedItems)
                    {
                        int num = this.dgScoringResullt.Items.IndexOf(item);
                        dt.Rows[num][CHECKBOX_COLUMNNAME] = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the grade/class combo from the roster table and from dt, merged without
        /// duplicates, sorted by display text, with the first entry selected. It returns false when
        /// dt has neither a 年 nor a クラス column, or when no usable value was found. The roster is
        /// read from SQLite on every call.
        /// </summary>
        private bool SetDdlGradeClassCheck(DataTable dt)
        {
            //学年・組があるかどうか判定
            bool existGrade = dt.Columns.Contains("年");
            bool existClass = dt.Columns.Contains("クラス");

            long namelistParentID = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(this.testID, this.dataunitEntity, this.connStringScannedData, Core.BaseDAO.DBType.SQLite);

            // existGrade and existClass come from dt but are also applied to the roster's
            // DisplayNamelistDt, so that table must carry the same columns whenever dt does.
            Definition.NamelistEntity baseNamelistEntity = new Definition.NamelistEntity(this.connStringScannedData, namelistParentID, (DataTable)null, Core.BaseDAO.DBType.SQLite);

            List<string> stringValueList = new List<string>();
            List<ddlItemGradeClassCheck> ddlItemList = new List<ddlItemGradeClassCheck>();

            if (existGrade || existClass)
            {
                //表示中の名簿からDDL項目を作る
                this.addGradeClassToCombx(ref stringValueList, ref ddlItemList, baseNamelistEntity.DisplayNamelistDt, existGrade, existClass);

                //受け取った表示用データテーブルからDDL項目を作る
                this.addGradeClassToCombx(ref stringValueList, ref ddlItemList, dt, existGrade, existClass);

                if (ddlItemList.Count > 0)
                {
                    // Entries are sorted as strings by their display text, so "10年" comes before
                    // "2年".
                    ddlItemList = ddlItemList.OrderBy(item => item.ToString()).ToList();

                    this.ddlGradeClassCheck.ItemsSource = ddlItemList;
                    this.ddlGradeClassCheck.SelectedIndex = 0;

                    //コンボボックスの材料がある場合はTrue
                    return true;
                }
                else
                {
                    //コンボボックスの材料が無かった場合はFalse
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 学年・組をコンボボックスの材料に追加する
        /// </summary>
        /// <param name="stringValueList"></param>
        /// <param name="ddlItemList"></param>
        /// <param name="dt"></param>
        /// <param name="existGrade"></param>
        /// <param name="existClass"></param>
        private void addGradeClassToCombx(ref List<string> stringValueList, ref List<ddlItemGradeClassCheck> ddlItemList, DataTable dt, bool existGrade, bool existClass)
        {
            // A row is skipped entirely when a present grade or class column is blank or contains
            // '?' or '*'. stringValueList carries the ToString keys across both calls, so an entry
            // already taken from the roster is not added again from dt. Grade "2" with class "3"
            // becomes the key "2年3組".
            foreach (DataRow dr in dt.Rows)
            {
                ddlItemGradeClassCheck item = new ddlItemGradeClassCheck();

                if (existGrade)
                {
                    string gradeValue = dr["年"].ToString();
                    if (string.IsNullOrWhiteSpace(gradeValue) || gradeValue.Contains("?") || gradeValue.Contains("*"))
                    {
                        continue;
                    }
                    item.GradeValue = gradeValue;
                }

                if (existClass)
                {
                    string classValue = dr["クラス"].ToString();
                    if (string.IsNullOrWhiteSpace(classValue) || classValue.Contains("?") || classValue.Contains("*"))
                    {
                        continue;
                    }
                    item.ClassValue = classValue;
                }

                if (!stringValueList.Contains(item.ToString()))
                {
                    stringValueList.Add(item.ToString());
                    ddlItemList.Add(item);
                }
            }
        }

        /// <summary>
        /// 学年・組でチェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGradeClassCheck_Click(object sender, RoutedEventArgs e)
        {
            // checkItem is null when the combo has no selection, and the reads below need an item.
            // SetDdlGradeClassCheck selects index 0 whenever it makes these controls visible.
            ddlItemGradeClassCheck checkItem = this.ddlGradeClassCheck.SelectedItem as ddlItemGradeClassCheck;

            if (this.cbxAttendant.IsChecked == true)
            {
                this.GradeClassCheckOrUnCheck(displayDt3, 0, checkItem.GradeValue, checkItem.ClassValue);
                this.GradeClassCheckOrUnCheck(displayDt4, 0, checkItem.GradeValue, checkItem.ClassValue);
            }
            else
            {
                this.GradeClassCheckOrUnCheck(displayDt, 0, checkItem.GradeValue, checkItem.ClassValue);
                this.GradeClassCheckOrUnCheck(displayDt2, 0, checkItem.GradeValue, checkItem.ClassValue);
            }
        }

        /// <summary>
        /// 学年・組でチェック解除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGradeClassUnCheck_Click(object sender, RoutedEventArgs e)
        {
            ddlItemGradeClassCheck checkItem = this.ddlGradeClassCheck.SelectedItem as ddlItemGradeClassCheck;

            if (this.cbxAttendant.IsChecked == true)
            {
                this.GradeClassCheckOrUnCheck(displayDt3, 1, checkItem.GradeValue, checkItem.ClassValue);
                this.GradeClassCheckOrUnCheck(displayDt4, 1, checkItem.GradeValue, checkItem.ClassValue);
            }
            else
            {
                this.GradeClassCheckOrUnCheck(displayDt, 1, checkItem.GradeValue, checkItem.ClassValue);
                this.GradeClassCheckOrUnCheck(displayDt2, 1, checkItem.GradeValue, checkItem.ClassValue);
            }
        }

        private void GradeClassCheckOrUnCheck(DataTable dt, int intCheckOrUnCheck, string targetGrade, string targetClass)
        {

            // A row matches when every one of 年 and クラス that exists equals the target text; a
            // missing column matches any row. Leading rows are not skipped, so one whose values
            // match changes too. For grade "2" in a table with only 年, every row whose 年 is "2" is
            // set.
            foreach (DataRow dr in dt.Rows)
            {
                //表示したのが学年・組の場合
                if (dt.Columns.Contains("年") ? dr["年"].ToString() == targetGrade : true)
                {
                    if (dt.Columns.Contains("クラス") ? dr["クラス"].ToString() == targetClass : true)
                    {
                        // Mode 0 sets the flag to true, and any other mode sets it to false.
                        dr[CHECKBOX_COLUMNNAME] = intCheckOrUnCheck == 0;
                    }
                }
            }
        }


        /// <summary>
        /// 得点ラジオボタンを押したときに
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rbtn1_Checked(object sender, RoutedEventArgs e)
        {
            //コントロールが読み込まれる前にこのメソッドが動作して欠陥が起こる場合があるため
            //Loadイベント終了後に動作させる
            if (this.IsLoaded == true)
            {
                // Binds the score table of the active pair. In both branches dtSeleted receives a
                // copy of displayDt. isWhereOutput false marks the score view for
                // cmbSort_SelectionChanged.
                if (this.cbxAttendant.IsChecked == true)
                {
                    this.dgScoringResullt.DataContext = this.displayDt3;
                    dtSeleted = this.displayDt.Copy();
                }
                else
                {
                    this.dgScoringResullt.DataContext = this.displayDt;
                    dtSeleted = this.displayDt.Copy();
                }
                this.isWhereOutput = false;
            }
        }
        /// <summary>
        /// 解答・配点ラジオボタンを押したときに
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rbtn2_Checked(object sender, RoutedEventArgs e)
        {
            //コントロールが読み込まれる前にこのメソッドが動作して欠陥が起こる場合があるため
            //Loadイベント終了後に動作させる
            if (this.IsLoaded == true)
            {
                // Binds the answer/result table of the active pair. In both branches dtSeleted
                // receives a copy of displayDt2. isWhereOutput true marks the answer/result view.
                if (this.cbxAttendant.IsChecked == true)
                {
                    this.dgScoringResullt.DataContext = this.displayDt4;
                    dtSeleted = this.displayDt2.Copy();
                }
                else
                {
                    this.dgScoringResullt.DataContext = this.displayDt2;
                    dtSeleted = this.displayDt2.Copy();
                }
                this.isWhereOutput = true;
            }
        }
        /// <summary>
        /// 欠席者にチェックを入れる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxAttendant_Checked(object sender, RoutedEventArgs e)
        {
            //コントロールが読み込まれる前にこのメソッドが動作して欠陥が起こる場合があるため
            //Loadイベント終了後に動作させる
            if (this.IsLoaded == true)
            {
                // Mirrors SetControle's absentee branch: the sort is fixed at index 2 and locked,
                // then the attendance table for the current radio is bound. isWhereOutput is set
                // to true whichever radio is chosen.
                this.cmbSort.SelectedIndex = 2;
                this.cmbSort.IsEnabled = false;
                if (this.rbtnOutputScore.IsChecked == true)
                {
                    this.dgScoringResullt.DataContext = this.displayDt3;
                    dtSeleted = this.displayDt3.Copy();
                }
                else
                {
                    this.dgScoringResullt.DataContext = this.displayDt4;
                    dtSeleted = this.displayDt4.Copy();
                }
                this.isWhereOutput = true;
            }
        }
        /// <summary>
        /// 欠席者のチェックを外した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxAttendant_Unchecked(object sender, RoutedEventArgs e)
        {
            //コントロールが読み込まれる前にこのメソッドが動作して欠陥が起こる場合があるため
            //Loadイベント終了後に動作させる
            if (this.IsLoaded == true)
            {

                // Binds the non-attendance table for the current radio. The sort box is unlocked
                // but keeps index 2 until the user changes it. isWhereOutput is recomputed from
                // the radio so later sort changes bind the matching table.
                if (this.rbtnOutputScore.IsChecked == true)
                {
                    this.dgScoringResullt.DataContext = this.displayDt;
                    dtSeleted = this.displayDt.Copy();
                }
                else
                {
                    this.dgScoringResullt.DataContext = this.displayDt2;
                    dtSeleted = this.displayDt2.Copy();
                }
                this.cmbSort.IsEnabled = true;

                this.isWhereOutput = this.rbtnOutputScore.IsChecked != true;

            }
        }
    }
}
