/*
 * Lets the user pick which report templates to generate for one test, then either writes the
 * reports to a local folder or uploads them to Google Classroom or Teams. The constructor only
 * stores context. Window_Loaded builds the checkboxes, records each box's archive path in
 * zipFilepathDictionary, and writes the name-list and option XML files that later dialogs and
 * report creation read. Output and upload handlers collect the checked boxes, and each one goes
 * through outputReport, which extracts the archive to a temporary directory and calls
 * CreateReportIF.CreateReport. IsEnabled is false while work runs, and Window_Closing refuses to
 * close in that state.
 */
using CommonConfirmerUI;
using Core;
using static Core.BaseDAO;
using Core.Exceptions;
using Core.Forms;
using Definition;
using ReportCreatorBL;
using ReportCreatorIF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using CustomSettingIF;
using ZipFileManager;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Xml.Xsl;
using Definition.QuestionSetting;
using System.Security.Principal;
using GoogleApiCore;
using System.Xml.Schema;
using System.Windows.Interop;
using MarkKun3.Properties;

namespace MarkKun3
{
	public partial class OutputWindow : Window
	{
		#region とありあえず変更してみたもの

		/// <summary>
		/// 接続文字列
		/// </summary>
		private string connectionString;

		/// <summary>
		/// シート情報エンティティ
		/// </summary>
		private SheetInfoEntity sheetInfoEntity;

		/// <summary>
		/// テストID
		/// </summary>
		private long testId;

		/// <summary>
		/// テストタイプ
		/// </summary>
		private string testType;

		/// <summary>
		/// テスト名
		/// </summary>
		private string testName;

		/// <summary>
		/// データ単位Entity
		/// </summary>
		private DataunitEntity dataUnitEntity;

		/// <summary>
		/// GGLCLSRMエンティティ
		/// </summary>
		private Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;
		#endregion

		#region 追加利用
		/// <summary>
		/// 出力CHECKBOX辞書
		/// </summary>
		private Dictionary<CheckBox, string> zipFilepathDictionary;

		/// <summary>
		/// 定型の帳票リスト
		/// </summary>
		private List<CheckBox> cbxList_Standard;

		/// <summary>
		/// カスタムの帳票リスト
		/// </summary>
		private List<CheckBox> cbxList_Customs;

		/// <summary>
		/// 定型帳票：グループ辞書
		/// </summary>
		private Dictionary<int, WrapPanel> wPanelDict_Standard;

		/// <summary>
		/// カスタム帳票：グループ辞書
		/// </summary>
		private Dictionary<int, WrapPanel> wPanelDict_Customs;

		/// <summary>
		/// Password handed to ZipFileManager.OpenZip for every report archive in outputReport, so
		/// every template archive must open with it.
		/// </summary>
		const string zipPassword = "Mrk3";

		/// <summary>
		/// 接続文字列_シート情報
		/// </summary>
		private string connectionString_SheetInfo;

		/// <summary>
		/// DBタイプ_シート情報
		/// </summary>
		private Core.BaseDAO.DBType dbType_SheetInfo;

		/// <summary>
		/// カスタムファイルのパス
		/// </summary>
		private string customSheetInfoDirectoryPath;

		/// <summary>
		/// 教科グループ関連のメソッドやプロパティ用
		/// </summary>
		private CommonConfirmerUI.subjectGroupMethodsUI sgM;

		/// <summary>
		/// 基本属性列名用のデータテーブル
		/// </summary>
		private DataTable basePropertiesDt;

		/// <summary>
		/// Path of outPutsetting.xml, two directory levels above customSheetInfoDirectoryPath.
		/// Window_Loaded rewrites it with the name list plus checkCol and NumCol; checkFileName,
		/// the settings dialog and the upload windows read it.
		/// </summary>
		private string xmlPass ;
		/// <summary>
		/// Path of choiceOutPutsetting.xml in the same folder as xmlPass; it holds the option
		/// tables and is passed to CreateReport and formPersonalRepoSetting.
		/// </summary>
		private string choiceXmlPass ;

		/// <summary>
		/// 名簿の親データ単位ID
		/// </summary>
		private long namelistParentDuId ;

		/// <summary>
		/// 名簿のキー属性名リスト
		/// </summary>
		private List<string> namelistKeyList;

		/// <summary>
		/// 自己採点か否か
		/// </summary>
		private bool isSelfCheck ;

		/// <summary>
		/// 名簿情報
		/// </summary>
		private DataTable newDt;
		/// <summary>
		/// Either a Google Classroom roster or a database name list, chosen in Window_Loaded; later
		/// passed to formPersonalRepoSetting.
		/// </summary>
		private Definition.NamelistEntity namelistEntity;

		#endregion

		/// <summary>
		/// ウィンドウがフレームレスか否かのbool
		/// </summary>
		private bool isFrameLess;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OutputWindow(SheetInfoEntity sheetInfoEntity, string settingConnectionString, long testID, string testType, string testName, DataunitEntity dataUnitEntity, string connectionString_SheetInfo, DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, DataTable basePropertiesDt, long namelistParentDuId, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess)
		{
			// Builds the XAML tree so named elements such as wPanel and btnUpload exist before
			// Window_Loaded adds to them or changes their visibility.
			InitializeComponent();

			// Only stores the arguments. All fields read by the button handlers (checkbox lists,
			// dictionary, sgM, XML paths) are set later in Window_Loaded, so no handler may run
			// before the window has loaded.
			this.sheetInfoEntity = sheetInfoEntity;
			this.connectionString = settingConnectionString;
			this.testId = testID;
			this.testType = testType;
			this.testName = testName;
			this.dataUnitEntity = dataUnitEntity;
			this.connectionString_SheetInfo = connectionString_SheetInfo;
			this.dbType_SheetInfo = dbType_SheetInfo;
			this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
			this.basePropertiesDt = basePropertiesDt;
			this.namelistParentDuId = namelistParentDuId;
			this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
			this.isFrameLess = isFrameLess;
		}

		/// <summary>
		/// ウィンドウのロード完了時
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//ライセンスの確認
			bool gotReportPack = Definition.License.License.GetLicense().CheckExistOption("ReportPack");

			//テストIDからデータ単位種別名を取得．（実施データは"テスト","模試データは"試験"）
			string dataunitTypeName = this.dataUnitEntity.GetDataunitTypeName(this.testId);

			//カスタマイズ帳票出力を実行すべきか調べる．
			string reportDirectoryPath = ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(dataUnitEntity, testId, CustomSettingDirectory.GetCustomSettingDirectoryPath());
			// When the report folder is set up for the customizing report creator, that creator is
			// shown instead and this window closes without building any checkboxes.
			if (CreateReportIF.CheckReportCreatorExeWindow(reportDirectoryPath))
			{
				//カスタマイズ帳票出力
				DisplayCustomizeReportCreatorWindow(reportDirectoryPath);
				//ウィンドウを閉じる
				Close();
				// Close does not stop the method, so the return is needed to skip the checkbox and
				// XML setup below.
				return;
			}

			// Null when CustomOutputProperty.xml is absent; the checkbox builders then start every
			// box checked instead of looking each one up.
			DataTable CustomOutputPropertyDt = getCustomOutputProperty(CustomSettingDirectory.GetCustomSettingDirectoryPath());
			DataTable ReportWindowDisplaySetting_Dt = OutputFilesGetterIF.GetOutputWindowDisplaySettingDt();
			EnumerableRowCollection<DataRow> GroupingItemSettingArray_Fillter = null;
			// Grouping mode is chosen when the display-setting table has at least one row for this
			// data unit type name; those filtered rows are passed on so the builder can place
			// boxes into groups.
			bool groupingMode = CheckOutputWindowDisplaySetting(dataunitTypeName, ReportWindowDisplaySetting_Dt, out GroupingItemSettingArray_Fillter);

			//チェックボックスの作成
			if (groupingMode)
			{
				// Both builders reset zipFilepathDictionary and cbxList_Standard and may switch
				// the type name to "自己採点" internally; that switch is local to the builder and does
				// not change dataunitTypeName here.
				this.createReportCheckBoxes_Grouping(dataunitTypeName, reportDirectoryPath, CustomOutputPropertyDt, GroupingItemSettingArray_Fillter);

			}
			else
			{
				createReportCheckBoxes(dataunitTypeName, reportDirectoryPath, CustomOutputPropertyDt);
			}

