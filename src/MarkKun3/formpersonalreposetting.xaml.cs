/*
 * Lets the user choose which examinees get a personal report and which items that report prints,
 * then writes both choices back to two XML files. The constructor reads the examinee table from
 * xmlPass into dt and keeps a working copy, dispDt, then reads the option DataSet from
 * choiceXmlPass. Window_Loaded binds dispDt to the grid, fills the filter combo boxes and sets the
 * checkboxes from the option tables. The select and clear handlers only change the checkCol value
 * of rows in dispDt. On OK, Button_Click requires at least one checked row, and saveSetting
 * rebuilds the option tables from the controls and overwrites both files before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;

namespace MarkKun3 {
	public partial class formPersonalRepoSetting:Window {
		#region フィールド
		/// <summary>
		/// Working copy of dt that is bound to the grid; every selection handler edits this table,
		/// and saveSetting writes it back to xmlPass.
		/// </summary>
		private DataTable dispDt;
		private DataTable attList;
		private DataTable dt;
		public string xmlPass, xmlSchPass;

		/// <summary>
		/// Option tables read from choiceXmlPass. Window_Loaded reads row 0 column checkCol of most
		/// of these tables, and saveSetting rewrites column 0 with the state and column 1 with a
		/// label.
		/// </summary>
		private DataSet choiceds;
		/// <summary>
		/// The choiceOutPut table: one row per statistic checkbox, matched on load by its itemName
		/// text rather than by position.
		/// </summary>
		private DataTable choicedt;
		public string choiceXmlPass;
		private bool isSelfCheck;
		public string dataunitTypeName;
		private string tmpTitle;
		private Definition.NamelistEntity namelistEntity;
		private Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity;
		private bool categoryScore_PDF_Enable;
		private bool categoryScoringFrameOutput_PDF_Enable;
		/// <summary>
		/// Checked state of the category score option as read from the file; the checkbox shows it
		/// only while the option is enabled.
		/// </summary>
		private bool choiceCategoryOutput_IsChecked;
		private bool choiceCategoryFrameOutput_IsChecked;
		private bool isPrideren;
		private bool isFrameLess;
		/// <summary>
		/// Filled by createCategoryDict: non-key column name mapped to its distinct values, feeding
		/// cmbCategory and cmbCategoryItem.
		/// </summary>
		private Dictionary<string, List<string>> categoryDict;
		/// <summary>
		/// Stored in place of a boolean text when the detailed type is chosen without separate
		/// pages; Window_Loaded compares against it before calling bool.Parse, which would throw on
		/// this value.
		/// </summary>
		private static string STATE_SEPARATE_PAGES = "TrueFalse";
		#endregion


		/// <summary>
		/// コンストラクタ
		/// </summary>
		// isSelfCheck: システムチェック用のスーパー帳票設定画面から呼ばれならtrue
		public formPersonalRepoSetting(string xmlPass, string choiceXmlPass, bool isSelfCheck, string dataunitTypeName, string title,
			Definition.NamelistEntity namelistEntity,
			Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity,
			bool isFrameLess, bool usePersonalReportSettings = true, bool categoryScore_PDF_Enable = true,
			bool categoryScoringFrameOutput_PDF_Enable = true, bool isPrideren = false) {
			// The title is only applied in Window_Loaded.
			this.tmpTitle = title;
			this.dt = new DataTable();
			this.xmlPass = xmlPass;
			this.dt.ReadXml(this.xmlPass);

			this.choiceXmlPass = choiceXmlPass;
			this.choiceds = new DataSet();
			// The tables read here must include choiceOutPut, choiceGraphOutPut, choicePrintOutput
			// and the other tables that Window_Loaded indexes directly; an absent one fails on
			// load or save.
			this.choiceds.ReadXml(choiceXmlPass);
			this.choicedt = choiceds.Tables["choiceOutPut"];

			// The grid edits the copy, so dt keeps the values as first read.
			this.dispDt = this.dt.Copy();

			this.isSelfCheck = isSelfCheck;
			this.dataunitTypeName = dataunitTypeName;
			// Named controls such as gbxPersonalReportSettings are only assigned by
			// InitializeComponent, so they can't be touched before this call.
			this.InitializeComponent();
			this.gbxPersonalReportSettings.IsEnabled = usePersonalReportSettings;
			this.namelistEntity = namelistEntity;
			this.questionSettingEntity = questionSettingEntity;
			this.categoryScore_PDF_Enable = categoryScore_PDF_Enable;
			this.categoryScoringFrameOutput_PDF_Enable = categoryScoringFrameOutput_PDF_Enable;
			this.isPrideren = isPrideren;
			this.isFrameLess = isFrameLess;

			// The single | evaluates all three conditions. The frame output option is hidden for
			// that display name, when isPrideren is set, or when isFrameLess is false.
			if(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" | this.isPrideren | !this.isFrameLess) {
				// デジらく2では表示しない
				this.scoringFrameOutput.Visibility = Visibility.Collapsed;
			}
		}


		/// <summary>
		/// OKボタンが押されたとき、Xmlファイルにフィールドを上書きして出力設定画面を終了
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			// The validation and the save share one try block; any exception is logged and shown,
			// and the window stays open.
			try {
				bool isCheck = false;
				foreach(DataRow dr in this.dispDt.Rows) {
					// A row whose checkCol text isn't "True" or "False" (an empty cell, for
					// example) makes bool.Parse throw, which goes to the catch below.
					if(bool.Parse(dr["checkCol"].ToString())) {
						isCheck = true;
						break;
					}
				}
				// With no checked row, including an empty table, nothing is written and the dialog
				// stays open.
				if(isCheck == false) {
					MessageBox.Show("出力対象の受験者情報が選択されていません。"
						+ Environment.NewLine
						+ "出力対象の受験者を一人以上選択してください。"
						, ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
						, MessageBoxButton.OK
						, MessageBoxImage.Asterisk);
					return;
				}
				this.saveSetting();
			} catch(Exception ex) {
				// Log folder: the user's RootSaveDirectoryPath if it exists, otherwise the
				// desktop, with "Log" appended in both cases.
				string pathLog = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if(pathLog == null || !System.IO.Directory.Exists(pathLog)) {
					pathLog = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				pathLog = System.IO.Path.Combine(pathLog, "Log");
				OutputException.OutputExceptionFile(ex, pathLog, true);
				Core.Forms.ErrorMessageWindow.Show(
					this,
					ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
					"個人成績表出力設定の登録に失敗しました。",
					ex.ToString()
				);
				// Returning here skips Close, so the user can correct the problem and press OK
				// again.
				return;
			}
			// Reached only after a successful save.
			this.Close();
		}

		/// <summary>
		/// 設定を更新する
		/// </summary>
		private void saveSetting() {
			// The third argument writes the hierarchy, and the schema is included, so the checkCol
			// edits and the column definitions go back to xmlPass together.
			this.dispDt.WriteXml(this.xmlPass, XmlWriteMode.WriteSchema, true);
			// Each option table is cleared and refilled from the controls. Column 1 takes the
			// checkbox Content, which must match the itemName strings in Window_Loaded's switch,
			// or that state isn't restored next time.
			this.choicedt.Clear();
			DataRow tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.aveCB.IsChecked;
			tmpdr[1] = this.aveCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.scoreRateCB.IsChecked;
			tmpdr[1] = this.scoreRateCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.aveScoreRateCB.IsChecked;
			tmpdr[1] = this.aveScoreRateCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.devCB.IsChecked;
			tmpdr[1] = this.devCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.rankCB.IsChecked;
			tmpdr[1] = this.rankCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.examineeCountCB.IsChecked;
			tmpdr[1] = this.examineeCountCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.maxScoreCB.IsChecked;
			tmpdr[1] = this.maxScoreCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			tmpdr = this.choicedt.NewRow();
			tmpdr[0] = this.miniScoreCB.IsChecked;
			tmpdr[1] = this.miniScoreCB.Content;
			this.choicedt.Rows.Add(tmpdr);

			// The graph option is a single row.
			DataTable graphdt = this.choiceds.Tables["choiceGraphOutPut"];
			graphdt.Clear();
			tmpdr = graphdt.NewRow();
			tmpdr[0] = this.graphCB.IsChecked;
			tmpdr[1] = this.graphCB.Content;
			graphdt.Rows.Add(tmpdr);

			// Window_Loaded reads this table by position: row 0 is mergeReport, row 1 printBoth
			// and row 2 printOne. This add order must not change.
			DataTable printInfodt = this.choiceds.Tables["choicePrintOutput"];
			printInfodt.Clear();
			tmpdr = printInfodt.NewRow();
			tmpdr[0] = this.mergeReport.IsChecked;
			tmpdr[1] = this.oneFile.Text;
			printInfodt.Rows.Add(tmpdr);
			tmpdr = printInfodt.NewRow();
			tmpdr[0] = this.printBoth.IsChecked;
			tmpdr[1] = this.printBoth.Content;
			printInfodt.Rows.Add(tmpdr);
			tmpdr = printInfodt.NewRow();
			tmpdr[0] = this.printOne.IsChecked;
			tmpdr[1] = this.printOne.Content;
			printInfodt.Rows.Add(tmpdr);

			// 個人帳票種別
			DataTable personalReportTypeTable;
			// An existing table is reused and emptied; otherwise it is created with text columns
			// checkCol and itemName.
			if(this.choiceds.Tables.Contains("choiceReportSimpleOutput")) {
				personalReportTypeTable = this.choiceds.Tables["choiceReportSimpleOutput"];
				personalReportTypeTable.Clear();
			} else {
				// 以前のバージョンから上げられた場合はテーブルを作る
				personalReportTypeTable = new DataTable("choiceReportSimpleOutput");
				personalReportTypeTable.Columns.Add("checkCol");
				personalReportTypeTable.Columns.Add("itemName");
				this.choiceds.Tables.Add(personalReportTypeTable);
			}
			// One row holds three states: "True" means simple, "False" means detailed with
			// separate pages, and STATE_SEPARATE_PAGES means detailed without them. For example,
			// details chosen with cbxSeparatePages unchecked stores "TrueFalse".
			tmpdr = personalReportTypeTable.NewRow();
			// 詳細版でページを分けない場合は STATE_SEPARATE_PAGES を登録しておく
			if(this.personalReportType_simple.IsChecked == false && this.cbxSeparatePages.IsChecked == false) {
				tmpdr[0] = STATE_SEPARATE_PAGES;
			} else {
				// bool? formats as "True" or "False", which bool.Parse in Window_Loaded accepts.
				tmpdr[0] = this.personalReportType_simple.IsChecked.ToString();
			}
			personalReportTypeTable.Rows.Add(tmpdr);


			// The display-only Name and Enable columns are dropped, so only Chk is stored.
			// Window_Loaded matches saved rows to list items by position.
			DataTable useItempropertyDt = (DataTable)this.lboxProperty.DataContext;
			useItempropertyDt.Columns.Remove("Name");
			useItempropertyDt.Columns.Remove("Enable");
			// A table of the same name can't be added twice, so the saved copy is replaced by the
			// one bound to the list box.
			if(this.choiceds.Tables.Contains(useItempropertyDt.TableName)) {
				this.choiceds.Tables.Remove(useItempropertyDt.TableName);
			}
			this.choiceds.Tables.Add(useItempropertyDt);

			DataTable useItemcategoryDt = (DataTable)this.lboxCategory.DataContext;
			useItemcategoryDt.Columns.Remove("Name");
			useItemcategoryDt.Columns.Remove("Enable");
			if(this.choiceds.Tables.Contains(useItemcategoryDt.TableName)) {
				this.choiceds.Tables.Remove(useItemcategoryDt.TableName);
			}
			this.choiceds.Tables.Add(useItemcategoryDt);

			// While categoryScore_PDF_Enable is false, including isPrideren mode where
			// Window_Loaded clears it, the stored row is left untouched and keeps its earlier
			// value.
			DataTable categoryDt = this.choiceds.Tables["choiceCategoryOutPut"];
			if(this.categoryScore_PDF_Enable) {
				categoryDt.Clear();
				tmpdr = categoryDt.NewRow();
				tmpdr[0] = this.categoryScore_PDF.IsChecked as bool?;
				tmpdr[1] = "分類項目別得点";
				categoryDt.Rows.Add(tmpdr);
			}


			// This option is always overwritten from its checkbox.
			DataTable scoringResultBinarizationDt = this.choiceds.Tables["ScoringResultBinarization"];
			scoringResultBinarizationDt.Clear();
			tmpdr = scoringResultBinarizationDt.NewRow();
			tmpdr[0] = this.scoringResulrBinarization_PDF.IsChecked;
			tmpdr[1] = this.scoringResulrBinarization_PDF.Content;
			scoringResultBinarizationDt.Rows.Add(tmpdr);

			DataTable totalScoringFrameOutputDt = this.choiceds.Tables["choiceTotalScoringFrameOutPut"];
			totalScoringFrameOutputDt.Clear();
			tmpdr = totalScoringFrameOutputDt.NewRow();
			tmpdr[0] = cbxTotalScoringFrameOutput.IsChecked as bool?;
			tmpdr[1] = "合計得点の得点枠を出力する";
			totalScoringFrameOutputDt.Rows.Add(tmpdr);

			// Same rule as the category score table: when the option is disabled, the stored row
			// is kept.
			DataTable categoryScoringFrameOutputDt = this.choiceds.Tables["choiceCategoryScoringFrameOutPut"];
			if(this.categoryScoringFrameOutput_PDF_Enable) {
				categoryScoringFrameOutputDt.Clear();
				tmpdr = categoryScoringFrameOutputDt.NewRow();
				tmpdr[0] = cbxCategoryScoringFrameOutput.IsChecked as bool?;
				tmpdr[1] = "分類項目別の得点枠を出力する";
				categoryScoringFrameOutputDt.Rows.Add(tmpdr);
			}
			
			// This table is created on demand with a typed bool Chk column holding a single row.
			DataTable dtResultList;
			if(this.choiceds.Tables.Contains("choiceResultListOutput")) {
				dtResultList = this.choiceds.Tables["choiceResultListOutput"];
				dtResultList.Clear();
			} else {
				// 以前のバージョンから上げられた場合はテーブルを作る
				dtResultList = new DataTable("choiceResultListOutput");
				dtResultList.Columns.Add("Chk", typeof(bool));
				this.choiceds.Tables.Add(dtResultList);
			}
			tmpdr = dtResultList.NewRow();
			tmpdr[0] = cbxchoiceResultList.IsChecked;
			dtResultList.Rows.Add(tmpdr);

			// The schema is written with the data so the next ReadXml rebuilds the same tables and
			// column types.
			this.choiceds.WriteXml(this.choiceXmlPass, XmlWriteMode.WriteSchema);
		}


		/// <summary>
		/// 戻るボタンが選択されたとき出力設定画面を終了
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e) {
			// Closes without saving; neither file is written, so selection changes are discarded.
			this.Close();
		}


		/// <summary>
		/// 出力設定画面を開いたとき、データグリッドを生成し、チェックボックスのチェック状態をフィールドと合わせる
		/// プロパティによってフィルター可能な値の最大値と最小値、フィルター可能なクラスを生成する
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.Title = this.tmpTitle;
			// The grid is bound first; createCategoryDict and the combo fills below read the same
			// dispDt.
			this.ShowDgSelectStudent();
			this.createCategoryDict();
			// The category filter is enabled only when there is at least one category column and
			// namelistEntity is exactly NamelistEntity, not a derived type.
			if(this.categoryDict.Count > 0 && this.namelistEntity.GetType() == typeof(Definition.NamelistEntity)) {
				this.cmbCategory.ItemsSource = this.categoryDict.Keys;
				this.cmbCategory.SelectedIndex = 0;
			} else {
				this.gpBoxCategory.IsEnabled = false;
			}
			// The grade/class filter needs both 年 and クラス among the key properties; without them
			// its controls are disabled and its combo stays empty.
			bool isComboInitialized = true;
			List<string> keyPropertyNameList = this.namelistEntity.GetKeyPropertyNameList();
			if(!keyPropertyNameList.Contains("年") || !keyPropertyNameList.Contains("クラス")) {
				isComboInitialized = false;
				this.gradeClassCheck.IsEnabled = false;
				this.gradeClassClear.IsEnabled = false;
				this.gradeClassCmb.IsEnabled = false;
			}
			foreach(DataRow tmpdr in this.dispDt.Rows) {
				if(isComboInitialized) {
					// Builds the same text that gradeClassCheck_Click compares against, e.g. 年=2
					// and クラス=3 give "2年3組"; duplicates are skipped.
					string tmpitem = tmpdr["年"].ToString() + "年" + tmpdr["クラス"].ToString() + "組";
					if(!this.gradeClassCmb.Items.Contains(tmpitem)) {
						this.gradeClassCmb.Items.Add(tmpitem);
					}
				}
				// Both range combos list every NumCol value in row order.
				this.NumMiniCmb.Items.Add(tmpdr["NumCol"]);
				this.NumMaxCmb.Items.Add(tmpdr["NumCol"]);
			}
			this.gradeClassCmb.SelectedIndex = 0;
			this.NumMiniCmb.SelectedIndex = 0;
			this.NumMaxCmb.SelectedIndex = 0;

			// Rows are matched by label, and rows with an unknown itemName are ignored; bool.Parse
			// throws on a malformed checkCol.
			foreach(DataRow tmpdr in this.choicedt.Rows) {
				switch(tmpdr["itemName"].ToString()) {
					case "平均点":
						this.aveCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "得点率自分":
						this.scoreRateCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "得点率全体平均":
						this.aveScoreRateCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "偏差値":
						this.devCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "順位":
						this.rankCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "受験者数":
						this.examineeCountCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "最高点":
						this.maxScoreCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
					case "最低点":
						this.miniScoreCB.IsChecked = bool.Parse(tmpdr["checkCol"].ToString());
						break;
				}
			}
			// These reads assume each table has its rows; choicePrintOutput needs three rows in
			// the order saveSetting writes them.
			this.graphCB.IsChecked = bool.Parse(this.choiceds.Tables["choiceGraphOutPut"].Rows[0]["checkCol"].ToString());
			this.mergeReport.IsChecked = bool.Parse(this.choiceds.Tables["choicePrintOutput"].Rows[0]["checkCol"].ToString());
			this.printBoth.IsChecked = bool.Parse(this.choiceds.Tables["choicePrintOutput"].Rows[1]["checkCol"].ToString());
			this.printOne.IsChecked = bool.Parse(this.choiceds.Tables["choicePrintOutput"].Rows[2]["checkCol"].ToString());

			// The stored value is kept in a field. When the option is disabled the checkbox is
			// forced off and greyed out, and saveSetting then leaves the stored row alone.
			this.choiceCategoryOutput_IsChecked = bool.Parse(this.choiceds.Tables["choiceCategoryOutput"].Rows[0]["checkCol"].ToString());
			if(this.categoryScore_PDF_Enable) {
				this.categoryScore_PDF.IsChecked = this.choiceCategoryOutput_IsChecked;
			} else {
				this.categoryScore_PDF.IsChecked = false;
				this.categoryScore_PDF.IsEnabled = false;
			}
			this.scoringResulrBinarization_PDF.IsChecked = bool.Parse(this.choiceds.Tables["ScoringResultBinarization"].Rows[0]["checkCol"].ToString());

			this.cbxTotalScoringFrameOutput.IsChecked = bool.Parse(this.choiceds.Tables["choiceTotalScoringFrameOutPut"].Rows[0]["checkCol"].ToString());
			this.choiceCategoryFrameOutput_IsChecked = bool.Parse(this.choiceds.Tables["choiceCategoryScoringFrameOutPut"].Rows[0]["checkCol"].ToString());
			if(this.categoryScoringFrameOutput_PDF_Enable) {
				this.cbxCategoryScoringFrameOutput.IsChecked = this.choiceCategoryFrameOutput_IsChecked;
			} else {
				this.cbxCategoryScoringFrameOutput.IsChecked = false;
				this.cbxCategoryScoringFrameOutput.IsEnabled = false;
			}

			// This overrides the state set above: the box is forced checked and locked, and
			// clearing the flag makes saveSetting skip the category score table.
			if(this.isPrideren) {
				this.categoryScore_PDF_Enable = false;
				this.categoryScore_PDF.IsChecked = true;
				this.categoryScore_PDF.IsEnabled = false;
				this.gbxCategoryScorePDF.Visibility = Visibility.Visible;
			}

			// For this unit type the print-side options are cleared and disabled;
			// mergeReport_Checked re-enables them only for 試験.
			if(this.dataunitTypeName == "テスト") {
				this.label1.IsEnabled = false;
				this.printBoth.IsEnabled = false;
				this.printOne.IsEnabled = false;
				this.printBoth.IsChecked = false;
				this.printOne.IsChecked = false;
			}

			// 個人帳票タイプ
			if(this.choiceds.Tables.Contains("choiceReportSimpleOutput")) {
				if(this.choiceds.Tables["choiceReportSimpleOutput"].Rows.Count > 0) {
					if(this.choiceds.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString() == STATE_SEPARATE_PAGES) {
						this.personalReportType_details.IsChecked = true;
						this.cbxSeparatePages.IsChecked = false;
					} else if(bool.Parse(this.choiceds.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString())) {
						this.personalReportType_simple.IsChecked = true;
					} else {
						this.personalReportType_details.IsChecked = true;
						this.cbxSeparatePages.IsChecked = true;
					}
				} else {
					this.personalReportType_simple.IsChecked = true;
				}
			} else {
				this.personalReportType_simple.IsChecked = true;
			}
			// Applies the separate-pages enable rule once the radio buttons are set.
			this.cbxSeparatePagesActivation();

			// プロパティ帳票印字
			DataTable useItempropertyDt = new DataTable("choiceUsedProperty");
			useItempropertyDt.Columns.Add("Chk", typeof(bool));
			useItempropertyDt.Columns.Add("Name");
			useItempropertyDt.Columns.Add("Enable", typeof(bool));
			foreach(DataRow dr in this.namelistEntity.PropertyDt.Rows) {
				string propertyName = dr["propertyName"].ToString();
				if(!this.namelistEntity.CheckBaseProperty(propertyName)) {
					if(propertyName != "CLASSID") {
						DataRow itemdr = useItempropertyDt.NewRow();
						itemdr["Name"] = propertyName;
						itemdr["Enable"] = true;
						if(this.choiceds.Tables.Contains("choiceUsedProperty")) {
							if(this.choiceds.Tables["choiceUsedProperty"].Rows.Count > useItempropertyDt.Rows.Count) {
								itemdr["Chk"] = Convert.ToBoolean(this.choiceds.Tables["choiceUsedProperty"].Rows[useItempropertyDt.Rows.Count]["Chk"]);
							} else {
								itemdr["Chk"] = useItempropertyDt.Rows.Count < 1;
							}
						} else {
							itemdr["Chk"] = useItempropertyDt.Rows.Count < 1;
						}
						useItempropertyDt.Rows.Add(itemdr);
					}
				}
			}
			this.lboxProperty.DataContext = useItempropertyDt;
			// Applies the five-selection limit to the restored states.
			this.cbxProperty_SetEnable(this.lboxProperty);
			// 分類項目帳票印字
			DataTable useItemcategoryDt = new DataTable("choiceUsedCategory");
			useItemcategoryDt.Columns.Add("Chk", typeof(bool));
			useItemcategoryDt.Columns.Add("Name");
			useItemcategoryDt.Columns.Add("Enable", typeof(bool));
			foreach(DataRow dr in this.questionSettingEntity.QuestionCategoryDt.Rows) {
				string propertyName = dr["QUESTIONCATEGORYNAME"].ToString();
				if(!this.namelistEntity.CheckBaseProperty(propertyName)) {
					DataRow itemdr = useItemcategoryDt.NewRow();
					itemdr["Name"] = propertyName;
					itemdr["Enable"] = true;
					if(this.choiceds.Tables.Contains("choiceUsedCategory")) {
						if(this.choiceds.Tables["choiceUsedCategory"].Rows.Count > useItemcategoryDt.Rows.Count) {
							itemdr["Chk"] = Convert.ToBoolean(this.choiceds.Tables["choiceUsedCategory"].Rows[useItemcategoryDt.Rows.Count]["Chk"]);
						} else {
							itemdr["Chk"] = useItemcategoryDt.Rows.Count < 1;
						}
					} else {
						itemdr["Chk"] = useItemcategoryDt.Rows.Count < 1;
					}
					useItemcategoryDt.Rows.Add(itemdr);
				}
			}
			this.lboxCategory.DataContext = useItemcategoryDt;
			this.cbxProperty_SetEnable(this.lboxCategory);

			// 個人用得点開示表出力有無
			if(this.choiceds.Tables.Contains("choiceResultListOutput")) {
				if(this.choiceds.Tables["choiceResultListOutput"].Rows.Count > 0) {
					if(Convert.ToBoolean(this.choiceds.Tables["choiceResultListOutput"].Rows[0]["Chk"])) {
						this.cbxchoiceResultList.IsChecked = true;
					} else {
						this.cbxchoiceResultList.IsChecked = false;
					}
				} else {
					this.cbxchoiceResultList.IsChecked = false;
				}
			} else {
				this.cbxchoiceResultList.IsChecked = false;
			}

		}


		#region 表画面関連サブルーチン


		/// <summary>
		/// データグリッドの番号列を非表示にし、出力列のIsReadOnlyプロパティをfalseにして、
		/// DataGridにdispDtを適用する
		/// </summary>
		private void ShowDgSelectStudent() {
			DataGrid dg = this.dgSelectStudent;
			dg.DataContext = this.dispDt;
			dg.ItemsSource = this.dispDt.DefaultView;
			// Internal id and helper columns are hidden; only the column headed 出力 is editable,
			// and every other column is read-only.
			foreach(var col in dg.Columns) {
				switch(col.Header.ToString()) {
					case "checkCol":
					case "NumCol":
					case "NAMELISTID":
					case "PARENTID":
					case "StudentId":
					case "CLASSID":
						col.Visibility = Visibility.Hidden;
						break;
					case "出力":
						col.IsReadOnly = false;
						break;
					default:
						col.IsReadOnly = true;
						break;
				}
			}
		}


		/// <summary>
		/// Key以外のcolumn名をkeyにして、Key以外の属性の取り得る値リストをValueに持つ辞書を作る。
		/// 値に空欄があればリストの末尾に空文字を足す。
		/// </summary>
		private void createCategoryDict() {
			this.categoryDict = new Dictionary<string, List<string>>();

			foreach(DataColumn column in this.dispDt.Columns) {
				// Each dispDt column must carry an isKey extended property parseable as a boolean,
				// or this throws. Only non-key columns become categories.
				if(!bool.Parse(column.ExtendedProperties["isKey"].ToString())) {
					string tmpName = column.ColumnName;
					if(tmpName == "checkCol"
						|| tmpName == "NumCol"
						|| tmpName == "NAMELISTID"
						|| tmpName == "PARENTID"
						|| tmpName == "氏名") {
						continue;
					}

					// Distinct values in first-seen order, with a single "" added last if any row
					// is blank; e.g. A, blank, B, A gives [A, B, ""].
					List<string> categoryItemList = new List<string>();
					bool isthereBlank = false;
					foreach(DataRow dr in this.dispDt.Rows) {
						string tmpItem = dr[column.ColumnName].ToString();
						if(string.IsNullOrEmpty(tmpItem)) {
							isthereBlank = true;
						} else if(!categoryItemList.Contains(tmpItem)) {
							categoryItemList.Add(tmpItem);
						}
					}
					if(isthereBlank) {
						categoryItemList.Add("");
					}

					this.categoryDict.Add(column.ColumnName, categoryItemList);
				}
			}
		}
		#endregion


		#region ボタン処理


		/// <summary>
		/// 全てにチェックが入っている場合は、全てのチェックを外す
		/// 全てのチェックが外されている場合は、全てにチェックを付ける
		/// </summary>
		private void ButtonAllCheck_Click(object sender, RoutedEventArgs e) {
			// The button caption records the current mode: while it reads 全てのチェックを外す every row is
			// cleared, otherwise every row is checked, and the caption flips for the next click.
			bool tmpBool = false;
			if(this.AllCheck.Content.ToString() == "全てのチェックを外す") {
				this.AllCheck.Content = "全てのチェックを付ける";
			} else {
				this.AllCheck.Content = "全てのチェックを外す";
				tmpBool = true;
			}
			foreach(DataRow dr in this.dispDt.Rows) {
				dr["checkCol"] = tmpBool;
			}
		}


		/// <summary>
		/// 全てにチェックがつけられる。
		/// </summary>
		private void AllCheck_Click(object sender, RoutedEventArgs e) {
			foreach(DataRow dr in this.dispDt.Rows) {
				dr["checkCol"] = true;
			}
		}


		/// <summary>
		/// 全てのチェックが外される。
		/// </summary>
		private void AllClear_Click(object sender, RoutedEventArgs e) {
			foreach(DataRow dr in this.dispDt.Rows) {
				dr["checkCol"] = false;
			}
		}


		/// <summary>
		/// validateショートカットボタンがクリックされたとき、
		/// テキストボックスに文字列がなければ何もしない。
		/// 文字列が指定されているとき、
		/// テキストボックスの文字列を比較し、min,maxを決定する。
		/// min~max の番号を持つ行に対し、チェックを付ける。
		/// </summary>
		private void areaCheck_Click(object sender, RoutedEventArgs e) {
			// Empty text in either combo does nothing. Non-numeric text makes int.Parse throw, and
			// this handler has no catch.
			if(this.NumMiniCmb.Text != "" && this.NumMaxCmb.Text != "") {
				int min = int.Parse(this.NumMiniCmb.Text.ToString());
				int max = int.Parse(this.NumMaxCmb.Text.ToString());
				// Reversed bounds are swapped, so 10 and 3 become min 3, max 10; both ends are
				// inclusive.
				if(min > max) {
					max = int.Parse(this.NumMiniCmb.Text.ToString());
					min = int.Parse(this.NumMaxCmb.Text.ToString());
				}

				foreach(DataRow dr in this.dispDt.Rows) {
					if(int.Parse(dr["NumCol"].ToString()) >= min
					&& int.Parse(dr["NumCol"].ToString()) <= max) {
						dr["checkCol"] = true;
					}
				}
			}
		}


		/// <summary>
		/// clearショートカットボタンがクリックされたとき、
		/// テキストボックスに文字列がなければ何もしない。
		/// 文字列が指定されているとき、
		/// テキストボックスの文字列を比較し、min,maxを決定する。
		/// min~max の番号を持つ行に対し、チェックを外す。
		/// </summary>
		private void areaClear_Click(object sender, RoutedEventArgs e) {
			// Same range rules as areaCheck_Click, but matching rows are unchecked.
			if(this.NumMiniCmb.Text != "" && this.NumMaxCmb.Text != "") {
				int min = int.Parse(this.NumMiniCmb.Text.ToString());
				int max = int.Parse(this.NumMaxCmb.Text.ToString());
				if(min > max) {
					max = int.Parse(this.NumMiniCmb.Text.ToString());
					min = int.Parse(this.NumMaxCmb.Text.ToString());
				}

				foreach(DataRow dr in this.dispDt.Rows) {
					if(int.Parse(dr["NumCol"].ToString()) >= min
					&& int.Parse(dr["NumCol"].ToString()) <= max) {
						dr["checkCol"] = false;
					}
				}
			}
		}


		/// <summary>
		/// validateボタンがクリックされたとき、
		/// コンボボックスに指定がなければ何もしない。
		/// 指定があるとき、
		/// コンボボックスの文字列と対象生徒の年・クラスを比較し、
		/// 一致する行に対してチェックを入れる。
		/// </summary>
		private void gradeClassCheck_Click(object sender, RoutedEventArgs e) {
			// Compares against the "N年M組" text built in Window_Loaded, so typed text must match
			// that format exactly.
			if(this.gradeClassCmb.Text != "") {
				foreach(DataRow dr in this.dispDt.Rows) {
					if(dr["年"].ToString() + "年" + dr["クラス"].ToString() + "組" == this.gradeClassCmb.Text) {
						dr["checkCol"] = true;
					}
				}
			}
		}


		/// <summary>
		/// clearショートカットボタンがクリックされたとき、
		/// コンボボックスに指定がなければ何もしない。
		/// 指定があるとき、
		/// コンボボックスの文字列と対象生徒の年・クラスを比較し、
		/// 一致する行に対してチェックを外す。
		/// </summary>
		private void gradeClassClear_Click(object sender, RoutedEventArgs e) {
			// Same matching as gradeClassCheck_Click, but matching rows are unchecked.
			if(this.gradeClassCmb.Text != "") {
				foreach(DataRow dr in this.dispDt.Rows) {
					if(dr["年"].ToString() + "年" + dr["クラス"].ToString() + "組" == this.gradeClassCmb.Text) {
						dr["checkCol"] = false;
					}
				}
			}
		}
		#endregion


		private void mergeReport_Checked(object sender, RoutedEventArgs e) {
			// Only for the 試験 unit type, checking merge re-enables the print options and defaults
			// to printBoth.
			if(this.mergeReport.IsChecked == true && this.dataunitTypeName == "試験") {
				this.printBoth.IsEnabled = true;
				this.printOne.IsEnabled = true;
				this.printBoth.IsChecked = true;
			}
		}


		private void mergeReport_Unchecked(object sender, RoutedEventArgs e) {
		}


		private List<DataRow> getSelectedDrList() {
			List<DataRow> tmpList = new List<DataRow>();
			// SelectedCells holds one entry per cell, so rows are de-duplicated and kept in
			// first-selected order.
			foreach(DataGridCellInfo tmpcell in this.dgSelectStudent.SelectedCells) {
				DataRowView tmprow = (DataRowView)tmpcell.Item;
				if(!tmpList.Contains(tmprow.Row)) {
					tmpList.Add(tmprow.Row);
				}
			}
			return (tmpList);
		}


		private void setCbxCheck(bool isChecked) {
			// Applies one state to every row that has any selected cell.
			List<DataRow> selectedDrList = this.getSelectedDrList();
			foreach(DataRow currentdr in selectedDrList) {
				currentdr["checkCol"] = isChecked;
			}
		}


		private void setCmbCategoryItem() {
			// Expects cmbCategory to have a selection and its key to be in categoryDict; the first
			// value is preselected when the list isn't empty.
			this.cmbCategoryItem.ItemsSource = this.categoryDict[this.cmbCategory.SelectedItem.ToString()];
			if(((List<string>)this.cmbCategoryItem.ItemsSource).Count > 0) {
				this.cmbCategoryItem.SelectedIndex = 0;
			}
		}


		private void CmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Before the combo is loaded the item list isn't filled here.
			if(this.cmbCategory.IsLoaded) {
				this.setCmbCategoryItem();
			}
		}


		private void CategoryCheck_Click(object sender, RoutedEventArgs e) {
			if(this.cmbCategory.SelectedItem != null && this.cmbCategoryItem.SelectedItem != null) {
				string columnName = this.cmbCategory.SelectedItem.ToString();
				string filterItem = this.cmbCategoryItem.SelectedItem.ToString();
				foreach(DataRow dr in this.dispDt.Rows) {
					// Exact text comparison; the "" entry matches rows whose value is empty or
					// DBNull, since both format as "".
					if(dr[columnName].ToString() == filterItem) {
						dr["checkCol"] = true;
					}
				}
			}
		}


		private void CategoryClear_Click(object sender, RoutedEventArgs e) {
			if(this.cmbCategory.SelectedItem != null && this.cmbCategoryItem.SelectedItem != null) {
				string columnName = this.cmbCategory.SelectedItem.ToString();
				string filterItem = this.cmbCategoryItem.SelectedItem.ToString();
				foreach(DataRow dr in this.dispDt.Rows) {
					if(dr[columnName].ToString() == filterItem) {
						dr["checkCol"] = false;
					}
				}
			}
		}


		private void cbxOutputStudent_Click(object sender, RoutedEventArgs e) {
			// The clicked checkbox's new state is copied to every row with a selected cell, so one
			// click can change several rows; with no selection, only the clicked binding changes.
			if(this.dgSelectStudent.SelectedCells.Count > 0) {
				bool isChecked = ((CheckBox)sender).IsChecked.Value;
				this.setCbxCheck(isChecked);
			}
		}


		private void cbxProperty_Checked(object sender, RoutedEventArgs e) {
			this.cbxProperty_SetEnable(this.lboxProperty);
		}

		private void cbxCategory_Checked(object sender, RoutedEventArgs e) {
			this.cbxProperty_SetEnable(this.lboxCategory);
		}

		/// <summary>
		///  targetListBoxを参照して、他のチェックボックスの状態を決める。
		/// </summary>
		/// <param name="targetListBox"></param>
		private void cbxProperty_SetEnable(ListBox targetListBox) {
			// Caps selections at five: once five or more items are checked, the unchecked ones are
			// disabled. With 5 of 8 checked, 3 items are greyed out; unchecking one re-enables all
			// of them.
			DataTable thisDt = (DataTable)targetListBox.DataContext;
			int checkCount = 0;
			foreach(DataRow dr in thisDt.Rows) {
				if(Convert.ToBoolean(dr["Chk"])) {
					checkCount++;
				}
			}
			// 5未満なら全ボタンをactive
			if(checkCount < 5) {
				foreach(DataRow dr in thisDt.Rows) {
					dr["Enable"] = true;
				}
			} else {
				foreach(DataRow dr in thisDt.Rows) {
					if(Convert.ToBoolean(dr["Chk"])) {
						dr["Enable"] = true;
					} else {
						dr["Enable"] = false;
					}
				}
			}
		}


		/// <summary>
		/// 「通知表出力設定」グループ内ラジオボタンのクリック処理
		/// </summary>
		private void PersonalReportType_simple_Checked(object sender, RoutedEventArgs e) {
			this.cbxSeparatePagesActivation();
		}

		/// <summary>
		/// 「通知表出力設定」グループ内ラジオボタンのクリック処理
		/// </summary>
		private void PersonalReportType_details_Checked(object sender, RoutedEventArgs e) {
			this.cbxSeparatePagesActivation();
		}

		/// <summary>
		/// 通知表出力設定の処理
		/// </summary>
		private void cbxSeparatePagesActivation() {
			// Leaving the detailed type also clears cbxSeparatePages, so the simple type is never
			// saved with separate pages set.
			if(this.personalReportType_details.IsChecked == true) {
				this.cbxSeparatePages.IsEnabled = true;
			} else {
				this.cbxSeparatePages.IsEnabled = false;
				this.cbxSeparatePages.IsChecked = false;
			}
		}

	}
}
