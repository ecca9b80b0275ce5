#region Using Directives
using Core;
using CommonXDAO;
using Definition;
using Definition.DigiFormat;
using Definition.License;
using Definition.QuestionGroupSetting;
using Definition.QuestionSetting;
using message;
using Definition.DataUnit.DisplayAnalysis;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommonSettingIF;
using QuestionSettingIF;
using Microsoft.Win32;

using ZipFileManager;
using DigiRakuIF;
using DigiRakuFreeFormatIF;
using DigiRakuFreeFormatIF.CustomSheetUI;
using Definition.Const;

using System.Windows.Controls.Primitives;
#endregion // Using Directives

namespace QuestionSettingUI {
	/// <summary>
	/// QuestionSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class QuestionSettingWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

		private class CategoryItemData {
			public String categoryItemName { get; set; }
			public Decimal pointAllocation { get; set; }
			public CategoryItemData() {
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/QuestionSettingUI;component/questionsettingwindow.xaml", System.UriKind.Relative);

#line 1 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
			System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId) {
				case 1:

#line 6 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((QuestionSettingWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

#line default
#line hidden

#line 6 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((QuestionSettingWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);

#line default
#line hidden
					#region マルチ解像度
#line 6 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((QuestionSettingWindow)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.Window_SizeChanged);

#line default
#line hidden
					#endregion
					break;
				case 2:
					this.mItemTool = ((System.Windows.Controls.MenuItem)(target));
					break;
				case 3:
					this.MenuItemImportFileFormatSetting = ((System.Windows.Controls.MenuItem)(target));

#line 25 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.MenuItemImportFileFormatSetting.Click += new System.Windows.RoutedEventHandler(this.MenuItemImportFileFormatSetting_Click);

#line default
#line hidden
					break;
				case 4:
					this.mItemCorrectAllotInfo = ((System.Windows.Controls.MenuItem)(target));
					break;
				case 5:
					this.MenuItemImportEntry = ((System.Windows.Controls.MenuItem)(target));

#line 27 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.MenuItemImportEntry.Click += new System.Windows.RoutedEventHandler(this.MenuItemImportEntry_Click);

#line default
#line hidden
					break;
				case 6:
					this.MenuItemExportEntry = ((System.Windows.Controls.MenuItem)(target));

#line 29 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.MenuItemExportEntry.Click += new System.Windows.RoutedEventHandler(this.MenuItemExportEntry_Click);

#line default
#line hidden
					break;
				case 7:
					this.dataGrid = ((System.Windows.Controls.DataGrid)(target));

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.AutoGeneratingColumn += new System.EventHandler<System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs>(this.dataGrid_AutoGeneratingColumn);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.PreparingCellForEdit += new System.EventHandler<System.Windows.Controls.DataGridPreparingCellForEditEventArgs>(this.dataGrid_PreparingCellForEdit);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.BeginningEdit += new System.EventHandler<System.Windows.Controls.DataGridBeginningEditEventArgs>(this.dataGrid_BeginningEdit);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.SelectedCellsChanged += new System.Windows.Controls.SelectedCellsChangedEventHandler(this.dataGrid_SelectedCellsChanged);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.CellEditEnding += new System.EventHandler<System.Windows.Controls.DataGridCellEditEndingEventArgs>(this.dataGrid_CellEditEnding);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.dataGrid_ContextMenuOpening);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.dataGrid_MouseLeftButtonUp);

#line default
#line hidden

#line 40 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.dataGrid.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(this.dataGrid_LoadingRow);

#line default
#line hidden
					break;
				case 8:
					this.col_correctAnswer = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 9:
					this.col_scorer = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 11:
					this.dataGrid2 = ((System.Windows.Controls.DataGrid)(target));
					break;
				case 12:
					this.col_QuestionName = ((System.Windows.Controls.DataGridTextColumn)(target));
					break;
				case 13:
					this.col_AnswerType = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 15:
					this.col_NoSelectError = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 16:
					this.col_SelectCount = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 19:
					this.col_CharacterRecognitionType = ((System.Windows.Controls.DataGridTemplateColumn)(target));
					break;
				case 20:
					this.stackpanel = ((System.Windows.Controls.StackPanel)(target));
					break;
				case 21:
					this.spnlSumScore = ((System.Windows.Controls.StackPanel)(target));
					break;
				case 22:
					this.tbxSumScore = ((System.Windows.Controls.TextBox)(target));
					break;
				case 23:
					this.spnlQuestionNameType = ((System.Windows.Controls.StackPanel)(target));
					break;
				case 24:
					this.cmbQuestionNameType = ((System.Windows.Controls.ComboBox)(target));

#line 75 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.cmbQuestionNameType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbQuestionSymbol_SelectionChanged);

#line default
#line hidden
					break;
				case 25:
					this.gbxScore = ((System.Windows.Controls.GroupBox)(target));
					break;
				case 26:
					this.rdbScore = ((System.Windows.Controls.RadioButton)(target));
					break;
				case 27:
					this.rdbScoreDown = ((System.Windows.Controls.RadioButton)(target));
					break;
				case 28:
					this.tbxScore = ((System.Windows.Controls.TextBox)(target));
					break;
				case 29:
					this.cmbStartRange1 = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 30:
					this.cmbEndRange1 = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 31:
					this.btnScoreSetting = ((System.Windows.Controls.Button)(target));

#line 93 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnScoreSetting.Click += new System.Windows.RoutedEventHandler(this.btnScoreSetting_Click);

#line default
#line hidden
					break;
				case 32:
					this.grbCategory = ((System.Windows.Controls.GroupBox)(target));
					break;
				case 33:
					this.btnAddCategory = ((System.Windows.Controls.Button)(target));

#line 102 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnAddCategory.Click += new System.Windows.RoutedEventHandler(this.btnAddCategory_Click);

#line default
#line hidden
					break;
				case 34:
					this.btnEditCategory = ((System.Windows.Controls.Button)(target));

#line 104 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnEditCategory.Click += new System.Windows.RoutedEventHandler(this.btnEditCategory_Click);

#line default
#line hidden
					break;
				case 35:
					this.btnDeleteCategory = ((System.Windows.Controls.Button)(target));

#line 105 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnDeleteCategory.Click += new System.Windows.RoutedEventHandler(this.btnDeleteCategory_Click);

#line default
#line hidden
					break;
				case 36:
					this.cmbCategoryGroup = ((System.Windows.Controls.ComboBox)(target));

#line 108 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.cmbCategoryGroup.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbCategoryGroup_SelectionChanged);

#line default
#line hidden
					break;
				case 37:
					this.cmbCategoryName = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 38:
					this.cmbStartRange2 = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 39:
					this.cmbEndRange2 = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 40:
					this.btnSettingCategory = ((System.Windows.Controls.Button)(target));

#line 118 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnSettingCategory.Click += new System.Windows.RoutedEventHandler(this.btnSettingCategory_Click);

#line default
#line hidden
					break;
				case 41:
					this.dataGridCategoryItemScoreList = ((System.Windows.Controls.DataGrid)(target));
					break;
				case 42:
					this.gbxQuestionnaireSetting_Mark = ((System.Windows.Controls.GroupBox)(target));
					break;
				case 43:
					this.cmbQuestionnaireMark_AnswerType = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 44:
					this.chkQuestionnaireMark_NoSelectError = ((System.Windows.Controls.CheckBox)(target));
					break;
				case 45:
					this.cmbStartMarkCount = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 46:
					this.cmbEndMarkCount = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 47:
					this.cmbStartRange_QuestionnaireMark = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 48:
					this.cmbEndRange_QuestionnaireMark = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 49:
					this.btnQuestionnaireSettingMark = ((System.Windows.Controls.Button)(target));

#line 143 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnQuestionnaireSettingMark.Click += new System.Windows.RoutedEventHandler(this.btnQuestionnaireSettingMark_Click);

#line default
#line hidden
					break;
				case 50:
					this.gbxQuestionnaireSetting_Writing = ((System.Windows.Controls.GroupBox)(target));
					break;
				case 51:
					this.cmbQuestionnaireWriting_AnswerType = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 52:
					this.chkQuestionnaireWriting_NoSelectError = ((System.Windows.Controls.CheckBox)(target));
					break;
				case 53:
					this.cmbQuestionnaireWriting_CharacterRecognitionType = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 54:
					this.cmbStartRange_QuestionnaireWriting = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 55:
					this.cmbEndRange_QuestionnaireWriting = ((System.Windows.Controls.ComboBox)(target));
					break;
				case 56:
					this.btnQuestionnaireSettingWriting = ((System.Windows.Controls.Button)(target));

#line 169 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnQuestionnaireSettingWriting.Click += new System.Windows.RoutedEventHandler(this.btnQuestionnaireSettingWriting_Click);

#line default
#line hidden
					break;
				case 57:
					this.btnImportExcelFile = ((System.Windows.Controls.Button)(target));

#line 177 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnImportExcelFile.Click += new System.Windows.RoutedEventHandler(this.btnImportExcelFile_Click);

#line default
#line hidden
					break;
				case 58:
					this.btnExportExcelFile = ((System.Windows.Controls.Button)(target));

#line 178 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnExportExcelFile.Click += new System.Windows.RoutedEventHandler(this.btnExportExcelFile_Click);

#line default
#line hidden
					break;
				case 59:
					this.btnReadSheet = ((System.Windows.Controls.Button)(target));

#line 181 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnReadSheet.Click += new System.Windows.RoutedEventHandler(this.btnReadSheet_Click);

#line default
#line hidden
					break;
				case 60:
					this.btnFreeFormat = ((System.Windows.Controls.Button)(target));

#line 182 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnFreeFormat.Click += new System.Windows.RoutedEventHandler(this.btnFreeFormat_Click);

#line default
#line hidden
					break;
				case 61:
					this.btnDisplayReadSheet = ((System.Windows.Controls.Button)(target));

#line 183 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnDisplayReadSheet.Click += new System.Windows.RoutedEventHandler(this.btnDisplayReadSheet_Click);

#line default
#line hidden
					break;
				case 62:
					this.btnClear = ((System.Windows.Controls.Button)(target));

#line 192 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnClear.Click += new System.Windows.RoutedEventHandler(this.btnClear_Click);

#line default
#line hidden
					break;
				case 63:
					this.btnOK = ((System.Windows.Controls.Button)(target));

#line 193 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnOK.Click += new System.Windows.RoutedEventHandler(this.btnOK_Click);

#line default
#line hidden
					break;
				case 64:
					this.btnCancel = ((System.Windows.Controls.Button)(target));

#line 194 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);

#line default
#line hidden
					break;
				default:
					this._contentLoaded = true;
					break;
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
			switch (connectionId) {
				case 10:

#line 51 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((System.Windows.Controls.ComboBox)(target)).Loaded += new System.Windows.RoutedEventHandler(this.cmbScorer_Loaded);

#line default
#line hidden
					break;
				case 14:

#line 58 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbAnswerType_SelectionChanged);

#line default
#line hidden
					break;
				case 17:

#line 68 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbAnswerCountLower_SelectionChanged);

#line default
#line hidden
					break;
				case 18:

#line 69 "..\..\..\QuestionSettingUI\QuestionSettingWindow.xaml"
					((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbAnswerCountUpper_SelectionChanged);

#line default
#line hidden
					break;
				case 15:
				case 16:
					break;
			}
		}
		#region 設問情報削除

		/// <summary>
		/// 設問情報の統計項目削除
		/// </summary>
		private void deleteFreeFormaQuestionCategoryItem(String delCategoryName) {
			for (int i = this.questionSettingEntity.QuestionCategoryItemMaster.Rows.Count - 1; i >= 0; i--) {
				DataRow drQuestionCategoryItemMaster = this.questionSettingEntity.QuestionCategoryItemMaster.Rows[i];
				if (drQuestionCategoryItemMaster.RowState
					!= System.Data.DataRowState.Deleted) {
					if (drQuestionCategoryItemMaster["QUESTIONCATEGORYNAME"].
						ToString() == delCategoryName) {
						drQuestionCategoryItemMaster.Delete(); // 統計項目マスタ行削除
					}
				}
			}

			//統計カテゴリ,統計項目テーブルを更新
			QuestionSettingIF.QuestionSettingManager.RemoveQuestionCategory(delCategoryName, ref this.questionSettingEntity);
		}

		#endregion 設問情報削除

		#region マルチ解像度
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
			this.UpdateTimerStart();
		}
		#endregion
	}
}