            // Empty when the license and option gates hid the standard panel and no custom files
            // exist. With no reports to offer, the window closes with a false result after an
            // informational message.
            if (zipFilepathDictionary == null || zipFilepathDictionary.Count == 0)
			{
				_ = MessageBox.Show("出力帳票設定ファイルが見つかりません。" + Environment.NewLine + "帳票出力をキャンセルします。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				// The caller opening this window with ShowDialog receives false, meaning nothing
				// was output.
				this.DialogResult = false;
				this.Close();
				return;
			}

			#region 指定テスト印伽／チェック欄／グループを印字／任意の文字列を印字／詳細設定のXML読込み用の処理
			// readDs collects every option table, whether read from choiceXmlPass or filled with
			// defaults, and the whole set is written back to choiceXmlPass at the end of this
			// method.
			DataSet readDs = new DataSet();
			// The Classroom roster is used only when a download entity was given and its roster
			// flag is set; otherwise the name list comes from the database through
			// connectionString.
			if (this.downloadDataEntity_GGLCLSRM != null && this.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
			{
				//Googleクラスルームの名簿を使用する
				this.namelistEntity = new Definition.NamelistEntity_GoogleClassroom(this.namelistParentDuId, this.downloadDataEntity_GGLCLSRM);
			}
			else
			{
				this.namelistEntity = new Definition.NamelistEntity(this.connectionString, this.namelistParentDuId, this.basePropertiesDt, this.dbType_SheetInfo);
			}
			// Copy keeps the columns added below out of the entity's own DisplayNamelistDt.
			this.newDt = this.namelistEntity.DisplayNamelistDt.Copy();
			// checkCol is an untyped (string) column, so the true assigned below is stored as
			// "True"; checkFileName relies on that text when it filters rows with ToString() ==
			// "True".
			this.newDt.Columns.Add("checkCol");
			this.newDt.Columns.Add("NumCol", typeof(int));

            // Numbers rows from 1 in table order, so a three-row list gets NumCol values 1, 2 and
            // 3, and every row starts selected.
            int i = 1;
            foreach (DataRow row in this.newDt.Rows)
            {
                row[this.newDt.Columns["checkCol"]] = true;
                row[this.newDt.Columns["NumCol"]] = i;
                i++;
            }
            // Key attribute names are kept for the upload windows and used to mark key columns in
            // the next loop.
            this.namelistKeyList = namelistEntity.GetKeyPropertyNameList();
            foreach(DataColumn column in newDt.Columns)
            {
                // Each column carries an isKey extended property, true when its name is in
                // namelistKeyList, so the table written with its schema keeps which columns are
                // keys.
                column.ExtendedProperties.Add("isKey", namelistKeyList.Contains(column.ColumnName));
            }

            //出力設定XMLのデフォルトのfileパスを取得する
            xmlPass = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outPutsetting.xml");
			// Both settings files sit two levels above customSheetInfoDirectoryPath; for example a
			// path C:\a\b\c gives C:\a\outPutsetting.xml and C:\a\choiceOutPutsetting.xml.
			choiceXmlPass = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "choiceOutPutsetting.xml");

			//出力するデータのみを書き出し
			this.newDt.WriteXml(this.xmlPass, XmlWriteMode.WriteSchema, true);

			//choiceXML初回分の作成と読み込み
			DataTable ChoiseOutPut = readDs.Tables.Add("choiceOutPut");
			// Table names here must match the element names tested against the saved XML below and
			// the names used later by readers such as checkFileName and formPersonalRepoSetting.
			DataTable ChoiseGraphOutPut = readDs.Tables.Add("choiceGraphOutPut");
			DataTable ChoisePrintOutPut = readDs.Tables.Add("choicePrintOutPut");
			DataTable ChoiseCategoryOutPut = readDs.Tables.Add("choiceCategoryOutPut");
			DataTable ScoringResultBinarization = readDs.Tables.Add("ScoringResultBinarization");
			DataTable ChoiseTotalScoringFrameOutPut = readDs.Tables.Add("choiceTotalScoringFrameOutPut");
			DataTable ChoiseCategoryScoringFrameOutPut = readDs.Tables.Add("choiceCategoryScoringFrameOutPut");

			//各設定項目でチェックときの値
			ChoiseGraphOutPut.Columns.Add("checkCol");
			// Option rows hold checkCol as the text "True" or "False" and itemName as the option
			// caption; none of these columns is typed as bool.
			ChoiseGraphOutPut.Columns.Add("itemName");

			//各設定項目で並び順と文字列
			ChoisePrintOutPut.Columns.Add("checkCol");
			ChoisePrintOutPut.Columns.Add("itemName");

			//各設定項目でチェックときの値
			ChoiseOutPut.Columns.Add("checkCol");
			ChoiseOutPut.Columns.Add("itemName");

			//各設定項目でチェックときの値
			ChoiseCategoryOutPut.Columns.Add("checkCol");
			ChoiseCategoryOutPut.Columns.Add("itemName");
			ScoringResultBinarization.Columns.Add("checkCol");
			ScoringResultBinarization.Columns.Add("itemName");

			ChoiseTotalScoringFrameOutPut.Columns.Add("checkCol");
			ChoiseTotalScoringFrameOutPut.Columns.Add("itemName");

			ChoiseCategoryScoringFrameOutPut.Columns.Add("checkCol");
			ChoiseCategoryScoringFrameOutPut.Columns.Add("itemName");

			//結果リストの出力設定用
			DataTable choiceReportSimpleOutput = readDs.Tables.Add("choiceReportSimpleOutput");
			// Result-list tables: choiceReportSimpleOutput has only checkCol, choiceUsedProperty
			// and choiceUsedCategory have a Chk column, and choiceResultListOutput has a bool Chk
			// column.
			DataTable choiceUsedProperty = readDs.Tables.Add("choiceUsedProperty");
			DataTable choiceUsedCategory = readDs.Tables.Add("choiceUsedCategory");
			DataTable choiceResultListOutput = readDs.Tables.Add("choiceResultListOutput");

			//PDF添付
			choiceReportSimpleOutput.Columns.Add("checkCol");

			//使用属性
			choiceUsedProperty.Columns.Add("Chk");

			//使用分類項目
			choiceUsedCategory.Columns.Add("Chk");

			//最新版集計ボタンの生成を受けて追加
			choiceResultListOutput.Columns.Add("Chk", typeof(bool));

			//出力設定XMLが同名前で置かれているのか日和る
			if (File.Exists(choiceXmlPass))
			{
				#region 同名前で置かれていた場合、そのままの状態で読み込ませる。
				//choiceXMLがすでに作成されていた場合読み込み
				XmlDocument xdoc = new XmlDocument();

				//XMLを読み込む
				using (var sr = new StreamReader(this.choiceXmlPass, Encoding.UTF8))
				using (var xr = XmlReader.Create(sr))
				{
					// The document is loaded only to get its text; table data is read afterwards
					// with DataTable.ReadXml on the same file.
					xdoc.Load(xr);
					xr.Close();
					sr.Close();
				}
				// Each table is read from the file only when its opening tag appears in this text;
				// otherwise it gets default rows. For example, a file without <choiceGraphOutPut>
				// leaves that table with one row, True / "グラフ出力".
				string innerStr = xdoc.InnerXml;

				if (innerStr.Contains("<choiceOutPut>"))
				{
					// Loads this table's saved rows from the shared file into the table already
					// created in readDs.
					readDs.Tables["choiceOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					// Default for missing statistics options: eight rows (average, own score rate,
					// overall average rate, deviation score, rank, number of examinees, highest
					// and lowest score), all "True".
					DataRow dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "平均点";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "得点率自分";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "得点率全体平均";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "偏差値";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "順位";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "受験者数";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "最高点";
					ChoiseOutPut.Rows.Add(dr);

					dr = ChoiseOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "最低点";
					ChoiseOutPut.Rows.Add(dr);
				}

				// The graph option defaults to one row, checked.
				if (innerStr.Contains("<choiceGraphOutPut>"))
				{
					readDs.Tables["choiceGraphOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					DataRow dr = ChoiseGraphOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "グラフ出力";
					ChoiseGraphOutPut.Rows.Add(dr);
				}

				if (innerStr.Contains("<choicePrintOutPut>"))
				{
					readDs.Tables["choicePrintOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					// Print defaults: combine score sheets "True", double-sided "True",
					// single-sided "False". checkFileName reads only the first row, so the combine
					// row must stay first.
					DataRow dr = ChoisePrintOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "成績表結合";
					ChoisePrintOutPut.Rows.Add(dr);

					dr = ChoisePrintOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "両面印刷";
					ChoisePrintOutPut.Rows.Add(dr);

					dr = ChoisePrintOutPut.NewRow();
					dr[0] = "False";
					dr[1] = "片面印刷";
					ChoisePrintOutPut.Rows.Add(dr);
				}

				if (innerStr.Contains("<choiceCategoryOutPut>"))
				{
					readDs.Tables["choiceCategoryOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					DataRow dr = ChoiseCategoryOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "分類項目別得点";
					ChoiseCategoryOutPut.Rows.Add(dr);
				}

				if (innerStr.Contains("<ScoringResultBinarization>"))
				{
					readDs.Tables["ScoringResultBinarization"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					DataRow dr = ScoringResultBinarization.NewRow();
					dr[0] = "True";
					dr[1] = "濃度調整画像の設定を適用する";
					ScoringResultBinarization.Rows.Add(dr);
				}

				if (innerStr.Contains("<choiceTotalScoringFrameOutPut>"))
				{
					readDs.Tables["choiceTotalScoringFrameOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					DataRow dr = ChoiseTotalScoringFrameOutPut.NewRow();
					// The total-score frame option is the only option table whose default row is
					// "False".
					dr[0] = "False";
					dr[1] = "合計得点の得点枠を出力する";
					ChoiseTotalScoringFrameOutPut.Rows.Add(dr);
				}

				if (innerStr.Contains("<choiceCategoryScoringFrameOutPut>"))
				{
					readDs.Tables["choiceCategoryScoringFrameOutPut"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					DataRow dr = ChoiseCategoryScoringFrameOutPut.NewRow();
					dr[0] = "True";
					dr[1] = "分類項目別の得点枠を出力する";
					ChoiseCategoryScoringFrameOutPut.Rows.Add(dr);
				}

				//以下追加項目
				if (innerStr.Contains("<choiceReportSimpleOutput>"))
				{
					readDs.Tables["choiceReportSimpleOutput"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					// This table has only a checkCol column, so its default row sets that one
					// value.
					DataRow dr = choiceReportSimpleOutput.NewRow();
					dr[0] = "True";
					choiceReportSimpleOutput.Rows.Add(dr);
				}

				// choiceUsedProperty and choiceUsedCategory get no default rows; when their tags
				// are missing they stay empty and are written back empty.
				if (innerStr.Contains("<choiceUsedProperty>"))
				{
					readDs.Tables["choiceUsedProperty"].ReadXml(this.choiceXmlPass);
				}

				if (innerStr.Contains("<choiceUsedCategory>"))
				{
					readDs.Tables["choiceUsedCategory"].ReadXml(this.choiceXmlPass);
				}

				if (innerStr.Contains("<choiceResultListOutput>"))
				{
					readDs.Tables["choiceResultListOutput"].ReadXml(this.choiceXmlPass);
				}
				else
				{
					// The result-list default is a single row with Chk false.
					DataRow dr = choiceResultListOutput.NewRow();
					dr[0] = "False";
					choiceResultListOutput.Rows.Add(dr);
				}
				#endregion
			}
			else
			{
				#region 同名前で置かれていなかった場合、デフォルトで作成し、読み込ませる。
				// Defaults used when no choice file exists yet. They repeat the per-table
				// fallbacks above, so a changed default has to be changed in both places.
				DataRow dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "平均点";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "得点率自分";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "得点率全体平均";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "偏差値";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "順位";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "受験者数";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "最高点";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "最低点";
				ChoiseOutPut.Rows.Add(dr);

				dr = ChoiseGraphOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "グラフ出力";
				ChoiseGraphOutPut.Rows.Add(dr);

				dr = ChoisePrintOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "成績表結合";
				ChoisePrintOutPut.Rows.Add(dr);

				dr = ChoisePrintOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "両面印刷";
				ChoisePrintOutPut.Rows.Add(dr);

				dr = ChoisePrintOutPut.NewRow();
				dr[0] = "False";
				dr[1] = "片面印刷";
				ChoisePrintOutPut.Rows.Add(dr);

				dr = choiceReportSimpleOutput.NewRow();
				dr[0] = "True";
				choiceReportSimpleOutput.Rows.Add(dr);

				dr = ChoiseCategoryOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "分類項目別得点";
				ChoiseCategoryOutPut.Rows.Add(dr);

				dr = ScoringResultBinarization.NewRow();
				dr[0] = "True";
				dr[1] = "濃度調整画像の設定を適用する";
				ScoringResultBinarization.Rows.Add(dr);

				dr = ChoiseTotalScoringFrameOutPut.NewRow();
				dr[0] = "False";
				dr[1] = "合計得点の得点枠を出力する";
				ChoiseTotalScoringFrameOutPut.Rows.Add(dr);

				dr = ChoiseCategoryScoringFrameOutPut.NewRow();
				dr[0] = "True";
				dr[1] = "分類項目別の得点枠を出力する";
				ChoiseCategoryScoringFrameOutPut.Rows.Add(dr);

				dr = choiceResultListOutput.NewRow();
				dr[0] = "False";
				choiceResultListOutput.Rows.Add(dr);
				#endregion
			}

			//Googleクラスルーム連携のアップロードボタンを表示する
			if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
				Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
			{
				// The Classroom and Teams upload buttons are made visible only for two specific
				// ApplicationDisplayName values, a data unit type of "テスト", and a license with the
				// GoogleClassRoom option; otherwise the XAML visibility stays.
				if (dataunitTypeName == "テスト" && Definition.License.License.GetLicense().CheckExistOption("GoogleClassRoom"))
				{
					this.btnUpload.Visibility = Visibility.Visible;
					this.btnUpload_Teams.Visibility = Visibility.Visible;
				}
			}
			//XMLを上書きで更新
			readDs.WriteXml(this.choiceXmlPass, XmlWriteMode.WriteSchema);
			#endregion
		}

		/// <summary>
		/// Returns true when the table is non-null and at least one row's TestOrExam value, cast to
		/// Definition.Enums.TestOrExam and turned into its member name, equals dataunitTypeName.
		/// The out value is null for a null table; otherwise it is the filtered query, even when
		/// empty.
		/// </summary>
		private bool CheckOutputWindowDisplaySetting(string dataunitTypeName, DataTable GroupingItemSettingDt, out EnumerableRowCollection<DataRow> GroupingItemSettingArray_Fillter)
		{
			bool groupingMode = false;
			GroupingItemSettingArray_Fillter = null;
			if (GroupingItemSettingDt != null)
			{
				// The query is deferred, so it is evaluated again each time a caller enumerates
				// it, such as the Any() below and the Where calls in
				// createReportCheckBoxes_Grouping.
				GroupingItemSettingArray_Fillter =
					(
					from r in GroupingItemSettingDt.AsEnumerable()
					where ((Definition.Enums.TestOrExam)r.Field<int>("TestOrExam")).ToString() == dataunitTypeName
					select r
					);
				if (GroupingItemSettingArray_Fillter != null && GroupingItemSettingArray_Fillter.Any())
				{
					groupingMode = true;
				}
			}
			return groupingMode;
		}

		/// <summary>
		/// Reads CustomOutputProperty.xml from the given directory into a new DataTable, which
		/// needs the file to carry its own schema; returns null when the file is absent.
		/// </summary>
		private DataTable getCustomOutputProperty(string xmlDirectoryPath)
		{
			DataTable result = null;
			string filePath = Path.Combine(xmlDirectoryPath, "CustomOutputProperty.xml");
			if (File.Exists(filePath))
			{
				result = new DataTable();
				result.ReadXml(filePath);
			}

			return result;
		}

		/// <summary>
		/// True when at least one row of the given ReportType has isChecked true. For example,
		/// "Customs" rows that are all false give false, and the custom toggle button then starts
		/// as "check all".
		/// </summary>
		private bool getContainsIsChecked(string reportType, DataTable CustomOutputPropertyDt)
		{
			bool result = false;

			EnumerableRowCollection<DataRow> filterKyakuten = from a in CustomOutputPropertyDt.AsEnumerable()
																			where a.Field<string>("ReportType") == reportType
																				&& a.Field<bool>("isChecked") == true
																				select a;

			// Count() runs the whole query; any non-zero count means at least one checked row of
			// this type.
			if (filterKyakuten.Count() > 0)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Looks up the saved checked state for one file. Exactly one matching row is required: no
		/// row, or two rows with the same fileName and ReportType, leaves the box unchecked even if
		/// those rows say true.
		/// </summary>
		private bool getIsCheckedFromCustomOutputProperty(string fileName, string reportType, DataTable CustomOutputPropertyDt)
		{
			bool result = false;

			EnumerableRowCollection<DataRow> filterKyakuten = from a in CustomOutputPropertyDt.AsEnumerable()
																			where a.Field<string>("fileName") == fileName
																				&& a.Field<string>("ReportType") == reportType
																				select a;

			// A single match supplies its isChecked value directly.
			if(filterKyakuten.Count() == 1)
			{
				result = filterKyakuten.First().Field<bool>("isChecked");
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// 帳票のチェックボックスを作成する．
		/// </summary>
		/// <param name="dataunitTypeName">データ単位種別名</param>
		private void createReportCheckBoxes(string dataunitTypeName, string reportDirectoryPath, DataTable CustomOutputPropertyDt)
		{
			// Resets the map from checkbox to archive path and the standard list. cbxList_Customs
			// is created only when custom files exist, so it stays null otherwise and every reader
			// checks it for null.
			zipFilepathDictionary = new Dictionary<CheckBox, string>();
			cbxList_Standard = new List<CheckBox>();

			DataRow[] dr = new DataRow[1];
			// Any option row for this test whose type is '自己採点シート' makes it a self-check test. The
			// type name then becomes "自己採点", which selects the file set, the caption prefix that
			// is removed, and the settings buttons below.
			dr = dataUnitEntity.OptionDt.Select("DATAUNITID = '" + testId + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");

			if (dr.Length != 0)
			{
				dataunitTypeName = "自己採点";
				isSelfCheck = true;
			}
			else
			{
				isSelfCheck = false;
			}
			//帳票を作成する．
			string[] array_Standard = OutputFilesGetterIF.GetFiles_Standard(dataunitTypeName);
			// Custom archive paths from the report folder; null means no custom panel is built.
			string[] array_Customs = OutputFilesGetterIF.GetFiles_Customs(dataunitTypeName, reportDirectoryPath);

			// The standard panel needs optionCecker to pass. For the two display names tested
			// below, a non-free license edition is also required; any other display name skips
			// that second requirement.
			if(OutputFilesGetterIF.optionCecker(this.sheetInfoEntity,this.dataUnitEntity,this.testId))
            {
				//ぎりぎり制限項目
				if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "らく点マークくん3" && ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "MarkKun3") ||
					(
						(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
						Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free
					)
				)
				{
					#region 定型帳票作成枠
					// Border and vertical WrapPanel hold the toggle button first, then one
					// checkbox per standard archive.
					Border wPanel_borderStandard = new Border();
					wPanel_borderStandard.BorderBrush = Brushes.DarkGray;
					wPanel_borderStandard.BorderThickness = new Thickness(2);
					wPanel_borderStandard.Margin = new Thickness(10, 10, 10, 10);

					WrapPanel wPanel_reportStandard = new WrapPanel();
					wPanel_reportStandard.Orientation = Orientation.Vertical;
					wPanel_reportStandard.Margin = new Thickness(10, 10, 10, 10);
					wPanel_borderStandard.Child = wPanel_reportStandard;

					Button btn_reportAllClickStandard = new Button();
					btn_reportAllClickStandard.Name = "standardButton";
					btn_reportAllClickStandard.Width = 150;
					btn_reportAllClickStandard.Height = 25;
					btn_reportAllClickStandard.Margin = new Thickness(10, 10, 10, 10);
					// btnStandard_Click decides between checking and unchecking every box from
					// this button's current caption.
					btn_reportAllClickStandard.Click += new RoutedEventHandler(btnStandard_Click);
					btn_reportAllClickStandard.IsEnabled = true;
					wPanel_reportStandard.Children.Add(btn_reportAllClickStandard);

					//チェックボックスを作成し，帳票ウィンドウのStackPanelに加える．
					foreach (string zipFilepath in array_Standard)
					{
						string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipFilepath);

						CheckBox reportStandard = new CheckBox();
						// The checkbox Name is the file name without "・". outputReport later uses
						// the Name as the name of the temporary extraction directory.
						reportStandard.Name = fileNameWithoutExtension.Replace("・", "");
						// The caption drops a leading "r", two digits, the type name and "_". For
						// example "r01テスト_個人成績表" with type "テスト" shows "個人成績表", the exact text
						// that btnOutpuClick and showChildWindow compare against.
						reportStandard.Content = Regex.Replace(fileNameWithoutExtension, @"^r\d{2}" + dataunitTypeName + "_", "");
						reportStandard.Width = 200;
						reportStandard.Height = 15;
						reportStandard.Margin = new Thickness(10, 10, 10, 10);
						// With no saved property table every box starts checked; otherwise the box
						// is checked only when exactly one saved "Standard" row for this file name
						// says so.
						if (CustomOutputPropertyDt == null)
						{
							reportStandard.IsChecked = true;
						}
						else
						{
							reportStandard.IsChecked = getIsCheckedFromCustomOutputProperty(fileNameWithoutExtension, "Standard", CustomOutputPropertyDt);
						}
						reportStandard.IsEnabled = true;
						wPanel_reportStandard.Children.Add(reportStandard);
						// The dictionary is keyed by the CheckBox instance, and outputReport looks
						// up the archive path with the same instance, so a box must be registered
						// here before it can be output.
						this.zipFilepathDictionary.Add(reportStandard, zipFilepath);
						cbxList_Standard.Add(reportStandard);
					}

					wPanel.Children.Add(wPanel_borderStandard);

					// The caption reflects the initial state: "uncheck all" if any box is checked,
					// "check all" if none is. The toggle handler reads this caption as its state.
					var checkedStamdardCount = from c in cbxList_Standard.AsEnumerable() where c.IsChecked == true select c;

					if (checkedStamdardCount.Count() > 0)
					{
						btn_reportAllClickStandard.Content = "全てのチェックを外す";
					}
					else
					{
						btn_reportAllClickStandard.Content = "全てのチェックを付ける";
					}
					#endregion
				}
			}

			//カスタマイズした定型帳票
			if (array_Customs != null)
			{
				#region カスタム帳票のチェックボックス作成
				// Created even when the custom array is empty, so a non-null array always yields a
				// non-null list and a panel containing just the toggle button.
				cbxList_Customs = new List<CheckBox>();

				WrapPanel wPanel_reportCustoms = new WrapPanel();
				wPanel_reportCustoms.Orientation = Orientation.Vertical;
				wPanel_reportCustoms.Margin = new Thickness(10, 10, 10, 10);

				Border wPanel_borderCustoms = new Border();
				wPanel_borderCustoms.BorderBrush = Brushes.DarkGray;
				wPanel_borderCustoms.BorderThickness = new Thickness(2);
				wPanel_borderCustoms.Margin = new Thickness(10, 10, 10, 10);
				wPanel_borderCustoms.Child = wPanel_reportCustoms;

				Button btn_reportAllClickCustoms = new Button();
				// The custom toggle button shares the name "standardButton", but its behavior
				// comes from the Click handler wired below, not from the name.
				btn_reportAllClickCustoms.Name = "standardButton";
				// This initial caption is provisional; it is overwritten after the boxes are
				// built, based on how many actually ended up checked.
				if (CustomOutputPropertyDt != null && getContainsIsChecked("Customs", CustomOutputPropertyDt) == false)
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを付ける";
				}
				else
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを外す";
				}
				btn_reportAllClickCustoms.Width = 150;
				btn_reportAllClickCustoms.Height = 25;
				btn_reportAllClickCustoms.Margin = new Thickness(10, 10, 10, 10);
				btn_reportAllClickCustoms.Click += new RoutedEventHandler(btnCustoms_Click);
				btn_reportAllClickCustoms.IsEnabled = true;
				wPanel_reportCustoms.Children.Add(btn_reportAllClickCustoms);

				foreach (string zipFilepath in array_Customs)
				{
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipFilepath);

					CheckBox reportCustoms = new CheckBox();
					// Unlike standard boxes, the custom Name keeps the file name unchanged, and no
					// Width is set.
					reportCustoms.Name = fileNameWithoutExtension;
					reportCustoms.Content = Regex.Replace(fileNameWithoutExtension, @"^r\d{2}" + dataunitTypeName + "_", "");
					reportCustoms.Height = 15;
					reportCustoms.Margin = new Thickness(10, 10, 10, 10);
					if (CustomOutputPropertyDt == null)
					{
						reportCustoms.IsChecked = true;
					}
					else
					{
						reportCustoms.IsChecked = getIsCheckedFromCustomOutputProperty(fileNameWithoutExtension, "Customs", CustomOutputPropertyDt);
					}
					reportCustoms.IsEnabled = true;
					wPanel_reportCustoms.Children.Add(reportCustoms);
					this.zipFilepathDictionary.Add(reportCustoms, zipFilepath);
					cbxList_Customs.Add(reportCustoms);
				}

				this.wPanel.Children.Add(wPanel_borderCustoms);

				// Same rule as the standard panel: one checked custom box makes the caption
				// "uncheck all".
				var checkedCustomsCount = from c in cbxList_Customs.AsEnumerable() where c.IsChecked == true select c;

				if (checkedCustomsCount.Count() > 0)
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを外す";
				}
				else
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを付ける";
				}
				#endregion
			}

			//ボタン付近
			//ライセンスが無料版ではない場合は、ボタンを追加
			if (Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free)
			{
				// Subject-group setting buttons are built only for non-free editions and for "試験"
				// or self-check tests; sgM is set only here, and the dialogs opened by these
				// buttons use it.
				if (dataunitTypeName == "試験" || dataunitTypeName == "自己採点")
				{
					#region SubjectGroup設定項目追加
					//試験の場合でもファイルがなければ作らないとだめ
					string tmpSubGroupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "outputSettingMrk.xmsl");
					string tmpSubeGroupSchePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "outputSettingMrk.xssd");
					// Whether the file exists is recorded before subjectGroupMethodsUI is
					// constructed, because saveXml below writes the file and it would exist by the
					// time of a later check.
					bool isNewSubGroupFile = false;
					if (!File.Exists(tmpSubGroupPath))
					{
						isNewSubGroupFile = true;
					}

					sgM = new CommonConfirmerUI.subjectGroupMethodsUI(tmpSubGroupPath, tmpSubeGroupSchePath, this.dataUnitEntity, this.connectionString, this.sheetInfoEntity, this.testId, this.isSelfCheck, false);

					#region 数値入力に必要なWrapPanelを取得して、数値入力ボタンをおいて返還する。

					WrapPanel tmpBtnWPanel = new WrapPanel();
					tmpBtnWPanel.Orientation = Orientation.Vertical;
					tmpBtnWPanel.Margin = new Thickness(10, 10, 10, 10);
					// For normal tests, subject data and the output table are built only when the
					// settings file is new, while subject groups, exam types and past exams are
					// reset on every load. Self-check tests always reload their own subject data.
					if (!this.isSelfCheck)
					{
						//設定ファイルがない場合のみ、科目データと出力設定を作成する。
						if (isNewSubGroupFile)
						{
							sgM.getKamokudt(testId, null);
						}
						sgM.resetSubjectGroupDt();
						sgM.resetExamTypeDt();
						sgM.resetOldExam();
						if (isNewSubGroupFile)
						{
							sgM.resetOutPutDt();
						}

					}
					else
					{
						sgM.getSelfCheckKamokuDt(testId, null);
					}
					// Saves the prepared settings so the setting dialogs and report creation read
					// the same file.
					sgM.saveXml();

					Button subjectGroupSettingbtn = new Button();
					subjectGroupSettingbtn.Name = "subjectGroupSettingbt";
					subjectGroupSettingbtn.Content = "教科グループ設定";
					subjectGroupSettingbtn.Width = 150;
					subjectGroupSettingbtn.Height = 30;
					subjectGroupSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					// Every setting button shares settingBtn_Click, which dispatches on the
					// caption text, so renaming a caption here also requires changing
					// showChildWindow.
					subjectGroupSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(subjectGroupSettingbtn);

					Button examTypeSettingbtn = new Button();
					examTypeSettingbtn.Name = "examTypeSettingbt";
					examTypeSettingbtn.Content = "受験型設定";
					examTypeSettingbtn.Width = 150;
					examTypeSettingbtn.Height = 30;
					examTypeSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					examTypeSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(examTypeSettingbtn);

					Button printPatternSettingbtn = new Button();
					printPatternSettingbtn.Name = "printPatternSettingbt";
					printPatternSettingbtn.Content = "出力パターン設定";
					printPatternSettingbtn.Width = 150;
					printPatternSettingbtn.Height = 30;
					printPatternSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					printPatternSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(printPatternSettingbtn);

					Button oldExamSettingbtn = new Button();
					oldExamSettingbtn.Name = "oldExamSettingbt";
					oldExamSettingbtn.Content = "過去試験設定";
					oldExamSettingbtn.Width = 150;
					oldExamSettingbtn.Height = 30;
					oldExamSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					oldExamSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(oldExamSettingbtn);

					Button outPutPersonalRepoSettingbt = new Button();
					outPutPersonalRepoSettingbt.Name = "outPutPersonalRepoSettingbt";
					TextBlock outPutTextblock = new TextBlock();
					outPutTextblock.Text = "出力設定";
					outPutPersonalRepoSettingbt.Content = "出力設定";
					outPutPersonalRepoSettingbt.Width = 150;
					outPutPersonalRepoSettingbt.Height = 30;
					outPutPersonalRepoSettingbt.Margin = new Thickness(10, 10, 10, 10);
					outPutPersonalRepoSettingbt.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(outPutPersonalRepoSettingbt);

					this.wPanel.Children.Add(tmpBtnWPanel);

					#endregion
					#endregion
				}
			}
			// "テスト" units on non-free editions get only the output-setting button. A self-check
			// test has already been renamed to "自己採点" and is not included here.
			if (Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free && dataunitTypeName == "テスト")
			{
				#region 出力設定ボタン表示用のWrapPanalを作成し、表示
				WrapPanel tmpWrappanel = new WrapPanel();
				tmpWrappanel.Orientation = Orientation.Vertical;
				tmpWrappanel.Margin = new Thickness(10, 10, 10, 10);

				TextBlock outPutTextblock = new TextBlock();
				outPutTextblock.Text = "出力設定";
				Button outPutPersonalRepoSettingbt = new Button();
				outPutPersonalRepoSettingbt.Name = "outPutPersonalRepoSettingbt";
				outPutPersonalRepoSettingbt.Content = "出力設定";
				outPutPersonalRepoSettingbt.Width = 150;
				outPutPersonalRepoSettingbt.Height = 30;
				outPutPersonalRepoSettingbt.Margin = new Thickness(10, 10, 10, 10);
				outPutPersonalRepoSettingbt.Click += settingBtn_Click;
				tmpWrappanel.Children.Add(outPutPersonalRepoSettingbt);

				wPanel.Children.Add(tmpWrappanel);
				#endregion
			}
		}

		/// <summary>
		/// Grouping variant of createReportCheckBoxes: standard boxes are placed into numbered
		/// group panels described by the filtered display-setting rows, combined tests lose the
		/// scoring-result PDF template, and the subject-group settings are always rebuilt. Custom
		/// boxes and the output-setting button are built as in the flat variant.
		/// </summary>
		private void createReportCheckBoxes_Grouping(string dataunitTypeName, string reportDirectoryPath, DataTable CustomOutputPropertyDt, EnumerableRowCollection<DataRow> GroupingItemSettingArray_Fillter)
		{
			zipFilepathDictionary = new Dictionary<CheckBox, string>();
			cbxList_Standard = new List<CheckBox>();

			DataRow[] dr = new DataRow[1];
			dr = dataUnitEntity.OptionDt.Select("DATAUNITID = '" + testId + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");

			if (dr.Length != 0)
			{
				dataunitTypeName = "自己採点";
				isSelfCheck = true;
			}
			else
			{
				isSelfCheck = false;
			}
			//帳票を作成する．
			string[] array_Standard = OutputFilesGetterIF.GetFiles_Standard(dataunitTypeName);
			string[] array_Customs = OutputFilesGetterIF.GetFiles_Customs(dataunitTypeName, reportDirectoryPath);

			//データ単位項目：合同テストか否か
			string analysisOptionValue = this.dataUnitEntity.GetOptionValue2(testId, "isCombineTest");
			// An empty isCombineTest value counts as false; any other value goes to Boolean.Parse,
			// so only "true" or "false" text in any letter case is accepted, and other text
			// throws.
			bool flag_analysis = (analysisOptionValue.Length > 0) ? Boolean.Parse(analysisOptionValue) : false;

			// For combined tests, every standard archive path containing "採点結果PDF" is removed
			// before any checkbox is created.
			if(flag_analysis)
            {
				//合同テストの場合は採点結果PDFを表示させないように配列から除去する
				array_Standard = array_Standard.Where(x => !x.Contains("採点結果PDF")).ToArray();
			}

			if (OutputFilesGetterIF.optionCecker(this.sheetInfoEntity, this.dataUnitEntity, this.testId))
			{
				//ぎりぎり制限項目
				if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "らく点マークくん3" && ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "MarkKun3") ||
					(
						(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
						Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free
					)
				)
				{
					#region 定型帳票作成枠
					Border wPanel_borderStandard = new Border();
					wPanel_borderStandard.BorderBrush = Brushes.DarkGray;
					wPanel_borderStandard.BorderThickness = new Thickness(2);
					wPanel_borderStandard.Margin = new Thickness(10, 10, 10, 10);

					WrapPanel wPanel_reportStandard = new WrapPanel();
					wPanel_reportStandard.Orientation = Orientation.Vertical;
					wPanel_reportStandard.Margin = new Thickness(10, 10, 10, 10);
					wPanel_borderStandard.Child = wPanel_reportStandard;

					Button btn_reportAllClickStandard = new Button();
					btn_reportAllClickStandard.Name = "standardButton";
					btn_reportAllClickStandard.Width = 150;
					btn_reportAllClickStandard.Height = 25;
					btn_reportAllClickStandard.Margin = new Thickness(10, 10, 10, 10);
					btn_reportAllClickStandard.Click += new RoutedEventHandler(btnStandard_Click);
					btn_reportAllClickStandard.IsEnabled = true;
					wPanel_reportStandard.Children.Add(btn_reportAllClickStandard);



					// Rows with standardOrCustom equal to 1 describe the standard panel; the
					// custom panel does not use grouping.
					var StandardGroupingItemSettingArray_Fillter = GroupingItemSettingArray_Fillter.Where(r => r.Field<int>("standardOrCustom") == 1);

					//グループ定義が1件以上あれば、グループ化モード
					if (StandardGroupingItemSettingArray_Fillter.Any())
					{

						// Distinct group numbers, in the order they first appear in the rows, each
						// become one bordered WrapPanel inside the standard panel.
						var g_NoArr = StandardGroupingItemSettingArray_Fillter.AsEnumerable().Select(r => (r.Field<int>("groupNo"))).Distinct();
						this.wPanelDict_Standard = this.createWrapPanel_Group(g_NoArr, wPanel_reportStandard);
						// Files with no matching row are put into group 1, so the group numbers
						// must include 1 or the dictionary lookup in setCheckBox_Grouping throws.
						setCheckBox_Grouping(array_Standard, dataunitTypeName, CustomOutputPropertyDt, ref cbxList_Standard, StandardGroupingItemSettingArray_Fillter, this.wPanelDict_Standard);
					}
					else
					{
						// With no standard group rows, boxes are placed flat, as in the
						// non-grouping builder.
						setCheckBox(array_Standard, dataunitTypeName, CustomOutputPropertyDt, wPanel_reportStandard, ref cbxList_Standard);
					}

					this.wPanel.Children.Add(wPanel_borderStandard);

					var checkedStamdardCount = from c in cbxList_Standard.AsEnumerable() where c.IsChecked == true select c;

					if (checkedStamdardCount.Count() > 0)
					{
						btn_reportAllClickStandard.Content = "全てのチェックを外す";
					}
					else
					{
						btn_reportAllClickStandard.Content = "全てのチェックを付ける";
					}
					#endregion
				}

			}
			//カスタマイズした定型帳票
			if (array_Customs != null)
			{
				#region カスタム帳票のチェックボックス作成
				cbxList_Customs = new List<CheckBox>();

				WrapPanel wPanel_reportCustoms = new WrapPanel();
				wPanel_reportCustoms.Orientation = Orientation.Vertical;
				wPanel_reportCustoms.Margin = new Thickness(10, 10, 10, 10);

				Border wPanel_borderCustoms = new Border();
				wPanel_borderCustoms.BorderBrush = Brushes.DarkGray;
				wPanel_borderCustoms.BorderThickness = new Thickness(2);
				wPanel_borderCustoms.Margin = new Thickness(10, 10, 10, 10);
				wPanel_borderCustoms.Child = wPanel_reportCustoms;

				Button btn_reportAllClickCustoms = new Button();
				btn_reportAllClickCustoms.Name = "standardButton";
				if (CustomOutputPropertyDt != null && getContainsIsChecked("Customs", CustomOutputPropertyDt) == false)
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを付ける";
				}
				else
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを外す";
				}
				btn_reportAllClickCustoms.Width = 150;
				btn_reportAllClickCustoms.Height = 25;
				btn_reportAllClickCustoms.Margin = new Thickness(10, 10, 10, 10);
				btn_reportAllClickCustoms.Click += new RoutedEventHandler(btnCustoms_Click);
				btn_reportAllClickCustoms.IsEnabled = true;
				wPanel_reportCustoms.Children.Add(btn_reportAllClickCustoms);

				foreach (string zipFilepath in array_Customs)
				{
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipFilepath);

					CheckBox reportCustoms = new CheckBox();
					reportCustoms.Name = fileNameWithoutExtension;
					reportCustoms.Content = Regex.Replace(fileNameWithoutExtension, @"^r\d{2}" + dataunitTypeName + "_", "");
					reportCustoms.Height = 15;
					reportCustoms.Margin = new Thickness(10, 10, 10, 10);
					if (CustomOutputPropertyDt == null)
					{
						reportCustoms.IsChecked = true;
					}
					else
					{
						reportCustoms.IsChecked = getIsCheckedFromCustomOutputProperty(fileNameWithoutExtension, "Customs", CustomOutputPropertyDt);
					}
					reportCustoms.IsEnabled = true;
					wPanel_reportCustoms.Children.Add(reportCustoms);
					this.zipFilepathDictionary.Add(reportCustoms, zipFilepath);
					cbxList_Customs.Add(reportCustoms);
				}

				this.wPanel.Children.Add(wPanel_borderCustoms);

				var checkedCustomsCount = from c in cbxList_Customs.AsEnumerable() where c.IsChecked == true select c;

				if (checkedCustomsCount.Count() > 0)
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを外す";
				}
				else
				{
					btn_reportAllClickCustoms.Content = "全てのチェックを付ける";
				}
				#endregion
			}

