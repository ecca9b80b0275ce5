/*
 * Drives a WPF dialog that either creates a new exam dataunit or edits an existing one, and the
 * row count of the key table in dataunitDs decides which mode every method takes. On load,
 * SetNumberControl reads the number-type definitions from the setting XML and builds three lists
 * of UcNumber controls. SetControl then fills those controls from the option table when editing,
 * or from user config values when creating. For certain ApplicationDisplayName values it also adds
 * an exam-type button or a collapsed hide-name checkbox. btnOK_Click validates the input, writes
 * options into dataunitDs, saves through DataunitManager, and saves the number-conversion settings
 * held in convertNumber. In edit mode it copies the digit settings to child dataunits, and when
 * tests were requested it creates them through the FormExamTypeSelect instance kept in fets.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Core;
using Definition;
using CustomSettingIF;
using DataunitIF;
using MarkKun3.CustomDataunitProperty;
using System.Windows.Media;

namespace MarkKun3
{
	/// <summary>
	/// ExamWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ExamWindow : System.Windows.Window
	{
		#region 宣言

		public DataSet dataunitDs;

		/// <summary>
		/// Set only in btnCreateTest_Click after the exam-type dialog returns true. btnOK_Click
		/// reads it to decide whether to create tests, and the caller can read it after the dialog
		/// closes.
		/// </summary>
		public bool isTestCreate = false;

		/// <summary>
		/// Passed to subjectGroupMethodsUI as the exam id when loading registered types. When tests
		/// are created, it is overwritten with the saved exam's ID so the caller can read it
		/// afterwards.
		/// </summary>
		public long unitId;

		private long parentID;
		/// <summary>
		/// Filled by SetNumberControl from the "number" node; code only ever reads element [0].
		/// </summary>
		private List<UcNumber> ucNumberList;						// 型：数字
		/// <summary>
		/// One control per comma-separated name in the "gradeClassNumber" node; digits are saved
		/// joined with '|' in list order.
		/// </summary>
		private List<UcNumber> ucGradeClassNumberList;		// 型：学年・組（固定）
		/// <summary>
		/// Either holds full digit controls or name-only controls, depending on the
		/// digitSettingVisible attribute; btnOK_Click tells the two apart by the visibility of the
		/// first control's gbxNumber.
		/// </summary>
		private List<UcNumber> ucCustomizeNumberList;		// 型：自由
		private DataunitEntity dataunitEntity;
		private string settingXmlFilePath;
		/// <summary>
		/// Created in the constructor with the key ID, so custom property controls exist before
		/// SetControl loads saved values into them.
		/// </summary>
		private CustomDataunitProperty.Manager customDataunitPropertyManager;
		/// <summary>
		/// Holds the conversion-setting tables, keyed by number type name; it is shared with
		/// NumberConvertWindow and copied for child dataunits.
		/// </summary>
		private NumberConverter convertNumber;//番号変換

		private string sheetInfoDbConnectionString;
		private string customSheetDirectoryPath;
		private string settingConnectionString;
		
		/// <summary>
		/// Index 0, 1 and 2 hold the numberConvertButton flag for number, gradeClassNumber and
		/// customize; the radio handlers use it to show or hide btnNumberConvert.
		/// </summary>
		private bool[] numberConvertsetting;

		/// <summary>
		/// Exam-type table built by CreateExamTypeDt with extra checkCol, 科目 and isUse columns; it
		/// is replaced by the dialog's table when the dialog returns true.
		/// </summary>
		private DataTable ExamTypedt = new DataTable();
		/// <summary>
		/// Names of tests already registered under this exam; btnCreateTest_Click uses it so
		/// existing tests are not created again.
		/// </summary>
		private List<string> testList = new List<string>();

		/// <summary>
		/// Kept after the dialog closes because btnOK_Click calls createTest on it; it is assigned
		/// only in btnCreateTest_Click.
		/// </summary>
		private FormExamTypeSelect fets;
		/// <summary>
		/// Datasets returned by fets.createTest, left for the caller to read.
		/// </summary>
		public List<DataSet> testdataunitDss = new List<DataSet>();
		/// <summary>
		/// Deduplicated subject names gathered from the checked exam types, passed to createTest.
		/// </summary>
		private List<string> CreatKamokuList = new List<string>();

		readonly MarkKunSetting markKunSetting;
		
		#endregion
		
		#region EXAM Window
		/// <summary>
		/// Stores the arguments and builds the custom property controls here, so they exist before
		/// Window_Loaded. That matters because SetControl writes saved option values into them.
		/// </summary>
		public ExamWindow(DataunitEntity _dataunitEntity, DataSet _dataunitDs, long _parentID, string _settingXmlFilePath, string sheetInfoDbConnectionString, string customSheetDirectoryPath, long unitId, string settingConnectionString, MarkKunSetting markKunSetting)
		{
			this.InitializeComponent();

			this.dataunitEntity = _dataunitEntity;
			this.dataunitDs = _dataunitDs;
			this.parentID = _parentID;
			this.settingXmlFilePath = _settingXmlFilePath;
			this.unitId = unitId;
			this.settingConnectionString = settingConnectionString;

			this.markKunSetting = markKunSetting;

			//---20130702 カスタムプロパティ対応------------------------------
			string keyID;
			// A new exam has no key row, so keyID falls back to "0" and long.Parse below still
			// succeeds.
			if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count < 1)
			{
				keyID = "0";
			}
			else
			{
				keyID = this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString();
				// A DBNull ID turns into an empty string through ToString, which is why an empty
				// result also falls back to "0".
				if ((keyID == null) || (keyID.Length == 0))
				{
					keyID = "0";
				}
			}
			// Custom properties are read from the "report" folder under the custom setting
			// directory.
			string reportPath = System.IO.Path.Combine(CustomSettingDirectory.GetCustomSettingDirectoryPath(), "report");//カスタム設定からレポート用カスタムプロパティを読んでくるため
			customDataunitPropertyManager = new CustomDataunitProperty.Manager(CustomDataunitProperty.Manager.CustomPropertyMode.exam, long.Parse(keyID), this.parentID, dataunitEntity, reportPath);
			// Controls are appended in PropertyNameList order, which fixes their order on screen.
			if (this.customDataunitPropertyManager.ExistsCustomProperties)
			{
				foreach (string propertyName in customDataunitPropertyManager.PropertyNameList)
				{
					this.stackPanelCustomProperties.Children.Add(this.customDataunitPropertyManager.GetControl(propertyName));
				}
			}
			//----------------------------------------------------------------

			this.sheetInfoDbConnectionString = sheetInfoDbConnectionString;
			this.customSheetDirectoryPath = customSheetDirectoryPath;
		}

		/// <summary>
		/// The order here matters. The lists must exist before SetControl, because SetNumberControl
		/// adds to them. SetEnabledControl disables the number groups only after SetControl has
		/// filled them. CheckNumberConvert needs convertNumber, which SetNumberControl creates.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Keeps the typed name within the length DataunitEntity allows for a dataunit name.
			this.tbxExamName.MaxLength = DataunitEntity.dataunitName_MaxLength;

			// Recreated on every load. SetNumberControl only appends, so these must be empty lists
			// first.
			this.ucNumberList = new List<UcNumber>();
			this.ucGradeClassNumberList = new List<UcNumber>();
			this.ucCustomizeNumberList = new List<UcNumber>();

			//---20130702 カスタムプロパティ対応------------------------------
			//保存された値の読み込を行うように変更---
			this.SetControl();
			this.SetEnabledControl();
			//------------------------------------
			this.CheckNumberConvert();
			
			// This branch runs only for one specific ApplicationDisplayName value from app config.
			if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3Lite")
			{
				// choose template name
				string customSheetDirectoryTemporaryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Components");
				string mstsgimFilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMstMrk.xmsl");
				string mstsgidFilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMstMrk.xssd");
				//check if template files exist
				if(System.IO.File.Exists(mstsgimFilePath) && System.IO.File.Exists(mstsgidFilePath))
				{
					setbtnCreateTest();
				}

				// make subjectGroupMethodsUI
				CommonConfirmerUI.subjectGroupMethodsUI mstsgM = new CommonConfirmerUI.subjectGroupMethodsUI(mstsgimFilePath, mstsgidFilePath, this.dataunitEntity, this.settingConnectionString, null, 0, false,false);

				//新規作成かどうか
				bool isCreateExam = false;
				// No key row means a new exam, so no registered exam types or tests need to be
				// loaded.
				if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
				{
					isCreateExam = true;
				}
				
				List<string> dicExamTypeNameList = new List<string>();
				testList = new List<string>();
				if (!isCreateExam)
				{
					// choose template name
					string customSheetDirectoryTemporaryPath2 = System.IO.Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(this.customSheetDirectoryPath)));
					string mstsgimFilePath2 = System.IO.Path.Combine(customSheetDirectoryTemporaryPath2, "outputSettingMrk.xmsl");
					string mstsgidFilePath2 = System.IO.Path.Combine(customSheetDirectoryTemporaryPath2, "outputSettingMrk.xssd");

					// make subjectGroupMethodsUI
					CommonConfirmerUI.subjectGroupMethodsUI exammstsgM = new CommonConfirmerUI.subjectGroupMethodsUI(mstsgimFilePath2, mstsgidFilePath2, this.dataunitEntity, this.settingConnectionString, null, unitId, false,true);
					exammstsgM.getKamokudt(unitId, null);

					// These registered type names later mark rows as checked and in use in
					// CreateExamTypeDt.
					dicExamTypeNameList = exammstsgM.getExamTypeNameList(this.unitId); //登録値取得
					// Existing test names are stored so btnCreateTest_Click can skip subjects that
					// already have a test.
					testList = exammstsgM.getExamTestNameList(this.unitId);
				}

				// In create mode dicExamTypeNameList stays empty, so every row starts unchecked.
				this.ExamTypedt = CreateExamTypeDt(mstsgM, isCreateExam, dicExamTypeNameList);
			}

			// デジらく採点の時
			if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
				Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
				Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版"){
				// 動的に生成するチェックボックスを作成する。
				System.Windows.Controls.CheckBox chkDynamic = new System.Windows.Controls.CheckBox();
				// The name is the only handle btnOK_Click uses to find this checkbox again among
				// stackPanelDigitalScoring's children. It starts unchecked and collapsed.
				chkDynamic.Name = "chkHideNamePart";//生成するチェックボックスは同じ名前を指定する
				chkDynamic.Content = "サブ採点者に氏名を隠す";
				chkDynamic.IsChecked = false;
				chkDynamic.Visibility =Visibility.Collapsed;
				this.stackPanelDigitalScoring.Children.Add(chkDynamic);

				//新規作成かどうか
				bool isCreateExam = false;
				// Same create-mode test as above: an empty key table means a new exam.
				if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
				{
					isCreateExam = true;
				}

				//更新時の場合は　オプションテーブルから現在の値を取得
				if (!isCreateExam)
				{
					//文面から設定されているかどうかチェック
					if (((this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable()).Any(r => (((r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HideNamePart") && (Convert.ToBoolean( r[DataunitEntity.GetColumnName_OptionTable_OptionValue()]))))))){
						// Checked only when an option row named HideNamePart exists and its value
						// converts to true; otherwise the box stays unchecked.
						chkDynamic.IsChecked = true;
					}
				}
			}

			// Puts the cursor in the name box, which is the first field btnOK_Click validates.
			this.tbxExamName.Focus();
		}
		
		#region Settingの初期値をセットします
		/// <summary>
		/// 編集内容と各コントロールをバインド
		/// </summary>
		private void SetControl()
		{
			//番号選択タイプを設定する
			//---20120716 コントロールの並び順を設定ファイルで決定し変更可能にする(未保存コントロールのみ変更)-------------------
			this.SetNumberControl();
			//----------------------------------------------------------------

			this.tblockExamName.Text = this.markKunSetting.textExamNameE + "名を入力してください。";
			// The prompt texts are built from the configurable exam label in markKunSetting.
			this.tblockStartDate.Text = this.markKunSetting.textExamNameE + "開始日を選択してください";
			this.tblockEndDate.Text = this.markKunSetting.textExamNameE + "終了日を選択してください";

			// In edit mode, saved option rows override the XML defaults that SetNumberControl
			// applied.
			if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0) //既存実施回から編集モード
			{
				// The name is cast directly to string, so the key row is expected to hold a
				// non-null name.
				this.tbxExamName.Text = (string)this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
				
				//以降はDBから値(DataTable)を積み込む
				foreach(DataRow dRow in this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
				{
					// Each option row is dispatched by its name; a row name that matches no case
					// falls into the custom-property handling.
					switch((string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()])
					{
						// Stored date text is passed through MainModel.ChangeDate with true before
						// parsing; btnOK_Click writes it back through the same call.
						case "startDate":
						{
							//2014/05/21日付変更
							this.dpStart.SelectedDate = DateTime.Parse(MainModel.ChangeDate(dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), true));
							break;
						}
						case "endDate":
						{
							//2014/05/21日付変更
							this.dpEnd.SelectedDate = DateTime.Parse(MainModel.ChangeDate(dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), true));
							break;
						}
						// The stored value is the integer of the number type. Setting a radio here
						// raises its Checked handler, which rebuilds stackNumber for that type.
						case "numberType":
						{
							int tempNumberType = int.Parse(dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
							MainModel.numberType numberType = (MainModel.numberType)Enum.Parse(typeof(MainModel.numberType), dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
							if (tempNumberType == (int)MainModel.numberType.number)
							{
								this.rdbNumber.IsChecked = true;
								// The number_digit row is expected to exist with this type;
								// indexing [0] throws if it is missing.
								DataRow[] digiRow = this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
								this.ucNumberList[0].numericUpDown.Value = int.Parse(digiRow[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
							}
							else if (tempNumberType == (int)MainModel.numberType.gradeClassNumber)
							{
								this.rdbGradeClassNumber.IsChecked = true;
								DataRow[] digiRow = this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
								// Digits are stored joined with '|'. For example, "1|2|4" gives 1,
								// 2 and 4 for three controls in list order. When the count differs
								// from the control count, the XML defaults are kept.
								string[] numberArray = ((string)digiRow[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split (new Char[] {'|'});
								if (this.ucGradeClassNumberList.Count == numberArray.Length)
								{
									for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
									{
										this.ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(numberArray[i]);
									}
								}
							}
							else if (tempNumberType == (int)MainModel.numberType.customize)
							{
								this.rdbCustom.IsChecked = true;
								DataRow[] digiRow = this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
								// Same '|' format as grade-class digits; a count mismatch leaves
								// the defaults in place.
								string[] numberArray = ((string)digiRow[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split(new Char[] { '|' });
								if (this.ucCustomizeNumberList.Count == numberArray.Length)
								{
									for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
									{
										this.ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(numberArray[i]);
									}
								}
							}
							//以下、桁数変換、文字列変換を行う
							this.convertNumber.SetStringConvertSettingDataset(long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), this.dataunitEntity.ConnectionString, (MainModel.numberType)tempNumberType);
							break;
						}
						// Any other option row whose name matches a custom property gets its saved
						// text pushed into that control; other rows are ignored here.
						default:
						{
							//---20130702 カスタムプロパティ対応------------------------------
							//保存された値をカスタムプロパティに設定
							if (this.customDataunitPropertyManager.ExistsCustomProperties && this.customDataunitPropertyManager.PropertyNameList.Contains((string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()]))
							{
								this.customDataunitPropertyManager.SetControlValue((string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()], dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
							}
							//----------------------------------------------------------------
							break;
						}
					}
				}

				// Edit mode relabels the window and the OK button so the same dialog reads as a
				// change.
				this.Title = this.markKunSetting.textExamNameE + "変更";
				this.btnOK.Content = "変更";
			}
			else
			{
				// New exams default both dates to today.
				this.dpStart.SelectedDate = System.DateTime.Now;
				this.dpEnd.SelectedDate = System.DateTime.Now;

				//---20130627 設定ファイルから前回値を取得----
				string type = Core.ConfigControler.GetUserConfigValue("NumberType", "");
				// Create mode restores the last saved type from user config. An empty value falls
				// back to the radio checked by the XML isChecked attribute. A non-empty value must
				// parse as an int, or int.Parse throws.
				if (((type.Length == 0) && (this.rdbNumber.IsChecked == true)) || ((type.Length > 0) && (int.Parse(type) == (int)MainModel.numberType.number)))
				{
					this.rdbNumber.IsChecked = true;

					//---20130628 番号桁数で設定ファイルの対象項目を更新していることを確認-------------------------
					string DigitNumberValue = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
					int intDigitNumberValue = 0;
					// A saved digit count is applied only if it parses and lies within the
					// control's Minimum and Maximum; otherwise the XML default stays.
					if (int.TryParse(DigitNumberValue,out intDigitNumberValue) &&
						this.ucNumberList[0].numericUpDown.Minimum <= intDigitNumberValue && 
						this.ucNumberList[0].numericUpDown.Maximum >= intDigitNumberValue )
					{
						this.ucNumberList[0].numericUpDown.Value = intDigitNumberValue;
					}
					//------------------------------------------------------------------------------------
					
					//以下、桁数変換、文字列変換を行う
					this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.number);
				}
				else if (((type.Length == 0) && (this.rdbGradeClassNumber.IsChecked == true)) || ((type.Length > 0) && (int.Parse(type) == (int)MainModel.numberType.gradeClassNumber)))
				{
					this.rdbGradeClassNumber.IsChecked = true;

					//---20130628 番号桁数で設定ファイルの対象項目を更新していることを確認-------------------------
					string DigitNumberValue = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
					// Same '|' format that btnOK_Click writes to the DigitNumber config value.
					string[] arrayValue = DigitNumberValue.Split(new Char[] { '|' });
					if (this.ucGradeClassNumberList.Count == arrayValue.Length)
					{
						for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
						{
							UcNumericUpDown numericUpDown = this.ucGradeClassNumberList[i].numericUpDown;
							int gradeValue = 0;
							if (int.TryParse(arrayValue[i], out gradeValue) &&
								numericUpDown.Minimum <= gradeValue &&
								numericUpDown.Maximum >= gradeValue )
							{
								numericUpDown.Value = gradeValue;
							}
						}
					}
					//------------------------------------------------------------------------------------

					//以下、桁数変換、文字列変換を行う
					this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.gradeClassNumber);
				}
				else if (((type.Length == 0) && (this.rdbCustom.IsChecked == true)) || ((type.Length > 0) && (int.Parse(type) == (int)MainModel.numberType.customize)))
				{
					this.rdbCustom.IsChecked = true;

					//---20130628 番号桁数で設定ファイルの対象項目を更新していることを確認-------------------------

					string DigitNumberValue = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
					// An empty DigitNumber leaves the XML defaults; this happens after a customize
					// save with hidden digit controls, where numberDigit stays empty.
					if (DigitNumberValue.Length > 0)
					{
						string[] arrayValue = DigitNumberValue.Split(new Char[] { '|' });
						if (this.ucCustomizeNumberList.Count == arrayValue.Length)
						{
							for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
							{
								UcNumericUpDown numericUpDown = this.ucCustomizeNumberList[i].numericUpDown;
								int customValue = 0;
								if (int.TryParse(arrayValue[i], out customValue) &&
									numericUpDown.Minimum <= customValue &&
									numericUpDown.Maximum >= customValue)
								{
									numericUpDown.Value = customValue;
								}
							}
						}
					}
					//------------------------------------------------------------------------------------

					//以下、桁数変換、文字列変換を行う
					this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.customize);

				}
				//-----------------------------------------------------------------------
				this.Title =  this.markKunSetting.textExamNameE + "作成";
				// Stores this window's Top in user config under MainFormLocationY whenever a new
				// exam is opened.
				Core.ConfigControler.SetUserConfigValue("MainFormLocationY", this.Top.ToString());
			}
		}
		#endregion

		#region 番号選択タイプを設定する
		/// <summary>
		/// 番号選択タイプを設定する
		/// </summary>
		private void SetNumberControl()
		{
			// A fresh converter and flag array are created on every call, so whatever is loaded
			// later replaces any previous state.
			this.convertNumber = new NumberConverter();
			this.numberConvertsetting = new bool[3];

			// XControler is disposed when the block ends, so all attribute reading happens inside
			// it.
			using(Core.XControler XCon = new Core.XControler(this.settingXmlFilePath))
			{
				string selectNode = "//numberInfo/numberType";
				// Each numberType node must carry every attribute read below, except
				// digitSettingVisible. A missing one gives a null attribute and throws on .Value,
				// and bool.Parse throws on non-boolean text.
				XmlNodeList arrayNodeList = XCon.getSelectNodes(selectNode);
				foreach(XmlNode arrayNode in arrayNodeList)
				{
					string type = arrayNode.Attributes["type"].Value;
					string name = arrayNode.Attributes["name"].Value;
					string defaultDigit = arrayNode.Attributes["defaultDigit"].Value;
					string minDigit = arrayNode.Attributes["minDigit"].Value;
					string maxDigit = arrayNode.Attributes["maxDigit"].Value;
					string format = arrayNode.Attributes["format"].Value;	//フォーマットは互換性を考え、このまま残す
					bool visible = bool.Parse(arrayNode.Attributes["visible"].Value);
					bool isChecked = bool.Parse(arrayNode.Attributes["isChecked"].Value);
					//---20120716 設定ファイルで変数を指定-------------------------------------------------------------------------------------
					bool numberConvertButton = bool.Parse(arrayNode.Attributes["numberConvertButton"].Value);
					//----------------------------------------------------------------
					switch(type)
					{
						// A single digit control; the XML min and max become the control's range,
						// and the default becomes its starting value.
						case "number":
						{
							this.ucNumberList.Add(new UcNumber(name,
								double.Parse(minDigit),
								double.Parse(maxDigit),
								int.Parse(defaultDigit)
								));
							// A visible="false" node hides the radio button, but its control is
							// still created.
							if (!visible)
							{
								this.rdbNumber.Visibility = Visibility.Collapsed;
							}
							this.numberConvertsetting[0] = numberConvertButton;
							break;
						}
						case "gradeClassNumber":
						{
							// name, defaultDigit, minDigit and maxDigit are parallel comma lists
							// indexed by position. For example, name "A,B" with defaultDigit "1,2"
							// gives two controls. The other lists need at least as many entries as
							// names, or indexing throws.
							string[] namesArray = name.Split(new Char[] { ',' });
							string[] DefaultDigitsArray = defaultDigit.Split(new Char[] { ',' });
							string[] minDigitsArray = minDigit.Split(new Char[] { ',' });
							string[] maxDigitsArray = maxDigit.Split(new Char[] { ',' });
							for (int i = 0; i < namesArray.Length; i++)
							{
								this.ucGradeClassNumberList.Add(new UcNumber(namesArray[i],
									double.Parse(minDigitsArray[i]),
									double.Parse(maxDigitsArray[i]),
									int.Parse(DefaultDigitsArray[i])
									));
							}
							if (!visible)
							{
								this.rdbGradeClassNumber.Visibility = Visibility.Collapsed;
							}
							this.numberConvertsetting[1] = numberConvertButton;
							break;
						}
						case "customize":
						{
							string[] namesArray = name.Split(new Char[]{','});
							string[] DefaultDigitsArray = defaultDigit.Split(new Char[]{','});
							string[] minDigitsArray = minDigit.Split(new Char[]{','});
							string[] maxDigitsArray = maxDigit.Split(new Char[]{','});
							// The customize radio is only ever made visible here; when visible is
							// false its visibility is whatever the markup sets.
							if (visible)
							{
								this.rdbCustom.Visibility = Visibility.Visible;
							}
							for(int i = 0; i < namesArray.Length; i++)
							{
								// DigitSettingVisible is checked per item, but it reads the same
								// node, so every item in this list gets the same kind of control.
								if (DigitSettingVisible(arrayNode))//digitSettingVisible属性が付加されていない場合は桁数表示
								{
									this.ucCustomizeNumberList.Add(new UcNumber(namesArray[i],
											double.Parse(minDigitsArray[i]), 
											double.Parse(maxDigitsArray[i]), 
											int.Parse(DefaultDigitsArray[i])
											));
								}
								else//digitSettingVisible属性が付加されている場合は桁数非表示
								{
									// A name-only control; btnOK_Click then saves "NONE" as the
									// digits and turns off name-list use.
									this.ucCustomizeNumberList.Add(new UcNumber(namesArray[i]));

								}
							}
							this.numberConvertsetting[2] = numberConvertButton;
							break;
						}
					}

					//---20120716ここから-------------------------
					switch (type)
					{
						case "number":
						{
							this.rdbNumber.IsChecked = isChecked;
							break;
						}
						case "gradeClassNumber":
						{
							this.rdbGradeClassNumber.IsChecked = isChecked;
							break;
						}
						case "customize":
						{
							this.rdbCustom.IsChecked = isChecked;
							break;
						}
					}
					//-------------------------------------------
				}
			}
		}
		#endregion

		/// <summary>
		/// 各タイプの桁数設定画面表示可否を判定
		/// </summary>
		/// <param name="ArrayNode">arrayNode</param>
		/// <returns>桁数設定表示：true, 非表示：false</returns>
		public static bool DigitSettingVisible(XmlNode ArrayNode)
		{
			if (ArrayNode.Attributes["digitSettingVisible"] == null)
			{
				return true;
			}
			bool digitSettingVisible = bool.Parse(ArrayNode.Attributes["digitSettingVisible"].Value);
			if (digitSettingVisible)
			{
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// 編集内容と各コントロールのマッピングを行うクラスです
		/// </summary>
		private void SetEnabledControl()
		{
			// Only existing exams are restricted. DataunitManager decides whether the number type
			// group and the digit controls can still change, given the exam's stored data. The
			// same SQLite connection string is passed for all three source pairs.
			if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0) //既存実施回から編集モード
			{
				long keyID = long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
				//---20130702 変更不可への変更----------------------------
				this.gbxSelectNumber.IsEnabled = DataunitIF.DataunitManager.ChangeableExamKeytype(keyID, dataunitEntity, this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite,this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite,this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
				//-------------------------------------------------------
				//---20130702 変更不可への変更----------------------------
				this.stackNumber.IsEnabled = DataunitIF.DataunitManager.ChangeableExamNumberDigit(keyID, dataunitEntity, this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite,this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite,this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
				//-------------------------------------------------------

			}
		}

		/// <summary>
		/// A CreateTestControl node with visible="false" suppresses the button. When the node is
		/// missing, the button is still added.
		/// </summary>
		private void setbtnCreateTest()
		{
			using(Core.XControler XCon = new Core.XControler(this.settingXmlFilePath))
			{
				string selectNode = "//examInfo/CreateTestControl";
				XmlNode userNode = XCon.getTargetSingleNode(selectNode);
				if(userNode != null) //見つからない場合はNULLを返す
				{
					bool Visible = bool.Parse(userNode.Attributes["visible"].Value);
					if(Visible == false)
						return;
				}
			}
						
			// The button is built in code and attached to stackPanelCreateTest, so it exists only
			// when Window_Loaded calls this method.
			WrapPanel panel = new WrapPanel();
			panel.Orientation = System.Windows.Controls.Orientation.Vertical;
			panel.Margin = new Thickness(10d, 10d, 10d, 10d);

			Button btnCreateTest = new Button();
			btnCreateTest.Name = "btnCreateTest";
			btnCreateTest.Content = "使用受験型の設定";
			btnCreateTest.Width = 110.0;
			btnCreateTest.Height = 30.0;
			btnCreateTest.Margin = new Thickness(10d, 10d, 10d, 10d);
			btnCreateTest.Click += new RoutedEventHandler(btnCreateTest_Click);
			panel.Children.Add(btnCreateTest); 

			stackPanelCreateTest.Children.Add(panel);
		}
		
		/// <summary>
		/// Builds the master-template subjectGroupMethodsUI, offers exam types in a dialog, and on
		/// OK records which subjects need new tests; the tests themselves are created only when OK
		/// is pressed in this window.
		/// </summary>
		private void btnCreateTest_Click(object sender, RoutedEventArgs e)
		{
			//テスト作成
			string customSheetDirectoryTemporaryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Components");
			
			string lite0016FilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMstMrk.xmsl");
			string lite0017FilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMstMrk.xssd");			

			CommonConfirmerUI.subjectGroupMethodsUI mstsgM  = new CommonConfirmerUI.subjectGroupMethodsUI(lite0016FilePath, lite0017FilePath, this.dataunitEntity, this.settingConnectionString, null, 0, false, true);
			//新規作成かどうか
			bool isCreateExam = false;
			// When editing, rows with isUse true are types already registered for this exam, so
			// they are removed and only new types are offered.
			if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
			{
				isCreateExam = true;
			}
			else
			{
				List<DataRow> delrow = new List<DataRow>();
				// Rows are collected first and removed afterwards, because removing from
				// ExamTypedt.Rows while enumerating it would break the enumeration.
				foreach (DataRow dr in ExamTypedt.Rows)
				{
					if (dr["isUse"].ToString() == "True")
						delrow.Add(dr);
				}

				foreach (DataRow dr in delrow)
				{
					ExamTypedt.Rows.Remove(dr);	
				}
			}

			// The dialog gets the current table and the existing test names; when it returns true,
			// its dt replaces ExamTypedt.
			fets = new FormExamTypeSelect(mstsgM,
								this.dataunitEntity,
								isCreateExam,
								this.ExamTypedt,
								testList);

			fets.Owner = this;
			fets.Icon = this.Icon;

			if (fets.ShowDialog() == true)
			{
				ExamTypedt = fets.dt;
				CreatKamokuList = new List<string>();
				// intchk is incremented for every row of the returned table, checked or not.
				int intchk = 0;
				// For each checked type, its subjects are added once. In edit mode, names in
				// testList are skipped. Example: checked types with subjects {A,B} and {B,C}, and
				// testList {A}, give {B,C}.
				foreach (DataRow dr in ExamTypedt.Rows)
				{
					intchk += 1;
					if (dr["checkCol"].ToString() == "True")
					{
						List<string> ExamTypeKmkList = mstsgM.getKamoku(0, long.Parse(dr[mstsgM.ColumnName_examTypeIdStr()].ToString()));
						foreach (string str in ExamTypeKmkList)
						{
							if (!CreatKamokuList.Contains(str))
							{
								if (!isCreateExam)
								{
									//作成済みのテストは除く
									if (!testList.Contains(str))
									{
										CreatKamokuList.Add(str);
									}
								}
								else
								{
									CreatKamokuList.Add(str);
								}
							}
						}

					}
				}
				// Because intchk counts all rows, isTestCreate becomes true whenever the returned
				// table has at least one row.
				if (intchk > 0)
				{
					this.isTestCreate = true;
				}
				else
				{
					this.isTestCreate = false;
				}
			}
		}

		#region BtnClick
		/// <summary>
		/// OKButtonがクリックされた場合の処理を行うメソッドです
		/// </summary>
		/// <param name="sender">OKbutton</param>
		/// <param name="e">EventArg</param>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			#region 実施回名の取得
			// Names are trimmed, so a name of only spaces is treated as empty and rejected.
			string examName = this.tbxExamName.Text.Trim();
			if (examName.Length == 0)
			{
				MessageBox.Show(this.markKunSetting.textExamNameE + "名を入力してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			#endregion

			DateTime startDate;
			DateTime endDate;

			#region 開始日の取得
			// Either date picker left empty stops the save before anything is written.
			if (this.dpStart.SelectedDate == null)
			{
				MessageBox.Show("開始日を設定してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			#endregion

			#region 終了日の取得
			if (this.dpEnd.SelectedDate == null)
			{
				MessageBox.Show("終了日を設定してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			#endregion
			
			//---20130701 桁数が全て0の場合は保存しない---
			if (this.rdbGradeClassNumber.IsChecked == true
				|| (this.rdbCustom.IsChecked == true && this.ucCustomizeNumberList.Count > 0 && this.ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible))
			{
				// Runs only for grade-class, or for customize when its digit controls are shown.
				// It passes as soon as any control has a value above 0. Example: digits 0,0,0 are
				// rejected, while 0,2,0 pass.
				bool isValidated = false;//有効な番号がチェックを行う。
				//学年組タイプとユーザー指定の時UcNumberListを判定する。
				foreach (UcNumber numCustom in (this.rdbGradeClassNumber.IsChecked == true ) ?
													this.ucGradeClassNumberList : this.ucCustomizeNumberList)
				{
					if (numCustom.numericUpDown.Value > 0){
						isValidated = true;
						break;
					}
				}
				if (isValidated == false)//有効な番号がなかった場合
				{
					MessageBox.Show("番号欄は全て0桁での登録は出来ません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
			}
				//----------------------------------------------------------------------------------

			#region 番号変換文字列チェック
			//番号変換チェック
			if(this.stackNumber.IsEnabled == true)
			{
				// Stays empty unless CheckConvertNumberDigit reports a problem. That check runs
				// only when the conversion table for the selected type has rows, and only while
				// stackNumber is enabled.
				string isCheckForNC = "";

				if (this.rdbNumber.IsChecked == true)
				{
					if (this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()].Rows.Count > 0)
					{
						List<UcNumber> ucList = this.ucNumberList;
						isCheckForNC = this.convertNumber.CheckConvertNumberDigit(MainModel.numberType.number, ucList);
					}
				}
				else if (this.rdbGradeClassNumber.IsChecked == true)
				{
					if (this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()].Rows.Count > 0)
					{
						List<UcNumber> ucList = this.ucGradeClassNumberList;
						isCheckForNC = this.convertNumber.CheckConvertNumberDigit(MainModel.numberType.gradeClassNumber, ucList);
					}
				}
				else
				{
					if(this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()].Rows.Count > 0)
					{
						List<UcNumber> ucList = this.ucCustomizeNumberList;
						isCheckForNC = this.convertNumber.CheckConvertNumberDigit(MainModel.numberType.customize, ucList);
					}		   
				}
				//-------------------------------------------------------------
				if (isCheckForNC.Length > 0)
				{
					// The converter's error text is appended to the message, and the save is
					// aborted.
					MessageBox.Show("番号変換設定でエラーがあるため登録が出来ません。 \n\r" + isCheckForNC,
						Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
			}
			#endregion

			#region 開始日と終了日のチェック
			startDate = this.dpStart.SelectedDate.Value;
			endDate = this.dpEnd.SelectedDate.Value;
			
			// Reversed dates are swapped rather than rejected. For example, a start of the 10th
			// and an end of the 5th are saved as the 5th to the 10th.
			if (this.dpStart.SelectedDate.Value > this.dpEnd.SelectedDate.Value)
			{
				// 逆日付入力の場合は開始日と終了日を交換する
				startDate = this.dpEnd.SelectedDate.Value;
				endDate = this.dpStart.SelectedDate.Value;
			}
			#endregion

			bool isNumberDigit = false;
			bool isNumberType = false;
			string numberDigit = "";
			// Set only on the edit path; it triggers updating the name-list properties and the
			// child dataunits after the save.
			bool isnamelistmodify = false;

			// Create path: options are collected in a Hashtable and handed to
			// MainModel.SetDatataTable, which builds the rows in dataunitDs before AddDataunit
			// persists them.
			if(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)//新規作成時
			{
				Hashtable attributes = new Hashtable();

				attributes.Add("startDate", startDate);
				attributes.Add("endDate", endDate);
				string numberType="";
				if (this.rdbNumber.IsChecked == true)
				{
					// The literal 0, 1 and 2 used for numberType here match the values written on
					// the edit path.
					attributes.Add("numberType", 0);
					attributes.Add("number_digit", this.ucNumberList[0].numericUpDown.Value);
					numberType = ((int)MainModel.numberType.number).ToString();
					numberDigit = this.ucNumberList[0].numericUpDown.Value.ToString();
				}
				else if (this.rdbGradeClassNumber.IsChecked == true)
				{
					attributes.Add("numberType", 1);
					string numDigit = "";
					// Digits are joined with '|'. For example, control values 1, 2 and 3 give
					// "1|2|3", which SetControl splits back later.
					for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
					{
						if (numDigit.Length > 0)
						{
							numDigit = numDigit + "|";
						}
						numDigit = numDigit + this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
					}
					attributes.Add("number_digit", numDigit);
					numberType = ((int)MainModel.numberType.gradeClassNumber).ToString();
					numberDigit = numDigit;
				}
				else if (this.rdbCustom.IsChecked == true)
				{
					attributes.Add("numberType", 2);

					//---20130702 番号桁数設定の表示有無で保存内容を切り替える------------------------
					if (this.ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)
					{
						string numDigit = "";
						for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
						{
							if (numDigit.Length > 0)
							{
								numDigit = numDigit + "|";
							}
							numDigit = numDigit + this.ucCustomizeNumberList[i].numericUpDown.Value.ToString();
						}
						attributes.Add("number_digit", numDigit);
						numberType = ((int)MainModel.numberType.customize).ToString();
						numberDigit = numDigit;
					}
					else
					{
						// With hidden digit controls, "NONE" is stored and name-list use is turned
						// off. numberType and numberDigit stay empty, so the config written below
						// carries no type.
						attributes.Add("number_digit", "NONE");
						attributes.Add("isUsedNamelist", "false");
					}
					//-------------------------------------------------------------------
				}
				//--------------------------------------------------

				//---20130702 カスタムプロパティ対応------------------------------
				if (this.customDataunitPropertyManager.ExistsCustomProperties)
				{
					// UcSelectExamButton controls are left out here because they save themselves
					// with the exam ID after the dataunit exists (see the loop after the save).
					foreach (string propertyName in this.customDataunitPropertyManager.PropertyNameList)
					{
						UserControl uc = this.customDataunitPropertyManager.GetControl(propertyName);
						if (typeof(CustomDataunitProperty.UcSelectExamButton) != uc.GetType())
						{
							attributes.Add(propertyName, this.customDataunitPropertyManager.GetControlValue(propertyName));
						}
					}
				}
				//------------------------------------------------------------------

				// デジらく採点の時、サブ採点者情報
				if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" || 
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" || 
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
				{
					//動的に生成したチェックボックスを取得する
					System.Windows.Controls.CheckBox chkDynamic = null;
					// The checkbox is found by the name set in Window_Loaded; if it is not there,
					// no HideNamePart option is added.
					foreach (System.Windows.Controls.Control obj in stackPanelDigitalScoring.Children)
					{
						if (obj.Name == "chkHideNamePart")
						{
							chkDynamic = (System.Windows.Controls.CheckBox)obj;
							break;
						}
					}
					//チェックボックスの操作 			
					if (chkDynamic != null)
					{
						//Datatableに値を格納
						attributes.Add("HideNamePart", chkDynamic.IsChecked);
					}

				}
				//-----------------------------------------------------------

				//---20130627 設定ファイルに前回値を保存-------
				Core.ConfigControler.SetUserConfigValue("NumberType", numberType);
				// These values become next time's defaults in SetControl's create branch.
				Core.ConfigControler.SetUserConfigValue("DigitNumber", numberDigit);
				//-------------------------------------------
				
				MainModel.SetDatataTable(ref this.dataunitDs, parentID, TestData.EnumTestType.exam, examName, attributes);

				#region 新規実施回作成時のパスで前回値を取得----------
				// AddDataunit takes the entity by ref. The key row's ID is read right after it to
				// load the new exam's conversion table, so the ID must be set by this point.
				DataunitIF.DataunitManager.AddDataunit(this.dataunitDs, ref this.dataunitEntity);
				this.convertNumber.GetStringConvertSettingTable(long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), this.dataunitEntity.ConnectionString);
				#endregion
			}
			else //既存実施回の編集モード
			{
				// Edit path: each existing option row is rewritten in place. An option with no row
				// is not added here, except through the create path.
				isnamelistmodify = true;
				this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = examName;
				foreach(DataRow dRow in this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
				{
					// The old value is captured before the row is overwritten, so a change can be
					// detected by comparing text.
					string oldValue = dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
					string newValue = "";
					switch((string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()])
					{
						case "startDate":
						{
							// Dates go through MainModel.ChangeDate with true, the same call
							// SetControl uses when reading them.
							dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = MainModel.ChangeDate(startDate.ToString(), true);
							break;
						}
						case "endDate":
						{
							dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = MainModel.ChangeDate(endDate.ToString(), true);
							break;
						}
						case "numberType":
						{
							if (this.rdbNumber.IsChecked == true)
							{
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 0;
							}
							else if (this.rdbGradeClassNumber.IsChecked == true)
							{
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
							}
							else
							{
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 2;
							}
							//---------------------------------------------------------------------
							newValue = dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
							if (oldValue != newValue)
							{
								isNumberType = true;
							}
							break;
						}
						case "number_digit":
						{
							if (this.rdbNumber.IsChecked == true)
							{
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = this.ucNumberList[0].numericUpDown.Value;
							}
							else if (this.rdbGradeClassNumber.IsChecked == true)
							{
								string numDigit = "";
								for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
								{
									if (numDigit.Length > 0)
									{
										numDigit = numDigit + "|";
									}
									numDigit = numDigit + this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
								}
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numDigit;
							}
							else
							{
								//---20130702 番号桁数設定の表示有無で保存内容を切り替える------------------------
								if (this.ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)
								{
									string numDigit = "";
									for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
									{
										if (numDigit.Length > 0)
										{
											numDigit = numDigit + "|";
										}
										numDigit = numDigit + this.ucCustomizeNumberList[i].numericUpDown.Value.ToString();
									}
									dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numDigit;
								}

								//---------------------------------------------------------------------
							}
							//---------------------------------------------------------------

							newValue = dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
							if (oldValue != newValue)
							{
								isNumberDigit = true;
							}
							// numberDigit takes the row's final text, which is what is later
							// copied into every child dataunit.
							numberDigit = newValue;
							break;
						}
						default:
						{
							//---20130702 カスタムプロパティ対応------------------------------
							//入力された値の読み込を行うように変更---
							if (this.customDataunitPropertyManager.ExistsCustomProperties)
							{
								dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = this.customDataunitPropertyManager.GetControlValue((string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()]);
							}
							//----------------------------------------------------------------
							break;
						}
					}
				}

				// デジらく採点の時、サブ採点者情報
				if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
				{
					//動的に生成したチェックボックスを取得する
					System.Windows.Controls.CheckBox chkDynamic = null;
					foreach (System.Windows.Controls.Control obj in stackPanelDigitalScoring.Children)
					{
						if (obj.Name == "chkHideNamePart")
						{
							chkDynamic = (System.Windows.Controls.CheckBox)obj;
							break;
						}
					}

					//チェックボックスの操作 			
					if (chkDynamic != null)
					{
						//Datatableに値を格納
						var list = this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().
							Where(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HideNamePart");

						// Only existing HideNamePart rows are updated; an exam saved without that
						// row does not gain one here.
						if (list.Count() > 0)
						{
							//実際に値を更新
							foreach (var item in list)
							{
								item[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = chkDynamic.IsChecked;
							}
						}
					}
				}
					//-----------------------------------------------------------
				DataunitIF.DataunitManager.EditDataunit(this.dataunitDs, ref this.dataunitEntity);
			}
			//---20130702 カスタムプロパティ対応------------------------------
			//入力された値の読み込を行うように変更---
			if (this.customDataunitPropertyManager.ExistsCustomProperties)
			{
				// Runs after either save path, so the key row now carries the exam ID that the
				// select-exam controls need for their own save.
				long exam_ID = long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
				foreach (string propertyName in this.customDataunitPropertyManager.PropertyNameList)
				{
					//実際に値を更新
					UserControl uc = this.customDataunitPropertyManager.GetControl(propertyName);
					if (typeof(CustomDataunitProperty.UcSelectExamButton) == uc.GetType())
					{
						((uc) as CustomDataunitProperty.UcSelectExamButton).Save(exam_ID);
					}
				}
			}
			//----------------------------------------------------------------
			this.SaveNumberConvert();

			if (isnamelistmodify == true)
			{
				long ExamID = long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
				DataTable dt = this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()];
				// Propagation runs when isUsedNamelist is missing or parses as true. A "false"
				// value, for example from a hidden-digit customize exam, skips it.
				DataRow[] foundRows = dt.Select("[" + DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = 'isUsedNamelist'", null, DataViewRowState.CurrentRows);
				if ((foundRows.Count() < 1) || (bool.Parse(foundRows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString())))
				{
					// One name-list property table is built from the settings and applied both to
					// this exam and to each child below.
					DataTable NamelistPropertyDt = MainModel.GetNamelistbaseProperties(dataunitEntity,ExamID, ExamID, settingXmlFilePath, this.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite); //親カテゴリがないのでid,parentID,DB

					if (NamelistEntity.ExistsNamelistProperty(this.dataunitEntity.ConnectionString, ExamID, Core.BaseDAO.DBType.SQLite))
					{
						NamelistEntity.EditKeyNumberDigitAndFormat(NamelistPropertyDt, this.dataunitEntity.ConnectionString, ExamID, Core.BaseDAO.DBType.SQLite);
					}

					// Each child dataunit receives the same digit string, converter settings and
					// name-list format as the parent exam.
					List<long> childIdList = this.dataunitEntity.GetChildDataunitIdList(ExamID);
					string[] numDigitArray = numberDigit.Split(new char[] { '|' });
					foreach (long childId in childIdList)
					{
						DataSet childDs = this.dataunitEntity.GetDataunitDs(childId);
						DataTable dt2 = childDs.Tables[DataunitEntity.GetTableName_OptionTable()];
						DataRow[] foundRows2 = dt2.Select("[" + DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = 'number_digit'", null, DataViewRowState.CurrentRows);
						// The child's option table is expected to hold a number_digit row;
						// indexing [0] throws if it does not.
						foundRows2[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numberDigit;
						DataunitIF.DataunitManager.EditDataunit(childDs, ref this.dataunitEntity);

						// The number type is taken from the radio buttons, with customize as the
						// fallback when neither of the first two is checked.
						MainModel.numberType numType = MainModel.numberType.number;
						if (this.rdbNumber.IsChecked == true)
						{
							numType = MainModel.numberType.number;
						}
						else if (this.rdbGradeClassNumber.IsChecked == true)
						{
							numType = MainModel.numberType.gradeClassNumber;
						}
						else
						{
							numType = MainModel.numberType.customize;
						}

						NumberConverter childConvert = new NumberConverter();
						// A copy of the parent converter loads the child's own table and then
						// saves under the child ID, so the parent's settings are written to each
						// child.
						childConvert = this.convertNumber.Copy();
						childConvert.GetStringConvertSettingTable(childId, this.dataunitEntity.ConnectionString);
						childConvert.Save(childId, numType, this.dataunitEntity.ConnectionString); 
						if (NamelistEntity.ExistsNamelistProperty(this.dataunitEntity.ConnectionString, childId, Core.BaseDAO.DBType.SQLite))
						{
							NamelistEntity.EditKeyNumberDigitAndFormat(NamelistPropertyDt, this.dataunitEntity.ConnectionString, childId, Core.BaseDAO.DBType.SQLite);
						}
					}
				}
			}
			
			//テスト作成
			if (isTestCreate)
			{
				//テスト作成
				long parentExamId = long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
				// Uses the same per-exam templates two levels above customSheetDirectoryPath as
				// Window_Loaded.
				string customSheetDirectoryTemporaryPath = System.IO.Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(this.customSheetDirectoryPath)));
				string lite0016FilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMrk.xmsl");
				string lite0017FilePath = System.IO.Path.Combine(customSheetDirectoryTemporaryPath, "outputSettingMrk.xssd");
				CommonConfirmerUI.subjectGroupMethodsUI mstsgM  = new CommonConfirmerUI.subjectGroupMethodsUI(lite0016FilePath, lite0017FilePath, this.dataunitEntity, this.settingConnectionString, null, parentExamId, false, true);
				// unitId now holds the saved exam's ID for the caller, along with the datasets
				// returned in testdataunitDss.
				unitId = parentExamId;
				testdataunitDss = fets.createTest(mstsgM, parentExamId, CreatKamokuList);
			}

			// Setting DialogResult lets the caller's ShowDialog return true.
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// CanselButtonがクリックされた場合の処理を行うメソッドです
		/// </summary>
		/// <param name="sender">CanselButton</param>
		/// <param name="e">EventArg</param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// The converter's pattern list is saved even when the dialog is cancelled.
			this.convertNumber.SaveOfPatternList();
			this.DialogResult = false;
			this.Close();
		}
		#endregion

		#region デストラクタ
		private bool disposed = false;
		/// <summary>
		/// Disposes the dataset the caller passed in, so the caller must not use dataunitDs
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.dataunitDs.Dispose();
				}
			}
			// disposed is set even on the non-disposing call, so a later Dispose(true) does
			// nothing.
			this.disposed = true;
		}
		#endregion

		#region RadioButton
		/// <summary>
		/// rdbNumberがChackedされた場合の処理を行うメソッドです
		/// </summary>
		/// <param name="sender">rdbNumber</param>
		/// <param name="e">EventArg</param>
		private void rdbNumber_Checked(object sender, RoutedEventArgs e)
		{
			// Shows only the single number control, then sets the convert button's visibility and
			// color for this type.
			this.stackNumber.Children.Clear();
			this.stackNumber.Children.Add(this.ucNumberList[0]);

			// Index 0 holds the numberConvertButton flag from the "number" XML node.
			if(this.numberConvertsetting[0])
			{
				this.btnNumberConvert.Visibility = Visibility.Visible;
			}
			else
			{
				this.btnNumberConvert.Visibility = Visibility.Collapsed;
			}

			this.CheckNumberConvert();
		}

		/// <summary>
		/// rdbAllClassNumberがChackedされた場合の処理を行うメソッドです
		/// </summary>
		/// <param name="sender">rdbAllClassNumber</param>
		/// <param name="e">EventArg</param>
		private void rdbGradeClassNumber_Checked(object sender, RoutedEventArgs e)
		{
			// Replaces the panel content with all grade-class controls in list order.
			this.stackNumber.Children.Clear();
			for(int i = 0; i < this.ucGradeClassNumberList.Count; i++)
			{
				this.stackNumber.Children.Add(this.ucGradeClassNumberList[i]);
			}
			// Index 1 holds the flag from the "gradeClassNumber" node.
			if (this.numberConvertsetting[1])
			{
				this.btnNumberConvert.Visibility = Visibility.Visible;
			}
			else
			{
				this.btnNumberConvert.Visibility = Visibility.Collapsed;
			}
			
			this.CheckNumberConvert();
		}

		/// <summary>
		/// rdbCustomEditがChackedされた場合の処理を行うメソッドです
		/// </summary>
		/// <param name="sender">rdbCustomEdit</param>
		/// <param name="e">EventArg</param>
		private void rdbCustom_Checked(object sender, RoutedEventArgs e)
		{
			// Replaces the panel content with the customize controls, whether they are full digit
			// controls or name-only ones.
			this.stackNumber.Children.Clear();
			for(int i = 0; i < this.ucCustomizeNumberList.Count; i++)
			{
				this.stackNumber.Children.Add(this.ucCustomizeNumberList[i]);
			}
			// Index 2 holds the flag from the "customize" node.
			if (this.numberConvertsetting[2])
			{
				this.btnNumberConvert.Visibility = Visibility.Visible;
			}
			else
			{
				this.btnNumberConvert.Visibility = Visibility.Collapsed;
			}
			
			this.CheckNumberConvert();
		}
		#endregion

		#region 番号変換
		/// <summary>
		/// 番号変換設定ボタンクリック時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnNumberConbert_Click(object sender, RoutedEventArgs e)
		{
			// NumberConvertWindow receives the live convertNumber and may change it, so a copy is
			// taken first. On cancel the copy replaces it, which discards those changes.
			NumberConverter tempConvert = this.convertNumber.Copy();
			// stackNumber.IsEnabled is passed along, so the conversion window knows whether the
			// digits can still be changed.
			NumberConvertWindow ncw = new NumberConvertWindow(this.convertNumber, this.CreateNumberTypeDt(), this.GetNumberType(), this.dataunitEntity.ConnectionString, this.stackNumber.IsEnabled);
			ncw.Owner = this;
			ncw.Icon = this.Icon;

			if(ncw.ShowDialog() == true)
			{
				this.CheckNumberConvert();
			}
			else
			{
				this.convertNumber = tempConvert;
			}
		}
		
		/// <summary>
		/// 選択された番号タイプ用のデータテーブルを作成します。
		/// </summary>
		/// <returns>選択された番号タイプ用のデータテーブル</returns>
		private DataTable CreateNumberTypeDt()
		{
			if(this.rdbNumber.IsChecked == true)
			{
				return this.convertNumber.GetNumberTypeDt(this.ucNumberList);
			}
			else if(this.rdbGradeClassNumber.IsChecked == true)
			{
				return this.convertNumber.GetNumberTypeDt(this.ucGradeClassNumberList);
			}
			else if(this.rdbCustom.IsChecked == true)
			{
				return this.convertNumber.GetNumberTypeDt(this.ucCustomizeNumberList);
			}
			// Returns null when no radio is checked.
			return null;
		}

		/// <summary>
		/// 番号タイプ毎に番号変換ボタンの色を変更します
		/// </summary>
		private void CheckNumberConvert()
		{
			// Conversion tables are named by the number type's ToString, the same key used in
			// btnOK_Click's checks.
			if(this.rdbNumber.IsChecked == true)
			{
				this.ChangeButtonColor(this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()]);
			}
			else if(this.rdbGradeClassNumber.IsChecked == true)
			{
				this.ChangeButtonColor(this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()]);
			}
			else if(this.rdbCustom.IsChecked == true)
			{
				this.ChangeButtonColor(this.convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()]);
			}
		}

		/// <summary>
		/// 番号変換ボタンの色を変更します
		/// </summary>
		/// <param name="stringConvertSettingDt">番号変換設定用のデータテーブル</param>
		private void ChangeButtonColor(DataTable stringConvertSettingDt)
		{
			// DefaultView.Count excludes deleted rows. Any remaining row turns the button text to
			// a highlight color; an empty table sets it back to black.
			if(stringConvertSettingDt.DefaultView.Count > 0)
			{
				this.btnNumberConvert.Foreground = new SolidColorBrush(Color.FromRgb(0xff,0x50,0));
			}
			else
			{
				this.btnNumberConvert.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
			}
		}
		
		/// <summary>
		/// 番号変換の設定を保存します
		/// </summary>
		private void SaveNumberConvert()
		{
			// Only the checked type's settings are saved: once to the database under the exam ID,
			// and once to user config as defaults for new exams.
			long examID = long.Parse(this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
			if(this.rdbNumber.IsChecked == true)
			{
				this.convertNumber.Save(examID, MainModel.numberType.number, this.dataunitEntity.ConnectionString);
				this.convertNumber.SaveForConfig(MainModel.numberType.number);
			}
			else if(this.rdbGradeClassNumber.IsChecked == true)
			{
				this.convertNumber.Save(examID, MainModel.numberType.gradeClassNumber, this.dataunitEntity.ConnectionString);
				this.convertNumber.SaveForConfig(MainModel.numberType.gradeClassNumber);
			}
			else if(this.rdbCustom.IsChecked == true)
			{
				this.convertNumber.Save(examID, MainModel.numberType.customize, this.dataunitEntity.ConnectionString);
				this.convertNumber.SaveForConfig(MainModel.numberType.customize);
			}
			
		}

		/// <summary>
		/// 選択された番号タイプを取得します
		/// </summary>
		/// <returns>選択された番号タイプ</returns>
		private MainModel.numberType GetNumberType()
		{
			if(this.rdbNumber.IsChecked == true)
			{
				return MainModel.numberType.number;
			}
			else if(this.rdbGradeClassNumber.IsChecked == true)
			{
				return MainModel.numberType.gradeClassNumber;
			}
			else if(this.rdbCustom.IsChecked == true)
			{
				return MainModel.numberType.customize;
				
			}
			// Falls back to number when no radio is checked.
			return MainModel.numberType.number;
		}
		#endregion

		/// <summary>
		/// Builds one row per distinct exam type from the master template. Each row has the type's
		/// total points, comma-joined subject names, and checked and in-use flags taken from
		/// registered names.
		/// </summary>
		private DataTable CreateExamTypeDt(CommonConfirmerUI.subjectGroupMethodsUI mstsgM, bool isCreateExam, List<string> ExamTypeNameList)
		{
			// Clone copies only the schema. The code below writes columns 0 to 5 by position, so
			// that schema must have at least six columns in the expected order.
			DataTable dt = mstsgM.dataSet.Tables["tableName_outPutPattern"].Clone();
			DataTable mstsgdt;
			mstsgM.createExamTypeDtSortByExamTypeID(0, out mstsgdt);

			// Type IDs are kept as strings, and a type is processed only the first time its ID
			// appears.
			ArrayList typeIDArr = new ArrayList(mstsgdt.Rows.Count);
			dt.Columns.Add("checkCol", typeof(bool));
			dt.Columns.Add("科目", typeof(string));
			dt.Columns.Add("isUse", typeof(bool));

			int cnt = 0;
			foreach (DataRow dr in mstsgdt.Rows)
			{
				if (typeIDArr.IndexOf(dr[mstsgM.ColumnName_examTypeIdStr()].ToString()) == -1)
				{
					typeIDArr.Add(dr[mstsgM.ColumnName_examTypeIdStr()].ToString());

					string typeNameTmp = dr[mstsgM.ColumnName_examTypeNameStr()].ToString();

					// Rows.Add() appends an empty row. cnt counts the rows added so far, so it
					// indexes that new row.
					dt.Rows.Add();
					dt.Rows[cnt][0] = "0";
					dt.Rows[cnt][1] = "";
					dt.Rows[cnt][2] = dr[mstsgM.ColumnName_examTypeIdStr()];
					dt.Rows[cnt][3] = "受験型" + dr[mstsgM.ColumnName_examTypeIdStr()].ToString();
					dt.Rows[cnt][4] = typeNameTmp;

					double pointTmp = 0;
					string codeTmp = "";
					// Sums points over every row of the same type. Example: two rows for one type
					// with 100 and 50 points give 150.
					for (int i = 0; i < mstsgdt.Rows.Count; i++)
					{
						DataRow drTmp = mstsgdt.Rows[i];
						if (drTmp[mstsgM.ColumnName_examTypeIdStr()].ToString() == dr[mstsgM.ColumnName_examTypeIdStr()].ToString())
						{
							pointTmp += double.Parse(drTmp[mstsgM.ColumnName_pointStr()].ToString());
							// subjectGroupID is a comma list. Each exam-table row whose id is in
							// that list adds its name, and names are joined with ','.
							string[] codeArry = drTmp[mstsgM.ColumnName_subjectGroupIDStr()].ToString().Split(new char[] { ',' });
							foreach (DataRow drTmp2 in mstsgM.dataSet.Tables["tableName_exam"].Rows)
							{
								if(codeArry.Contains(drTmp2[mstsgM.ColumnName_idStr()].ToString()))
								{
									if (codeTmp == "")
									{
										codeTmp = drTmp2[mstsgM.ColumnName_examNameStr()].ToString();
									}
									else
									{
										codeTmp = codeTmp + "," + drTmp2[mstsgM.ColumnName_examNameStr()].ToString();
									}
								}
								
							}						

						}
					}

					dt.Rows[cnt][5] = pointTmp;
					dt.Rows[cnt]["科目"] = codeTmp;

					//新規作成時はfalse、編集時はExamTypeNameとのチェック判定をする。
					if (!isCreateExam)
					{
						// Registered types are matched by name, not by ID. A match is both checked
						// and marked isUse, which makes btnCreateTest_Click drop it from the
						// choices.
						if (ExamTypeNameList.Contains(typeNameTmp))
						{
							dt.Rows[cnt]["checkCol"] = true;
							dt.Rows[cnt]["isUse"] = true;
						}
						else
						{
							dt.Rows[cnt]["checkCol"] = false;
						}
					}
					else
					{
						dt.Rows[cnt]["checkCol"] = false;
					}
					cnt += 1;
				}
			}
			return dt;
		}
	}
}