			//ボタン付近
			//ライセンスが無料版ではない場合は、ボタンを追加
			if (Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free)
			{
				if (dataunitTypeName == "試験" || dataunitTypeName == "自己採点")
				{
					#region SubjectGroup設定項目追加
					string tmpSubGroupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "outputSettingMrk.xmsl");
					string tmpSubeGroupSchePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "outputSettingMrk.xssd");

					// Unlike the non-grouping builder, the reset branch below runs getKamokudt and
					// resetOutPutDt on every load, not only when the settings file is new.
					sgM = new CommonConfirmerUI.subjectGroupMethodsUI(tmpSubGroupPath, tmpSubeGroupSchePath, this.dataUnitEntity, this.connectionString, this.sheetInfoEntity, this.testId, this.isSelfCheck, false);

					#region 数値入力に必要なWrapPanelを取得して、数値入力ボタンをおいて返還する。

					WrapPanel tmpBtnWPanel = new WrapPanel();
					tmpBtnWPanel.Orientation = Orientation.Vertical;
					tmpBtnWPanel.Margin = new Thickness(10, 10, 10, 10);
					if (!this.isSelfCheck)
					{
						sgM.getKamokudt(testId, null);
						sgM.resetSubjectGroupDt();
						sgM.resetExamTypeDt();
						sgM.resetOldExam();
						sgM.resetOutPutDt();

					}
					else
					{
						sgM.getSelfCheckKamokuDt(testId, null);
					}
					sgM.saveXml();

					Button subjectGroupSettingbtn = new Button();
					subjectGroupSettingbtn.Name = "subjectGroupSettingbt";
					subjectGroupSettingbtn.Content = "教科グループ設定";
					subjectGroupSettingbtn.Width = 150;
					subjectGroupSettingbtn.Height = 30;
					subjectGroupSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					subjectGroupSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(subjectGroupSettingbtn);

					Button examTypeSettingbtn = new Button();
					examTypeSettingbtn.Name = "examTypeSettingbt";
					examTypeSettingbtn.Content = "受験型設定";
					examTypeSettingbtn.Width = 150;
					examTypeSettingbtn.Height = 30;
					examTypeSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					examTypeSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(examTypeSettingbtn);

					Button printPatternSettingbtn = new Button();
					printPatternSettingbtn.Name = "printPatternSettingbt";
					printPatternSettingbtn.Content = "出力パターン設定";
					printPatternSettingbtn.Width = 150;
					printPatternSettingbtn.Height = 30;
					printPatternSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					printPatternSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(printPatternSettingbtn);

					Button oldExamSettingbtn = new Button();
					oldExamSettingbtn.Name = "oldExamSettingbt";
					oldExamSettingbtn.Content = "過去試験設定";
					oldExamSettingbtn.Width = 150;
					oldExamSettingbtn.Height = 30;
					oldExamSettingbtn.Margin = new Thickness(10, 10, 10, 10);
					oldExamSettingbtn.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(oldExamSettingbtn);

					Button outPutPersonalRepoSettingbt = new Button();
					outPutPersonalRepoSettingbt.Name = "outPutPersonalRepoSettingbt";
					TextBlock outPutTextblock = new TextBlock();
					outPutTextblock.Text = "出力設定";
					outPutPersonalRepoSettingbt.Content = "出力設定";
					outPutPersonalRepoSettingbt.Width = 150;
					outPutPersonalRepoSettingbt.Height = 30;
					outPutPersonalRepoSettingbt.Margin = new Thickness(10, 10, 10, 10);
					outPutPersonalRepoSettingbt.Click += settingBtn_Click;
					tmpBtnWPanel.Children.Add(outPutPersonalRepoSettingbt);

					this.wPanel.Children.Add(tmpBtnWPanel);

					#endregion
					#endregion
				}
			}
			if (Definition.License.License.GetLicense().AppEdition != Definition.License.Enums.AppEdition.free && dataunitTypeName == "テスト")
			{
				var outPutCheckbox = GroupingItemSettingArray_Fillter.Where(r => r.Field<string>("checkboxName") == "出力設定");

				#region 出力設定ボタン表示用のWrapPanalを作成し、表示
				WrapPanel tmpWrappanel = new WrapPanel();
				tmpWrappanel.Orientation = Orientation.Vertical;
				tmpWrappanel.Margin = new Thickness(10, 10, 10, 10);


				Button outPutPersonalRepoSettingbt = new Button();
				outPutPersonalRepoSettingbt.Name = "outPutPersonalRepoSettingbt";
				outPutPersonalRepoSettingbt.Content = "出力設定";
				outPutPersonalRepoSettingbt.Width = 150;
				outPutPersonalRepoSettingbt.Height = 30;
				outPutPersonalRepoSettingbt.Margin = new Thickness(10, 10, 10, 10);
				outPutPersonalRepoSettingbt.Click += settingBtn_Click;
				tmpWrappanel.Children.Add(outPutPersonalRepoSettingbt);

				wPanel.Children.Add(tmpWrappanel);
				#endregion
			}
		}

		/// <summary>
		/// Adds one setting button with the given caption and width to a panel, wired to
		/// settingBtn_Click like the buttons built inline.
		/// </summary>
		private void setBtn(int btnWidth, WrapPanel wpPanel, string btnText)
		{
			Button outPutPersonalRepoSettingbt = new Button();
			outPutPersonalRepoSettingbt.Name = "outPutPersonalRepoSettingbt";
			outPutPersonalRepoSettingbt.Content = btnText;
			outPutPersonalRepoSettingbt.Width = btnWidth;
			outPutPersonalRepoSettingbt.Height = 30;
			outPutPersonalRepoSettingbt.Margin = new Thickness(10, 10, 10, 10);
			outPutPersonalRepoSettingbt.Click += settingBtn_Click;
			wpPanel.Children.Add(outPutPersonalRepoSettingbt);
		}

		/// <summary>
		/// Flat placement: for each archive it creates a checkbox with the stripped Name and
		/// caption, sets the saved or default checked state, then registers it in the panel,
		/// zipFilepathDictionary and the given list.
		/// </summary>
		private void setCheckBox(string[] files, string dataunitTypeName, DataTable CustomOutputPropertyDt, WrapPanel tmpWPanel, ref List<CheckBox> cbxList)
		{
			//チェックボックスを作成し，帳票ウィンドウのWrapPanelに加える．
			foreach (string zipFilepath in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipFilepath);

				CheckBox reportStandard = new CheckBox();
				reportStandard.Name = fileNameWithoutExtension.Replace("・", "");
				reportStandard.Content = Regex.Replace(fileNameWithoutExtension, @"^r\d{2}" + dataunitTypeName + "_", "");
				reportStandard.Width = 200;
				reportStandard.Height = 15;
				reportStandard.Margin = new Thickness(10, 10, 10, 10);
				if (CustomOutputPropertyDt == null)
				{
					reportStandard.IsChecked = true;
				}
				else
				{
					reportStandard.IsChecked = getIsCheckedFromCustomOutputProperty(fileNameWithoutExtension, "Standard", CustomOutputPropertyDt);
				}
				reportStandard.IsEnabled = true;

				tmpWPanel.Children.Add(reportStandard);
				this.zipFilepathDictionary.Add(reportStandard, zipFilepath);
				cbxList.Add(reportStandard);
			}
		}

		/// <summary>
		/// Grouped placement: each checkbox caption is looked up by checkboxName in the grouping
		/// rows. A match decides the group panel; no match puts the box disabled and unchecked into
		/// group 1. For example, caption "帳票A" matching a row with groupNo 3 lands in the panel for
		/// group 3.
		/// </summary>
		private void setCheckBox_Grouping(string[] files, string dataunitTypeName, DataTable CustomOutputPropertyDt, ref List<CheckBox> cbxList, IEnumerable<DataRow> groupingItemArr, Dictionary<int, WrapPanel> wPanelDict)
		{
			//チェックボックスを作成し，帳票ウィンドウのWrapPanelに加える．
			foreach (string zipFilepath in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipFilepath);

				CheckBox reportStandard = new CheckBox();
				reportStandard.Name = fileNameWithoutExtension.Replace("・", "");
				reportStandard.Content = Regex.Replace(fileNameWithoutExtension, @"^r\d{2}" + dataunitTypeName + "_", "");
				reportStandard.Width = 200;
				reportStandard.Height = 15;
				reportStandard.Margin = new Thickness(10, 10, 10, 10);
				if (CustomOutputPropertyDt == null)
				{
					reportStandard.IsChecked = true;
				}
				else
				{
					reportStandard.IsChecked = getIsCheckedFromCustomOutputProperty(fileNameWithoutExtension, "Standard", CustomOutputPropertyDt);
				}
				reportStandard.IsEnabled = true;

				// Compares against the caption after prefix removal, not the file name; with
				// duplicate rows for one name, the first one wins.
				var visible = groupingItemArr.Where(r => r.Field<string>("checkboxName") == reportStandard.Content.ToString());
				int groupId;
				if (visible.Any())
				{
					// When the rows have a NeedReportPack column set to 1 and the license lacks
					// the ReportPack option, the box is forced unchecked and disabled; the toggle
					// buttons skip disabled boxes, so it stays unchecked.
					DataRow row = visible.First();
					groupId = row.Field<int>("groupNo");
					//ReportPackが必要な帳票は、ライセンスがなければ選択できないようにする

					if (row.Table.Columns.Contains("NeedReportPack") && row.Field<int>("NeedReportPack") == 1 && Definition.License.License.GetLicense().CheckExistOption("ReportPack") == false)
					{
						reportStandard.IsChecked = false;
						reportStandard.IsEnabled = false;
					}

				}
				else
				{
					//グループ定義がなかったら、非表示なので、グループはいらない
					groupId = 1;
					// Boxes without a group definition are still added and registered, but
					// disabled and unchecked, so they can never be output.
					reportStandard.IsChecked = false;
					reportStandard.IsEnabled = false;
				}

				// Throws KeyNotFoundException when groupId has no panel, which includes group 1
				// being absent from the definitions.
				wPanelDict[groupId].Children.Add(reportStandard);
				this.zipFilepathDictionary.Add(reportStandard, zipFilepath);
				cbxList.Add(reportStandard);
			}
		}

		/// <summary>
		/// Grouping用WrapPanelを作成
		/// </summary>
		/// <param name="groupNoArr"></param>
		/// <param name="tmpWPanel"></param>
		/// <returns></returns>
		private Dictionary<int, WrapPanel> createWrapPanel_Group(IEnumerable<int> groupNoArr, WrapPanel tmpWPanel)
		{
			// One bordered vertical WrapPanel per group number, named like "wPanel_Group3_s" for
			// group 3 and added in enumeration order. Duplicate numbers would throw on Add, which
			// is why the caller passes Distinct values.
			Dictionary<int, WrapPanel> wPanelDict = new Dictionary<int, WrapPanel>();

			foreach (int groupNo in groupNoArr)
			{
				Border wPanel_borderStandard = new Border();
				wPanel_borderStandard.BorderBrush = Brushes.DarkGray;
				wPanel_borderStandard.BorderThickness = new Thickness(2);
				wPanel_borderStandard.Margin = new Thickness(10, 10, 10, 10);

				WrapPanel wPanel_Group = new WrapPanel();
				wPanel_Group.Name = "wPanel_Group" + groupNo.ToString() + "_s";
				wPanel_Group.Orientation = Orientation.Vertical;
				wPanel_Group.Margin = new Thickness(10, 10, 10, 10);
				wPanel_borderStandard.Child = wPanel_Group;
				tmpWPanel.Children.Add(wPanel_borderStandard);
				wPanelDict.Add(groupNo, wPanel_Group);
			}

			return wPanelDict;
		}


		#region ボタン系
		/// <summary>
		/// 配付用教材ボタンのクリック時。
		/// </summary>
		private void btn_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 全帳票コードのクリック時
		/// </summary>
		private void btnStandard_Click(object sender, RoutedEventArgs e)
		{
			// The button caption is the toggle state: "全てのチェックを外す" (uncheck all) means uncheck
			// every box, and any other caption means check every box; the caption then flips.
			Button btn_reportAllClickStandard = sender as Button;

			bool isChecked = false;
			string content = "";

			if (btn_reportAllClickStandard.Content.ToString() == "全てのチェックを外す")
			{
				content = "全てのチェックを付ける";
			}
			else
			{
				content = "全てのチェックを外す";
				isChecked = true;
			}

			// Only enabled boxes change, so boxes disabled by grouping or licensing stay
			// unchecked.
			foreach (CheckBox cbx in this.cbxList_Standard)
			{
				if (cbx.IsEnabled)
				{
					cbx.IsChecked = isChecked;
				}
			}

			btn_reportAllClickStandard.Content = content;
		}

		/// <summary>
		/// 全帳票コードのクリック時
		/// </summary>
		private void btnCustoms_Click(object sender, RoutedEventArgs e)
		{
			// Same toggle for custom boxes. cbxList_Customs is non-null whenever this button
			// exists, because both are created together.
			Button btn_reportAllClickCustoms = sender as Button;

			bool isChecked = false;
			string content = "";

			if (btn_reportAllClickCustoms.Content.ToString() == "全てのチェックを外す")
			{
				content = "全てのチェックを付ける";
			}
			else
			{
				content = "全てのチェックを外す";
				isChecked = true;
			}

			foreach (CheckBox cbx in this.cbxList_Customs)
			{
				if (cbx.IsEnabled)
				{
					cbx.IsChecked = isChecked;
				}
			}

			btn_reportAllClickCustoms.Content = content;
		}

		/// <summary>
		/// 出力ボタンのクリック時
		/// </summary>
		private void btnOutput_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Disabling the window also makes Window_Closing cancel any close attempt until
				// the finally block re-enables it, even after a failure.
				this.IsEnabled = false;
				btnOutpuClick();
			}
			catch (Exception ex)
			{
				App.writeExceptionLog(ex);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "帳票出力に失敗しました。", ex.ToString());
			}
			finally
			{
				this.IsEnabled = true;
			}
		}

		/// <summary>
		/// 出力ボタンクリック処理
		/// </summary>
		private void btnOutpuClick()
		{
			//前回の処理が中断された場合に一時ファイル・フォルダを
			//呼ぶまでのエラーはスルーして帳票作成を試みる
			try
			{
				// Removes temporary output directories left by an interrupted run; a failure is
				// only logged so report creation is still attempted.
				ReportCreatorIF.CreateReportIF.DeleteOutputTempDirectories();
			}
			catch (Exception exc)
			{
				App.writeExceptionLog(exc);
			}

			bool MaxPathOverFlag = false;

			// The checked boxes are captured before the modal folder dialog; they are used below
			// only to test whether anything is checked.
			List<CheckBox> cbxList = getOutputCbxList();

			// 保存先の指定
			var folderSelector = new Core.Forms.SaveFolderDialog(
				ConfigControler.GetUserConfigValue("ReportDirectoryPath",
					Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
				this.testName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));

			// Stays empty if the dialog is cancelled, but that path returns before it is used.
			var createdFolder = "";

			folderSelector.Owner = System.Windows.Window.GetWindow(this);
			// The dialog starts at the saved ReportDirectoryPath or the Desktop and proposes a
			// folder named testName_yyyyMMdd_HHmmss.
			if (folderSelector.ShowDialog() == true)
			{
				//親フォルダ
				string ReportDirectoryPath = folderSelector.returnFloderName;

				//帳票出力フォルダ名
				string createFolderName = folderSelector.returnCreateFloderName;

				//フォルダ名内の">"や"<"等、ファイル名等にして危険なものを置き換える。
				string safetyFolderName = Normalization.ToSafetyNameWithoutBackQuart(createFolderName);

				// パスとして作成するなら、親フォルダと結合する。
				createdFolder = ReportDirectoryPath + "\\" + safetyFolderName;

				//ExcelなどのBackQuartを使用できないソフトや拡張子でも大丈夫か調べる。
				string afterExcelNormalizationPath = Normalization.ToSafetyNameExcel(createdFolder);

				//MaxPathを超える可能性があることを、ファイルを作成する前に確認しておくための処理。
				if(createdFolder.Length > 259)
                {
					// 259 characters is the longest usable Windows path under the 260-character
					// MAX_PATH limit. For example, a 260-character folder path sets the flag
					// before any per-file check.
					MaxPathOverFlag = true;
                }

				// If making the path Excel-safe changes it, the name holds characters Excel cannot
				// use, so the user must pick another name.
				if (afterExcelNormalizationPath != createdFolder)
				{
					MessageBox.Show("指定された出力親フォルダ名を使用できません。" + Environment.NewLine + "別のフォルダ名を指定してください。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// Only the personal score sheet reports ("個人成績表" and "個人成績表表紙のみ") are checked per
				// file, since they may produce one file per examinee; checking stops at the first
				// report whose path check returns true.
				foreach (CheckBox cbx in this.cbxList_Standard)
				{
					if (cbx.IsChecked == true)
					{
						if (cbx.Content.ToString() == "個人成績表" || cbx.Content.ToString() == "個人成績表表紙のみ")
						{
							// checkFileName assigns the flag outright rather than OR-ing it with
							// the earlier folder-length result.
							MaxPathOverFlag = checkFileName(createdFolder, cbx.Content.ToString());

							//MaxPathを超えて正常に動かない可能性がある時は、ループから抜け、警告分を表示する
							if (MaxPathOverFlag)
							{
								break;
							}
						}
					}
				}

				//もしMaxPathを超える可能性がある場合は、警告文を表示して、出力設定画面に戻る。
				if (MaxPathOverFlag)
                {
					MessageBoxResult warningMaxpathResult = System.Windows.MessageBox.Show("作成されるフォルダ・ファイル名が長すぎる為" + System.Environment.NewLine + "帳票出力が正常に実行できない可能性があります。"
				+ System.Environment.NewLine + "出力親フォルダをより短いパス名がある場所に変更してください。"
				, ""
				, System.Windows.MessageBoxButton.OK
				);
                    // After the warning the handler returns to the window so the user can choose a
                    // shorter parent folder.
                    if (warningMaxpathResult == MessageBoxResult.OK)
					{
						return;
					}
				}
			}
			else
			{
				// ダイアログ表示後Cancelしたなら、抜ける。。。
				return;
			}
			// The parent folder becomes the next default; this is reached only after OK and after
			// every path check passed.
			ConfigControler.SetUserConfigValue("ReportDirectoryPath", folderSelector.returnFloderName);

			if (cbxList != null && cbxList.Count > 0)
			{
				var appDispName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");

				// Paths containing '[' or ']' are rejected before any folder is created.
				if (createdFolder.Contains("[") || createdFolder.Contains("]"))
				{
					MessageBox.Show(this, "ファイルを出力できません。" + Environment.NewLine + "指定したフォルダパスに次の文字は使用しないでください" + Environment.NewLine + "[]", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}


				// テンポラリフォルダの作成
				string outputTempDirectory = ReportCreatorIF.CreateReportIF.CreateOutputTempDirectory_Now();

				//出力フォルダの作成
				var dirInfo = new DirectoryInfo(createdFolder);
				// Creates the whole folder chain; an existing folder is not an error.
				dirInfo.Create();

				bool output = false;
				List<string> failedReportList = new List<string>();


				System.Drawing.Point loadingRingLocation;
				// The loading ring is created only to read its size for centering and is disposed
				// without being shown.
				using (FormLoadingRing fr = new FormLoadingRing(delegate
				{
				}, null))
				{
					var winLocation = this.PointToScreen(new System.Windows.Point(0, 0));
					// Centers the ring on this window. For example, a window left edge at 100,
					// width 800 and ring width 200 give x = 100 + 400 − 100 = 400.
					loadingRingLocation = new System.Drawing.Point((int)(winLocation.X + this.Width / 2 - fr.Width / 2), (int)(winLocation.Y + this.Height / 2 - fr.Height / 2));
				}

				// プログレスウィンドウを作成する。
				using (var progressWindow = new ProgressWindow())
				{
					try
					{
						// The progress maximum is the number of checked standard boxes plus
						// checked custom boxes, one step per report.
						int progressMax = cbxList_Standard.Where(c => c.IsChecked == true).Count();
						// cbxList_Customs is null when no custom report files exist, as in
						// getOutputCbxList.
						if (cbxList_Customs != null)
						{
							progressMax += cbxList_Customs.Where(c => c.IsChecked == true).Count();
						}
						progressWindow.Left = loadingRingLocation.X - progressWindow.Width / 2;
						progressWindow.Top = loadingRingLocation.Y - progressWindow.Height / 2;
						progressWindow.Title = "帳票出力";
						progressWindow.Maximum = progressMax;
						progressWindow.Value = 0;
						progressWindow.Show();
						// Lets the progress window paint before the synchronous report loop
						// occupies the UI thread.
						ProgressWindow.DoEvents();
						progressWindow.Value = 0;
						#region 定型帳票出力処理
						// Reports are written to the temporary directory first, so the user's
						// folder receives output only if at least one report succeeds.
						outputReport_Check(cbxList_Standard, outputTempDirectory, ref output, ref failedReportList, loadingRingLocation, progressWindow);
						#endregion

						#region カスタマイズ帳票出力処理
						// Custom reports run after all standard ones and share the same output
						// flag and failure list.
						if (cbxList_Customs != null)
						{
							outputReport_Check(cbxList_Customs, outputTempDirectory, ref output, ref failedReportList, loadingRingLocation, progressWindow);
						}
						#endregion
					}
					finally
					{
						// プログレスウィンドウを閉じられるようにする。
						progressWindow.Closable = true;
					}
				}



				#region エラー通知。
				if (output)
				{
					// Copies the whole temporary output into the chosen folder in one step.
					ReportCreatorIF.CreateReportIF.DirectoryCopy(outputTempDirectory, createdFolder);
					string showMessage = "出力が完了しました。" + Environment.NewLine + "出力先のフォルダを開きますか。";
					// Failed reports are listed by their original captions (without the "...."
					// suffix), one bullet each, before the offer to open the folder.
					if (failedReportList.Count > 0)
					{
						showMessage = "出力処理は完了しましたが、以下の帳票出力に失敗しました。";
						foreach (string failedReport in failedReportList)
						{
							showMessage = showMessage + Environment.NewLine + "・" + failedReport;
						}
						showMessage = showMessage + Environment.NewLine + Environment.NewLine + "出力先のフォルダを開きますか。";
					}
					OutputCompleteForm.Show(showMessage, appDispName, createdFolder, this);
				}
				else
				{
					MessageBox.Show(this, "出力できる帳票がありませんでした", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					// When no report produced output, the folder created above is removed again
					// along with anything in it.
					if (Directory.Exists(createdFolder))
					{
						Directory.Delete(createdFolder, true);
					}
				}
				#endregion

				//テンポラリファイルを削除する。
				if (Directory.Exists(outputTempDirectory))
				{
					// A failure to delete the temporary directory is only logged; the output has
					// already been copied.
					try
					{
						Directory.Delete(outputTempDirectory, true);
					}
					catch (Exception tempError)
					{
						App.writeExceptionLog(tempError);
					}
				}
			}
			else
			{
				// Reached when the folder was chosen but no box was checked.
				MessageBox.Show(this, "出力したい帳票を選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Runs each checked box in list order. The caption gets "...." while its report runs and
		/// is restored in finally; output becomes true when any CreateReport call returns true.
		/// </summary>
		private void outputReport_Check(List<CheckBox> cbxList, string outputTempDirectory, ref bool output, ref List<string> failedReportList, System.Drawing.Point loadingRingLocation, ProgressWindow progressWindow)
		{
			foreach (CheckBox cbx in cbxList)
			{
				if (cbx.IsChecked == true)
				{
					// The original caption is saved because the caption is changed during the run
					// and is also what goes into the failure list.
					string cbxContentBefore = cbx.Content.ToString();
					try
					{
						//帳票出力進行状況の表示
						cbx.Content = cbxContentBefore + "....";

						// A false result marks no failure; it only leaves output unchanged.
						if (outputReport(cbx, outputTempDirectory, loadingRingLocation))
						{
							output = true;
						}
						// The progress step is counted only when outputReport returns normally,
						// not after either catch.
						progressWindow.Value++;
						ProgressWindow.DoEvents();
					}
					catch (TempFileDeleteException exc)
					{
						// A temporary-directory delete failure is only logged and the report is
						// not listed as failed, since CreateReport had already run.
						App.writeExceptionLog(exc);
					}
					catch (Exception exc)
					{
						// Any other exception is logged and the report's original caption is added
						// to the failure list, and the loop continues with the next box.
						App.writeExceptionLog(exc);
						//帳票が出力されない旨をユーザーに提示する。
						failedReportList.Add(cbxContentBefore);
					}
					finally
					{
						//帳票出力進行状況の解除
						cbx.Content = cbxContentBefore;
					}
				}
			}
		}
		/// <summary>
		/// Upload variant of outputReport_Check: the same loop, caption, progress and failure
		/// rules, but each report also gets the application name, the Classroom uploader and
		/// entity, and the per-student folder dictionary.
		/// </summary>
		private void outputReport_Upload(List<CheckBox> cbxList, string outputTempDirectory, ref bool output, ref List<string> failedReportList, string appDispName, ReportUploader uploader, ReportUploadEntity uploaderEntity, Dictionary<string, string> TestFolderDict, System.Drawing.Point loadingRingLocation, ProgressWindow progressWindow)
		{
			foreach (CheckBox cbx in cbxList)
			{
				if (cbx.IsChecked == true)
				{
					string cbxContentBefore = cbx.Content.ToString();
					try
					{
						//帳票出力進行状況の表示
						cbx.Content = cbxContentBefore + "....";

						if (outputReport(cbx, outputTempDirectory, loadingRingLocation, appDispName, uploader, uploaderEntity, TestFolderDict))
						{
							output = true;
						}
						progressWindow.Value++;
						ProgressWindow.DoEvents();
					}
					catch (TempFileDeleteException exc)
					{
						App.writeExceptionLog(exc);
					}
					catch (Exception exc)
					{
						App.writeExceptionLog(exc);
						//帳票が出力されない旨をユーザーに提示する。
						failedReportList.Add(cbxContentBefore);
					}
					finally
					{
						//帳票出力進行状況の解除
						cbx.Content = cbxContentBefore;
					}
				}
			}
		}
		/// <summary>
		/// Teams variant: identical loop, passing the Teams uploader and entity but no folder
		/// dictionary.
		/// </summary>
		private void outputReport_UploadTeams(List<CheckBox> cbxList, string outputTempDirectory, ref bool output, ref List<string> failedReportList, string appDispName, ReportUploader uploader, ReportUploadEntity uploaderEntity, System.Drawing.Point loadingRingLocation, ProgressWindow progressWindow)
		{
			foreach (CheckBox cbx in cbxList)
			{
				if (cbx.IsChecked == true)
				{
					string cbxContentBefore = cbx.Content.ToString();
					try
					{
						//帳票出力進行状況の表示
						cbx.Content = cbxContentBefore + "....";
						if (outputReport(cbx, outputTempDirectory, loadingRingLocation, appDispName, uploader, uploaderEntity))
						{
							output = true;
						}
						progressWindow.Value++;
						ProgressWindow.DoEvents();
					}
					catch (TempFileDeleteException exc)
					{
						App.writeExceptionLog(exc);
					}
					catch (Exception exc)
					{
						App.writeExceptionLog(exc);
						//帳票が出力されない旨をユーザーに提示する。
						failedReportList.Add(cbxContentBefore);
					}
					finally
					{
						//帳票出力進行状況の解除
						cbx.Content = cbxContentBefore;
					}
				}
			}
		}
		/// <summary>
		/// Extracts one report archive and generates that report. The checkbox Name names the
		/// temporary directory, and zipFilepathDictionary supplies the archive path, throwing
		/// KeyNotFoundException for an unregistered box. The XSLT is the .xml file in the archive
		/// with the archive's base name; for example "r01テスト_個人成績表.zip" yields "r01テスト_個人成績表.xml".
		/// </summary>
		private bool outputReport(CheckBox cbx, string opDir, System.Drawing.Point loadingRingLocation, string appDispName = null, ReportUploader uploader = null, ReportUploadEntity uploaderEntity = null, Dictionary<string, string> TestFolderDict = null)
		{
			string reportName = cbx.Name;

			//帳票の圧縮ファイルのファイルパスを取得
			string zipFilepath = this.zipFilepathDictionary[cbx];

			//一時展開ディレクトリを作成
			string tempDirectory = CreateReportIF.CreateZipTempDirectory(reportName);

			// Only CreateReport assigns the result; an exception from extraction or generation
			// propagates instead of returning false.
			bool result = true;

			try
			{
				//圧縮ファイルを一時ディレクトリに展開
				ZipFileManager.ZipFileManager.OpenZip(zipFilepath, tempDirectory, zipPassword);

				//帳票生成
				string xsltFilepath = Path.Combine(tempDirectory, Path.GetFileNameWithoutExtension(zipFilepath) + ".xml");
				// Passes the save directories of the individual-report data units along with the
				// rest of the test context; the main connection is always treated as SQLite.
				Dictionary<long, string> directoryPathDictionary = this.CreateDirectoryPathDictionary(this.dataUnitEntity);
				string setOutputDirectory = CreateReportIF.SetOutputDirectory();

				// The choice file path is passed so report generation reads the options written in
				// Window_Loaded and changed by the settings dialog.
				result = CreateReportIF.CreateReport(
						this.connectionString, this.testId, this.sheetInfoEntity, this.dataUnitEntity, DBType.SQLite,
						directoryPathDictionary, this.testId, xsltFilepath, tempDirectory,
						this.connectionString_SheetInfo, this.dbType_SheetInfo, this.customSheetInfoDirectoryPath, this.choiceXmlPass, appDispName, uploader, uploaderEntity, TestFolderDict, loadingRingLocation, this.downloadDataEntity_GGLCLSRM, this.isFrameLess, opDir);

			}
			finally
			{
				// 一時ディレクトリを削除
				try
				{
					// Cleanup runs whether or not generation succeeded.
					if (Directory.Exists(tempDirectory))
					{
						Directory.Delete(tempDirectory, true);
					}
				}
				catch (Exception e)
				{
					// A delete failure is wrapped in TempFileDeleteException; thrown from finally,
					// it replaces any exception raised by CreateReport, so the callers only log
					// it.
					throw new TempFileDeleteException(e);
				}
			}

			return result;
		}

		private List<CheckBox> getOutputCbxList()
		{
			// Standard boxes come first, then custom ones, each checked box once; an empty result
			// means nothing is selected.
			List<CheckBox> result = new List<CheckBox>();

			//出力する帳票をリストに格納
			foreach (CheckBox cbx in this.cbxList_Standard)
			{
				if (cbx.IsChecked == true)
				{
					result.Add(cbx);
				}
			}
			// cbxList_Customs stays null when no custom archives were found at load time.
			if (this.cbxList_Customs != null)
			{
				foreach (CheckBox cbx in this.cbxList_Customs)
				{
					if (cbx.IsChecked == true)
					{
						result.Add(cbx);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 係る個別帳票ディレクトリパス辞書の作成
		/// </summary>
		/// <param name="dataunitEntity"></param>
		/// <returns></returns>
		private Dictionary<long, string> CreateDirectoryPathDictionary(DataunitEntity dataunitEntity)
		{
			// Maps data unit ID to its current save directory for every unit of type type2 or
			// type3 whose directory exists. Units without a directory are left out, and a repeated
			// ID in the child list would make Add throw.
			Dictionary<long, string> result = new Dictionary<long, string>();

			// Starts from 0 and walks all child units of the instance's dataUnitEntity, while the
			// type test uses the parameter; every call site passes the same entity.
			List<long> dataunitIdList = this.dataUnitEntity.GetAllChildDataunitIdList(0);

			foreach (long id in dataunitIdList)
			{
				//個別帳票なら
				if (dataunitEntity.GetDataunitType(id) == DataunitType.type3 ||
					dataunitEntity.GetDataunitType(id) == DataunitType.type2)
				{
					// Directory existence is checked for each ID, so units whose data has not been
					// saved are omitted.
					string filePath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(id);
					if (Directory.Exists(filePath))
					{
						result.Add(id, filePath);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 閉じるボタンのクリック時
		/// </summary>
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// 設定ボタンのクリック時
		/// </summary>
		private void settingBtn_Click(object sender, RoutedEventArgs e)
		{
			// Dispatches on the button caption; any exception from the opened window is logged and
			// shown instead of propagating to WPF.
			Button outputWPanelSettingbt = sender as Button;
			string btnContent = outputWPanelSettingbt.Content.ToString();
			try
			{
				showChildWindow(btnContent);
			}
			catch (Exception error)
			{
				#region ログ書込み用のデータディレクトリを決定
				// Logs go to RootSaveDirectoryPath\Log when that directory exists, otherwise to
				// Desktop\Log.
				string logDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (logDirectoryPath == null || (Directory.Exists(logDirectoryPath) == false))
				{
					logDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				logDirectoryPath = Path.Combine(logDirectoryPath, "Log");
				#endregion

				#region エラーログ出力
				Core.OutputException.OutputExceptionFile(error, logDirectoryPath, true);
				#endregion

				#region ウィンドウの表示に失敗した旨をユーザーに提示する。
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "ウィンドウの表示に失敗しました。", error.ToString());
				#endregion
			}
		}

		/// <summary>
		/// Opens the setting dialog that matches the caption. The subject-group, exam-type,
		/// print-pattern and past-exam dialogs share sgM, which exists only when those buttons were
		/// built; output-setting captions open formPersonalRepoSetting, and any other caption
		/// throws ArgumentException.
		/// </summary>
		private void showChildWindow(string btnContentString)
		{
            //教科グループ設定ボタン
            if (btnContentString == "教科グループ設定")
			{
				// Each dialog is owned by this window and shown modally, so this window stays
				// blocked until it closes.
				FormSubjectGroupSetting tmpSubjectGroupWin = null;
				tmpSubjectGroupWin = new FormSubjectGroupSetting(this.dataUnitEntity, this.sgM, this.testId, this.isSelfCheck);
				tmpSubjectGroupWin.Owner = this;
				tmpSubjectGroupWin.ShowDialog();
			}
			//受験形設定ボタン
			else if (btnContentString == "受験型設定")
			{
				FormExamTypeSetting tmpESwin = null;
				tmpESwin = new FormExamTypeSetting(this.dataUnitEntity, this.sgM, this.testId, this.isSelfCheck);
				tmpESwin.Owner = this;
				tmpESwin.ShowDialog();
			}
			//出力パターン設定ボタン
			else if (btnContentString == "出力パターン設定")
			{
				FormPrintPatternSetting tmpPPwin = null;
				tmpPPwin = new FormPrintPatternSetting(this.dataUnitEntity, this.sgM, this.testId, this.isSelfCheck);
				tmpPPwin.Owner = this;
				tmpPPwin.ShowDialog();
			}
			//過去試験設定ボタン
			else if (btnContentString == "過去試験設定")
			{
				FormSelectOldExam tmpIPRwin = null;
				tmpIPRwin = new FormSelectOldExam(this.sgM, this.dataUnitEntity, testId, this.isSelfCheck);
				tmpIPRwin.Owner = this;
				tmpIPRwin.ShowDialog();
			}
			else if (btnContentString == "個人成績表出力設定" || btnContentString == "出力設定")
			{
				#region 教科表作成のチェック判定用
				// Defaults to true when no "個人成績表" box exists. A matching box passes its IsEnabled
				// state, not IsChecked, so a box hidden by grouping or licensing counts as not
				// selected.
				bool isChecked_Study = true;
				foreach (CheckBox cbx in this.cbxList_Standard)
				{
					//教科表作成のチェックを非表示にしていたら、表示ウィンドウでチェックが入っていないものとして扱う
					if (cbx.Content.ToString() == "個人成績表")
					{
						isChecked_Study = (bool)cbx.IsEnabled;
						break;
					}
				}
				#endregion
				bool loadShowIpruvementPoint = false;
				bool getMaximumMinimuScore = false;

				// Only the sheet of the first sheet type is inspected.
				DataRow targetSheet = sheetInfoEntity.GetSheet(sheetInfoEntity.GetSheetTypes().First());
				long sheetId = targetSheet.Field<long>("ID");

				DataRow[] pages = sheetInfoEntity.GetSheetPages((int)sheetId);
				// Any page with category score areas turns on both the improvement-point and
				// highest/lowest-score options, and the search stops at that page.
				foreach (DataRow rowPage in pages)
				{
					DataRow[] rows = this.sheetInfoEntity.GetCategoryScoreArea(Convert.ToInt32(rowPage["ID"]));

					//分類項目別得点欄がある場合は習得ポイントと最高点・最低点を示す。
					if (rows != null && rows.Any())
					{
						loadShowIpruvementPoint = true;
						getMaximumMinimuScore = true;
						break;
					}
				}


				// For a combined test the question settings come from the first child data unit; a
				// test with no children uses its own ID.
				List<long> dataunitIdList = this.dataUnitEntity.GetAllChildDataunitIdList(testId);
				QuestionSettingEntity quEntity_forAnaRepo;
				//合同テスト対応
				if (dataunitIdList.Count > 0)
				{
					// Sheet number is always the first sheet type, matching the sheet inspected
					// above.
					quEntity_forAnaRepo = new QuestionSettingEntity(this.connectionString, dataunitIdList[0], this.sheetInfoEntity, this.sheetInfoEntity.GetSheetTypes().First(), this.dbType_SheetInfo);
				}
				else
				{
					quEntity_forAnaRepo = new QuestionSettingEntity(this.connectionString, testId, this.sheetInfoEntity, this.sheetInfoEntity.GetSheetTypes().First(), this.dbType_SheetInfo);
				}

				// The test is a Prideren test when any option row for it has that name, whatever
				// its value.
				var priderenOptionRows = this.dataUnitEntity.OptionDt.AsEnumerable().Where(r => r[DataunitEntity.GetColumnName_OptionTable_ParentID()].ToString() == this.testId.ToString()
														  && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isPriderenTest").ToArray();
				bool isPriderenTest;
				if (priderenOptionRows.Length != 0)
				{
					isPriderenTest = true;
				}
				else
				{
					isPriderenTest = false;
				}

				// The dialog reads and updates the two XML files written in Window_Loaded, which
				// later report generation and checkFileName read back.
				formPersonalRepoSetting tmp = new formPersonalRepoSetting(
					this.xmlPass,
					this.choiceXmlPass,
					this.isSelfCheck,
					this.dataUnitEntity.GetDataunitTypeName(this.testId),
					btnContentString,
					this.namelistEntity,
					quEntity_forAnaRepo,
					this.isFrameLess,
					isChecked_Study,
					loadShowIpruvementPoint,
					getMaximumMinimuScore,
					isPriderenTest);


				tmp.Owner = this;
				tmp.ShowDialog();
			}
			else
			{
				// Caught by settingBtn_Click, which shows the window-display failure message.
				throw new ArgumentException("ウィンドウの表示に失敗しました。");
			}
		}

		/// <summary>
		/// カスタマイズ帳票出力ウィンドウ
		/// </summary>
		private void DisplayCustomizeReportCreatorWindow(string reportDirectory)
		{
			// Uses the same directory dictionary as normal output and passes an empty string where
			// outputReport passes an XSLT path.
			Dictionary<long, string> directoryPathDictionary = CreateDirectoryPathDictionary(this.dataUnitEntity);
			CreateReportIF.DisplayCustomizeReportCreatorWindow(this.connectionString, this.testId, this.sheetInfoEntity, this.dataUnitEntity, DBType.SQLite,
				directoryPathDictionary, this.testId, reportDirectory, String.Empty, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.customSheetInfoDirectoryPath);
		}

		/// <summary>
		/// MaxPATHを超えるおそれのあるファイル名を検出するための関数。
		/// </summary>
		/// <param name="createFolder"></param>
		/// <param name="cbxName"></param>
		/// <returns></returns>
		private bool checkFileName(string createFolder, string cbxName)
        {
			// Returns true when a planned PDF path would exceed 259 characters. If the first print
			// option row (combine score sheets) is "False", one file per selected examinee is
			// checked; otherwise one combined file testName_cbxName.pdf is checked.
			DataSet readDs = new DataSet();
			readDs.ReadXml(this.choiceXmlPass);
			string outPutfilePath = "";
			// Reads the saved choice file, so the result reflects the last saved settings rather
			// than anything unsaved in a dialog.
			if (readDs.Tables["choicePrintOutput"].Rows[0]["checkCol"].ToString() == "False")
			{
				//個人レポート出力設定で個人レポートを出力する場合は、PDFファイル名に属性を付与するため、
				//存在するかどうかわからない。
				//よって、存在するファイル全部に渡る形のファイルパス長を取得する。
				ReportCreatorBL.OutputReportCreator tmpReportCreator = new ReportCreatorBL.OutputReportCreator(
						this.connectionString, this.testId, this.sheetInfoEntity, DBType.SQLite,
						CreateDirectoryPathDictionary(this.dataUnitEntity), this.testId, this.connectionString_SheetInfo, this.dbType_SheetInfo,
						this.customSheetInfoDirectoryPath, this.testId, this.dataUnitEntity, this.downloadDataEntity_GGLCLSRM);

				// For testType "subject" or "test" the attending examinee IDs are used; other
				// types use examinee test IDs.
				List<long> ExamineeIdList;
				if (this.testType == "subject" || this.testType == "test")
				{
					ExamineeIdList = tmpReportCreator.reportItemCreator.GetExamineeIdList_Attending();
				}
				else
				{
					ExamineeIdList = tmpReportCreator.reportItemCreator.GetExamineeTestIdList_Attending();
				}

				#region 出力対象の受験者ごとにファイルパス長を確認する
				DataTable tmpDt = new DataTable();
				// Reads outPutsetting.xml directly and keeps examinees whose checkCol is "True"
				// and whose NAMELISTID is among the attending IDs, preserving the file's row
				// order.
				tmpDt.ReadXml(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(this.customSheetInfoDirectoryPath)), "outPutsetting.xml"));
				List<long> examineeIdList = tmpDt.AsEnumerable().Where(r => r["checkCol"].ToString() == "True" && ExamineeIdList.Contains(r.Field<long>("NAMELISTID"))).Select(r => r.Field<long>("NAMELISTID")).ToList();


				// A one-row template table holding an attribute name and an examinee ID; each
				// examinee gets a copy with its own ID, passed to the report creator to build name
				// parts.
				DataTable executeDt = new DataTable();
				executeDt.Columns.Add("ExamineePropertyName");
				executeDt.Columns.Add("ExamineeId");
				DataRow dr = executeDt.NewRow();
				dr["ExamineePropertyName"] = "属性1";
				dr["ExamineeId"] = "GetExamineeId";
				executeDt.Rows.Add(dr);
				DataTable oldDt = executeDt.Copy();

				foreach (long eId in examineeIdList)
				{
					int useKouhoEid = (int)eId;
					DataTable tmpTest = executeDt.Copy();

					tmpTest.Rows[0]["ExamineeId"] = useKouhoEid;

					//Googleクラスルームの名簿を使用していない場合は、キー属性をファイル名に付与する
					string keyValueString = "";
					// Key attribute values become part of the file name only when the Classroom
					// roster is not in use.
					if (tmpReportCreator.reportItemCreator.downloadDataEntity_GGLCLSRM == null || !tmpReportCreator.reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
					{
						keyValueString = tmpReportCreator.reportItemCreator.GetExamineeKeyValueString(tmpTest) + "_";
					}

					//掛け算記号等、Excelで使えないファイル名及びフォルダ名に対する修正
					string safetyFileName = Normalization.ToSafetyNameWithoutBackQuart(tmpReportCreator.reportItemCreator.GetExamineeName(tmpTest)
					+ ".pdf");

					// File name pattern: testName_caption_keyValues_examineeName.pdf, normalized
					// once more before joining. For example, a 200-character folder plus a
					// 60-character name gives 261 characters, which exceeds 259.
					string fileName = testName + "_" + cbxName + "_" + keyValueString + safetyFileName;

					outPutfilePath = Path.Combine(createFolder, Normalization.ToSafetyNameWithoutBackQuart(fileName));

					//MaxPathを超えて正常に動かない可能性がある
					//ファイルパスが1個でも確認出来たなら、処理を終了して、
					//警告に任せることにする。
					if (outPutfilePath.Length > 259)
					{
						// The first overlong path ends the check; remaining examinees are not
						// examined.
						return true;
					}
				}
				#endregion
			}
			else
			{
				// Combined output produces one file per report, so only testName_caption.pdf is
				// measured.
				outPutfilePath = outPutfilePath = Path.Combine(createFolder, Normalization.ToSafetyNameWithoutBackQuart(testName + "_" + cbxName + ".pdf"));
				if (outPutfilePath.Length > 259)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Blocks closing while an output or upload handler has the window disabled.
			if (this.IsEnabled == false)
			{
				e.Cancel = true;
			}
		}

		#region 帳票アップロード
		private void BtnUpload_Click(object sender, RoutedEventArgs e)
		{
			// The window is disabled during the synchronous upload so it cannot be closed midway;
			// finally re-enables it after success or failure.
			try
			{
				this.IsEnabled = false;
				uploadBtnClick();
			}
			catch (Exception ex)
			{
				// Same log folder rule as settingBtn_Click: RootSaveDirectoryPath\Log, or
				// Desktop\Log when that directory is missing.
				string logDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (logDirectoryPath == null || (Directory.Exists(logDirectoryPath) == false))
				{
					logDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				logDirectoryPath = Path.Combine(logDirectoryPath, "Log");
				OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
				Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "帳票のアップロードに失敗しました。", ex.ToString());
			}
			finally
			{
				this.IsEnabled = true;
			}
		}

		private void BtnUpload_Teams_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.IsEnabled = false;
				// Runs synchronously; the method disables and re-enables the
				// window itself as well.
				uploadBtn_TeamsClick();
			}
			catch (Exception ex)
			{
				string logDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (logDirectoryPath == null || (Directory.Exists(logDirectoryPath) == false))
				{
					logDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				logDirectoryPath = Path.Combine(logDirectoryPath, "Log");
				OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "帳票のアップロードに失敗しました。", ex.ToString());
			}
			finally
			{
				this.IsEnabled = true;
			}
		}


		/// <summary>
		/// アップロードボタンの処理
		/// </summary>
		private void uploadBtnClick()
		{
			// Google Classroom upload: requires at least one checked box, gathers test details,
			// lets UploadReportWindow collect targets, generates the standard reports through the
			// uploader, then creates or updates course work and reports the outcome.
			string appDispName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
			List<CheckBox> cbxList = this.getOutputCbxList();
			// Nothing happens beyond the prompt when no box is checked.
			if (cbxList.Count == 0)
			{
				MessageBox.Show(this, "アップロードしたい帳票を選択してください。", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			//テスト情報の取得
			DateTime testStartDate = DateTime.Parse(this.dataUnitEntity.GetOptionValue(testId, "startDate"));
			SheetInfoEntity sheetInfo = this.sheetInfoEntity;
			QuestionSettingEntity quEntity = new QuestionSettingEntity(this.connectionString, testId, sheetInfo, this.dataUnitEntity.getSheetNum(testId), dbType_SheetInfo);
			// numberType is stored as an integer option and cast to MainModel.numberType.
			MainModel.numberType numType = (MainModel.numberType)int.Parse(this.dataUnitEntity.GetOptionValue(testId, "numberType"));

			// A fresh download entity is built for the upload, separate from the
			// downloadDataEntity_GGLCLSRM field passed to the constructor.
			DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = new DownloadDataEntity_GGLCLSRM(this.connectionString, Core.BaseDAO.DBType.SQLite, this.testId);

			//Googleクラスルーム GoogleClassroomのコースID
			var tmpCouce = this.dataUnitEntity.GetOptionValue2(testId, "GCR_CourseId");
			if (tmpCouce.Length > 0 && tmpCouce != "")
			{
				// Multiple course IDs are stored pipe-separated; for example "c1|c2" becomes
				// ["c1", "c2"]. An empty option leaves the array as the entity built it.
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseIdArray = tmpCouce.Split(new char[] { '|' });
			}

			//Googleクラスルーム CourseWorkId
			var tmpWorkID = this.dataUnitEntity.GetOptionValue2(testId, "GCR_CourseWorkId");
			if (tmpWorkID.Length > 0 && tmpWorkID != "")
			{
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseWorkIdArray = tmpWorkID.Split(new char[] { '|' });
			}
			//Googleクラスルーム 名簿の絞込みをしているか
			bool isUsedNamelist_GoogleClassroom = false;
			var forBool = this.dataUnitEntity.GetOptionValue2(testId, "isUsedNamelist_GoogleClassroom");
			// A value that is not "true" or "false" leaves the entity's roster flag as
			// constructed.
			if (bool.TryParse(forBool, out isUsedNamelist_GoogleClassroom))
			{
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom = isUsedNamelist_GoogleClassroom;
			}

			// The upload window gets xmlPass and the key names so it can read the same name list
			// written at load time.
			UploadReportWindow uploadWin = new UploadReportWindow(testStartDate, this.testName, this.xmlPass, this.namelistKeyList, quEntity, numType, downloadDataEntity_GGLCLSRM);

			uploadWin.Owner = this;
			uploadWin.Icon = this.Icon;
			var B = uploadWin.ShowDialog();
			// ShowDialog returns a nullable bool; .Value is read directly, and true means the user
			// confirmed.
			if (B.Value)
			{
				bool output = false;
				string outputTempDirectory = ReportCreatorIF.CreateReportIF.CreateOutputTempDirectory_Now();
				List<string> failedReportList = new List<string>();

				// GGLクラスルームの場合は、生徒側のGoogleDriveにすでに親フォルダがあれば、それを使用するようにする。
				var TestFolderDict = uploadWin.uploader.GetReportFolderDict(appDispName);


				// Same throwaway loading ring as in btnOutpuClick, used only to compute a centered
				// screen point for the progress windows.
				System.Drawing.Point loadingRingLocation;
				using (FormLoadingRing fr = new FormLoadingRing(delegate
				{
				}, null))
				{
					var winLocation = this.PointToScreen(new System.Windows.Point(0, 0));
					loadingRingLocation = new System.Drawing.Point((int)(winLocation.X + this.Width / 2 - fr.Width / 2), (int)(winLocation.Y + this.Height / 2 - fr.Height / 2));
				}

				// プログレスウィンドウを作成する。
				using (var progressWindow = new ProgressWindow())
				{
					try
					{
						// The maximum counts checked standard and custom boxes, but only standard
						// boxes are processed below.
						int progressMax = cbxList_Standard.Where(c => c.IsChecked == true).Count();
						if (cbxList_Customs != null)
						{
							progressMax += cbxList_Customs.Where(c => c.IsChecked == true).Count();
						}
						progressWindow.Left = loadingRingLocation.X - progressWindow.Width / 2;
						progressWindow.Top = loadingRingLocation.Y - progressWindow.Height / 2;
						progressWindow.Title = "帳票出力";
						progressWindow.Maximum = progressMax;
						progressWindow.Value = 0;
						progressWindow.Show();
						ProgressWindow.DoEvents();
						progressWindow.Value = 0;

						#region 定型帳票出力処理
						// Passes the per-student folder dictionary from GetReportFolderDict so
						// each generated report goes into that student's existing folder.
						this.outputReport_Upload(cbxList_Standard, outputTempDirectory, ref output, ref failedReportList, appDispName, uploadWin.uploader, uploadWin.ReportUploadEntity, TestFolderDict, loadingRingLocation, progressWindow);
						#endregion
					}
					finally
					{
						// プログレスウィンドウを閉じられるようにする。
						progressWindow.Closable = true;
						progressWindow.Close();

					}
				}

				#region 結果報告を記す処理。
				if (output)
				{
					//リトライ超過フラグを初期化する
					uploadWin.uploader.isOver_RetryCount_AttachmentReports = false;

					// The retry flag is reset first, so the 429 message below reflects only the
					// course-work step that follows.
					var directoryPathDictionary = CreateDirectoryPathDictionary(this.dataUnitEntity);
					ReportCreatorBL.OutputReportCreator tmpReportCreator = new ReportCreatorBL.OutputReportCreator(
							this.connectionString, this.testId, this.sheetInfoEntity, DBType.SQLite,
							directoryPathDictionary, this.testId, this.connectionString_SheetInfo, this.dbType_SheetInfo,
							this.customSheetInfoDirectoryPath, this.testId, this.dataUnitEntity, this.downloadDataEntity_GGLCLSRM);

					using (var progressWindow = new ProgressWindow())
					{
						try
						{
							progressWindow.Left = loadingRingLocation.X - progressWindow.Width * 0.5;
							progressWindow.Top = loadingRingLocation.Y - progressWindow.Height * 0.5;
							progressWindow.Title = "コースワーク追加";
							progressWindow.Maximum = 2;
							progressWindow.Value = 0;
							progressWindow.Show();
							ProgressWindow.DoEvents();

							// Scores per examinee are loaded once and handed to whichever of the
							// three upload paths runs.
							DataTable tmpScoreDt = tmpReportCreator.reportItemCreator.getExamineeSoreDt_Test(testId);
							// New course work takes precedence; otherwise the Classroom-roster
							// flag chooses between uploading against the Classroom roster and
							// against the application's own name list.
							if (uploadWin.isUploadNewCourseWork)
							{
								//新しいコースワークを作成してアップロードする
								uploadWin.uploader.CreateCourseWorks(uploadWin.ReportUploadEntity, tmpScoreDt, testId, progressWindow);

							}
							else if (downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
							{
								//Googleクラスルームの名簿でアップロードした場合
								uploadWin.uploader.uploadReport_NameListOfGoogleClassroom(uploadWin.ReportUploadEntity, tmpScoreDt, testId, progressWindow, uploadWin.downloadDataEntity_GGLCLSRM, uploadWin.cbxIsReturn.IsChecked.Value);
							}
							else
							{
								//名簿データでアップロードした場合
								uploadWin.uploader.uploadReport_NameListOfDigitalScoring(uploadWin.ReportUploadEntity, tmpScoreDt, testId, progressWindow, uploadWin.downloadDataEntity_GGLCLSRM, uploadWin.cbxIsReturn.IsChecked.Value);

							}
						}
						finally {
							// プログレスウィンドウを閉じられるようにする。
							progressWindow.Closable = true;
							progressWindow.Close();

						}
					}

					// Message priority: failed reports first, then a student-task exception with
					// the affected member names, then the exceeded retry count; only the first
					// matching case is shown.
					string showMessage = "帳票のアップロードが完了しました。";
					if (failedReportList.Count > 0)
					{
						showMessage = "出力処理は完了しましたが、以下の帳票出力に失敗しました。";
						foreach (string failedReport in failedReportList)
						{
							showMessage = showMessage + Environment.NewLine + "・" + failedReport;
						}
					}
					else if (uploadWin.uploader.Exception_StudentTask != null)
                    {
						// Member names are appended one per line without bullets.
						showMessage = "出力処理は完了しましたが、帳票のアップロードに失敗した可能性があります。";
						if (uploadWin.uploader.Exception_memberNameList != null && uploadWin.uploader.Exception_memberNameList.Count > 0)
						{
							foreach (string failedStudent in uploadWin.uploader.Exception_memberNameList)
							{
								showMessage = showMessage + Environment.NewLine + failedStudent;
							}
						}

					}
					else if (uploadWin.uploader.isOver_RetryCount_AttachmentReports)
					{
						// Shown when attachment uploads ran out of retries after HTTP 429
						// (RESOURCE_EXHAUSTED) responses.
						showMessage = "出力処理は完了しましたが、帳票のアップロードに失敗した可能性があります。"
							+ Environment.NewLine 
							+ "HTTP 429: RESOURCE_EXHAUSTED" + Environment.NewLine
							+ "以下の原因が考えらます。"
							+ Environment.NewLine
							+ "・Googleアプリケーションのリソース不足の可能性があります。　時間をおいて再度、お試しください。"
							+ Environment.NewLine
							+ "・生徒のGoogleDriveの空き容量が不足している可能性があります。"
							;
					}


					MessageBox.Show(
					  showMessage,
					  appDispName,
					  MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					// No report produced output, so no course work was created or updated.
					MessageBox.Show("出力できる帳票がありませんでした", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				#endregion

				//テンポラリファイルを削除する。
				if (Directory.Exists(outputTempDirectory))
				{
					// A temporary-directory delete failure is only logged.
					try
					{
						Directory.Delete(outputTempDirectory, true);
					}
					catch (Exception tempError)
					{
						App.writeExceptionLog(tempError);
					}
				}
			}
		}
		/// <summary>
		/// Teams upload: same checks and test details as uploadBtnClick, but it creates assignments
		/// first, waits until submissions are set, generates the standard reports through the Teams
		/// uploader, then returns submissions when new course work was made.
		/// </summary>
		private void uploadBtn_TeamsClick()
		{
			string appDispName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
			List<CheckBox> cbxList = this.getOutputCbxList();
			if (cbxList.Count == 0)
			{
				MessageBox.Show(this, "アップロードしたい帳票を選択してください。", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			//テスト情報の取得
			DateTime testStartDate = DateTime.Parse(this.dataUnitEntity.GetOptionValue(testId, "startDate"));
			SheetInfoEntity sheetInfo = this.sheetInfoEntity;
			// Question settings use the sheet number stored for the test.
			QuestionSettingEntity quEntity = new QuestionSettingEntity(this.connectionString, testId, sheetInfo, this.dataUnitEntity.getSheetNum(testId), dbType_SheetInfo);
			MainModel.numberType numType = (MainModel.numberType)int.Parse(this.dataUnitEntity.GetOptionValue(testId, "numberType"));

			DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = new DownloadDataEntity_GGLCLSRM(this.connectionString, Core.BaseDAO.DBType.SQLite, this.testId);

			//Googleクラスルーム GoogleClassroomのコースID
			var tmpCouce = this.dataUnitEntity.GetOptionValue2(testId, "GCR_CourseId");
			if (tmpCouce.Length > 0 && tmpCouce != "")
			{
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseIdArray = tmpCouce.Split(new char[] { '|' });
			}

			//Googleクラスルーム CourseWorkId
			var tmpWorkID = this.dataUnitEntity.GetOptionValue2(testId, "GCR_CourseWorkId");
			if (tmpWorkID.Length > 0 && tmpWorkID != "")
			{
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseWorkIdArray = tmpWorkID.Split(new char[] { '|' });
			}
			//Googleクラスルーム 名簿の絞込みをしているか
			bool isUsedNamelist_GoogleClassroom = false;
			var forBool = this.dataUnitEntity.GetOptionValue2(testId, "isUsedNamelist_GoogleClassroom");
			if (bool.TryParse(forBool, out isUsedNamelist_GoogleClassroom))
			{
				downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom = isUsedNamelist_GoogleClassroom;
			}

			UploadReportWindow_Teams uploadWin = new UploadReportWindow_Teams(testStartDate, this.testName, this.xmlPass, this.namelistKeyList, quEntity, numType, downloadDataEntity_GGLCLSRM);

			uploadWin.Owner = this;
			uploadWin.Icon = this.Icon;
			var B = uploadWin.ShowDialog();
			// Everything after confirmation runs with the window disabled, and the finally block
			// re-enables it.
			if (B.Value)
			{
				try
				{
					// The caller has already disabled the window; disabling again keeps it
					// disabled if this method is entered another way.
					this.IsEnabled = false;
					bool output = false;
					var directoryPathDictionary = CreateDirectoryPathDictionary(this.dataUnitEntity);
					ReportCreatorBL.OutputReportCreator tmpReportCreator = new ReportCreatorBL.OutputReportCreator(
							this.connectionString, this.testId, this.sheetInfoEntity, DBType.SQLite,
							directoryPathDictionary, this.testId, this.connectionString_SheetInfo, this.dbType_SheetInfo,
							this.customSheetInfoDirectoryPath, this.testId, this.dataUnitEntity, this.downloadDataEntity_GGLCLSRM);
					// Scores are loaded before assignments are created, because CreateCourseWorks
					// takes them.
					DataTable tmpScoreDt = tmpReportCreator.reportItemCreator.getExamineeSoreDt_Test(testId);

					System.Drawing.Point loadingRingLocation;
					using (FormLoadingRing fr = new FormLoadingRing(delegate
					{
					}, null))
					{
						var winLocation = this.PointToScreen(new System.Windows.Point(0, 0));
						loadingRingLocation = new System.Drawing.Point((int)(winLocation.X + this.Width / 2 - fr.Width / 2), (int)(winLocation.Y + this.Height / 2 - fr.Height / 2));
					}

					#region 課題作成処理
					using (var progressWindow = new ProgressWindow())
					{
						try
						{
							// The progress maximum is the number of courses whose IsTarget is
							// true, one step per course.
							var tmpTargetCloors = from r in uploadWin.ReportUploadEntity.CourseDt.AsEnumerable() where (bool)r["IsTarget"] == true select r;
							progressWindow.Left = loadingRingLocation.X - progressWindow.Width * 0.5;
							progressWindow.Top = loadingRingLocation.Y - progressWindow.Height * 0.5;
							progressWindow.Title = "課題追加";
							progressWindow.Maximum = tmpTargetCloors.Count();
							progressWindow.Value = 0;
							progressWindow.Show();
							ProgressWindow.DoEvents();

							// Assignments must exist before reports are generated, since the
							// reports are uploaded against them.
							uploadWin.uploader_Teams.CreateCourseWorks(uploadWin.ReportUploadEntity, testId, tmpScoreDt, progressWindow);
						}
						finally
						{
							// プログレスウィンドウを閉じられるようにする。
							progressWindow.Closable = true;
							progressWindow.Close();
						}
					}
					#endregion

					// Local temporary folder that holds generated reports before upload.
					string createdFolderTemp_Local = ReportCreatorIF.CreateReportIF.CreateOutputTempDirectory_Now();
					List<string> failedReportList = new List<string>();

					// The ring receives a delegate that loops until
					// ReportUploadEntity.setSubmission becomes true, and the ring is shown
					// modally, so report generation starts only after that.
					using (FormLoadingRing fr1 = new FormLoadingRing(delegate
					{
						do
						{
							//提出物の設定が終わるまで待つ。
						} while (uploadWin.ReportUploadEntity.setSubmission != true);

					}, null))
					{
						var winLocation = this.PointToScreen(new System.Windows.Point(0, 0));
						fr1.Location = new System.Drawing.Point((int)(winLocation.X + this.Width / 2 - fr1.Width / 2), (int)(winLocation.Y + this.Height / 2 - fr1.Height / 2));

						// ShowDialog blocks here; the location set just before centers the ring on
						// this window.
						fr1.ShowDialog();
					}

					// プログレスウィンドウを作成する。
					using (var progressWindow = new ProgressWindow())
					{
						try
						{
							// 出力するフォルダをチェック数から計算する
							int progressMax = cbxList_Standard.Where(c => c.IsChecked == true).Count();
							if (cbxList_Customs != null)
							{
								progressMax += cbxList_Customs.Where(c => c.IsChecked == true).Count();
							}
							progressWindow.Left = loadingRingLocation.X - progressWindow.Width / 2;
							progressWindow.Top = loadingRingLocation.Y - progressWindow.Height / 2;
							progressWindow.Title = "帳票出力";
							progressWindow.Maximum = progressMax;
							progressWindow.Value = 0;
							progressWindow.Show();
							ProgressWindow.DoEvents();
							progressWindow.Value = 0;

							#region 定型帳票出力処理
							// Only the standard boxes are generated and uploaded in the Teams
							// path.
							this.outputReport_UploadTeams(cbxList_Standard, createdFolderTemp_Local, ref output, ref failedReportList, appDispName, uploadWin.uploader_Teams, uploadWin.ReportUploadEntity, loadingRingLocation, progressWindow);
							#endregion
						}
						finally
						{
							// プログレスウィンドウを閉じられるようにする。
							progressWindow.Closable = true;
							progressWindow.Close();
						}
					}

					#region 結果報告を記す処理。
					// When at least one report was generated, the follow-up step runs and a
					// summary using the same priority as the Classroom path is shown.
					if (output)
					{
						using (var progressWindow = new ProgressWindow())
						{
							try
							{
								progressWindow.Left = loadingRingLocation.X - progressWindow.Width * 0.5;
								progressWindow.Top = loadingRingLocation.Y - progressWindow.Height * 0.5;
								progressWindow.Title = "コースワーク追加";
								progressWindow.Maximum = 2;
								progressWindow.Value = 0;
								progressWindow.Show();
								ProgressWindow.DoEvents();

								// Submissions are returned only when the upload window created new
								// course work.
								if (uploadWin.isUploadNewCourseWork)
								{
									//提出物を返却する
									uploadWin.uploader_Teams.SetSubmissionRetuenAsync(uploadWin.ReportUploadEntity);
								}
							}
							finally
							{
								// プログレスウィンドウを閉じられるようにする。
								progressWindow.Closable = true;
								progressWindow.Close();
							}
						}

						string showMessage = "帳票のアップロードが完了しました。";
						if (failedReportList.Count > 0)
						{
							showMessage = "出力処理は完了しましたが、以下の帳票出力に失敗しました。";
							foreach (string failedReport in failedReportList)
							{
								showMessage = showMessage + Environment.NewLine + "・" + failedReport;
							}
						}
						else if (uploadWin.uploader_Teams.Exception_StudentTask != null)
						{
							showMessage = "出力処理は完了しましたが、帳票のアップロードに失敗した可能性があります。";
							if (uploadWin.uploader_Teams.Exception_memberNameList != null && uploadWin.uploader_Teams.Exception_memberNameList.Count > 0)
							{
								foreach (string failedStudent in uploadWin.uploader_Teams.Exception_memberNameList)
								{
									showMessage = showMessage + Environment.NewLine + failedStudent;
								}
							}

						}
						else if (uploadWin.uploader_Teams.isOver_RetryCount_AttachmentReports)
						{
							showMessage = "出力処理は完了しましたが、帳票のアップロードに失敗した可能性があります。"
								+ Environment.NewLine
								+ "HTTP 429: RESOURCE_EXHAUSTED" + Environment.NewLine
								+ "以下の原因が考えらます。"
								+ Environment.NewLine
								+ "・Googleアプリケーションのリソース不足の可能性があります。　時間をおいて再度、お試しください。"
								+ Environment.NewLine
								+ "・生徒のGoogleDriveの空き容量が不足している可能性があります。"
								;
						}

						MessageBox.Show(
						  showMessage,
						  appDispName,
						  MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
					else
					{
						MessageBox.Show("出力できる帳票がありませんでした", appDispName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						// Without any generated report, the teacher folder prepared by the Teams
						// uploader is deleted.
						uploadWin.uploader_Teams.DeleteTeacherFolder();
					}
					#endregion

					//テンポラリファイルを削除する。
					if (Directory.Exists(createdFolderTemp_Local))
					{
						try
						{
							Directory.Delete(createdFolderTemp_Local, true);
						}
						catch (Exception tempError)
						{
							App.writeExceptionLog(tempError);
						}
					}
				}
				finally
				{
					this.IsEnabled = true;
				}
			}
		}
		private void uploadReport(string appDispName, ReportUploader uploader, ReportUploadEntity uploaderEntity)
		{
			// Uploads two copies of a one-row Excel file into every folder returned by
			// GetTestFolderDict, then removes the temporary folder and reports completion. Keys of
			// the dictionary are user IDs and values are folder IDs.
			Dictionary<string, string> testFolderDict = uploader.GetTestFolderDict(appDispName, uploaderEntity);

			// 出力ファイル用のテンポラリフォルダを作成
			string outputTempFolder = System.IO.Path.Combine(
				System.IO.Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + ".tmp");
			// The temporary folder sits in the system temp path and is named by the current
			// second, e.g. 20240101120000.tmp form.
			Directory.CreateDirectory(outputTempFolder);

			// 出力ファイル
			string templateFile = System.IO.Path.Combine(outputTempFolder, "tmp.xlsx");
			// A one-column "No." table with one row holding 1 becomes tmp.xlsx, the template
			// copied for each user.
			DataTable dt = new DataTable();
			dt.Columns.Add("No.", typeof(string));
			dt.Rows.Add(dt.NewRow());
			dt.Rows[0][0] = 1;
			Core.OutputData.OutputExcel(templateFile, dt);

			// Tasks for both files of every user are collected in one list.
			List<Task> tasks = new List<Task>();
			// ユーザーID毎／生徒毎
			foreach (var pair in testFolderDict)
			{
				var folderId = pair.Value;
				var userId = pair.Key;

				// ファイルを作る
				var testFile1 = System.IO.Path.Combine(outputTempFolder, userId + "report1.xlsx");
				// Copy throws when the target exists, so two users with the same ID would fail
				// here.
				System.IO.File.Copy(templateFile, testFile1);
				tasks.AddRange(uploader.GetUploadFileTaskList(testFile1, folderId, userId));

				// ファイルを作る
				var testFile2 = System.IO.Path.Combine(outputTempFolder, userId + "report2.xlsx");
				System.IO.File.Copy(templateFile, testFile2);
				tasks.AddRange(uploader.GetUploadFileTaskList(testFile2, folderId, userId));
			}

			foreach (var task in tasks)
			{
				var tmp = task.Status;
			}

			// Deletion is retried up to 100 times, 100 ms apart (about 10 seconds in total); the
			// exception from the hundredth failure is rethrown.
			int retryCount = 0;
			// 削除時に一時的にエラーが出ることがあるため、リトライする。
			while (retryCount < 100)
			{
				try
				{
					Directory.Delete(outputTempFolder, true);
				}
				catch(Exception e)
                {
					// On attempt index 99 the last exception is thrown instead of retrying again.
					if(retryCount == 99)
					{
						throw e;
					}
					retryCount++;
					Console.WriteLine("delete:" + retryCount);
					System.Threading.Thread.Sleep(100);
					continue;
				}
				break;
            }


			MessageBox.Show("出力完了");
		}
        #endregion
    }
}
