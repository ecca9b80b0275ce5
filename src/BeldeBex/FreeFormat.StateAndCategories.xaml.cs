/*
 * Manages the question categories of the free-format window: the handlers open the category edit
 * dialog or delete the selected category, and the helpers keep the category data in step. Each
 * category exists both as a row in questionCategoryDt and as a column of the same name in
 * displayQuestionSettingDt, so AddQuestionCategory, EditQuestionCategory and
 * RemoveQuestionCategory change both together. Item rows in questionCategoryItemMaster are tied to
 * a category by its name. Deletions only mark rows as Deleted, so every loop here skips such rows
 * before reading them. getPointAllocation totals the score either from a big-question perfect
 * score or from the non-exempt categories.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Microsoft.VisualBasic;
using Microsoft.Win32;

using Core;
using Definition;
using Definition.QuestionSetting;


namespace BeldeBex
{
	/// <summary>
	/// FreeFormat.xaml の相互作用ロジック
	/// </summary>
	public partial class FreeFormat : Window
	{

		/// <summary>
		/// 編集中フレームレスタブコントロールのインデックス
		/// </summary>
		public static int oldFramelessTabIndex = -1;

		/// <summary>
		/// リストボックスで選択されている番号
		/// </summary>
		public static int ListBoxSeletedItemIndex = -1;

		/// <summary>
		/// 下書き用画像表示エリアで選択されている番号
		/// </summary>
		public static int SeletedImageIndex = -1;

		/// <summary>
		/// 自動作成ウィザード用選択インデックス
		/// </summary>
		public static int auto_selectedIndex = 0;

		/// <summary>
		/// 自動作成ウィザード用グループチルドインデックス
		/// </summary>
		public static int auto_selectedGroupChildIndex = 0;

        /// <summary>
        /// 回答グループ作成ウィザード用選択インデックス
        /// </summary>
        public static int GroupAuto_selectedIndex = 0;

		/// <summary>
		/// 文字種作成ウィザード用選択インデックス
		/// </summary>
		public static int GroupChar_selectedIndex = -1;

		/// <summary>
		/// 回答設定子グループウィザード用選択インデックス
		/// </summary>
		public static int GroupStpChild_selectedIndex = 0;

        /// <summary>
		/// 分類が新規作成、編集されたか判定するフラグ
		/// </summary>
		public static bool isEditFlag = false;

        /// <summary>
        /// 画像エリア拡大表示有無
        /// </summary>
        public static bool displayImageExpandingFlag = false;

		public static int selectAnswerIndex = 0;

		public static Enums.FreeFormatTabEnum nowSelectedFrameLessWizrd = Enums.FreeFormatTabEnum.NameRec;


		/// <summary>
		/// Opens the category item dialog for the category selected in cmbCategoryGroup and, when
		/// the dialog returns true, restores the selection and reloads the item combo; nothing
		/// happens when no category is selected.
		/// </summary>
		private void btnEditCategory_Click(object sender, RoutedEventArgs e)
		{
			if (cmbCategoryGroup.SelectedValue != null)
			{
				//分類追加 窓を開く前にcmbColIndex保管
				cmbEdit_SelectIndex = cmbCategoryGroup.SelectedIndex;

				// The selected value is read as a DataRowView, so the combo must be bound to a
				// DataTable view; its QUESTIONCATEGORYNAME is what the dialog edits.
				string categoryName = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
				CategoryItemWindow categoryItemWindow = new CategoryItemWindow( this.questionSettingEntity.ParentID, this.displayQuestionSettingDt, this.questionCategoryDt, this.questionCategoryItemMaster, categoryName );
				categoryItemWindow.Owner = this;
				categoryItemWindow.Icon = this.Icon;

				Nullable< bool > dialogFlg = categoryItemWindow.ShowDialog();

				// ShowDialog returns a nullable bool, and a closed or cancelled dialog gives false
				// or null, which skips the refresh.
				if (dialogFlg == true)
				{
					//　分類編集後に保管したIndexに変更
					cmbCategoryGroup.SelectedIndex = cmbEdit_SelectIndex;
					// 選択されたカテゴリを取得
					UpdateCmbCategoryItemDataContext();
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the RemoveCategoriBt control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void btnDeleteCategory_Click(object sender, RoutedEventArgs e)
		{
			if (cmbCategoryGroup.SelectedValue != null)
			{
				if (cmbCategoryGroup.Items.Count > 0)
				{
					// The Yes answer is the default button, and nothing is deleted unless the user
					// answers Yes.
					if (MessageBox.Show("選択されている分類を削除をしてもよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						var questionCategoryName = (cmbCategoryGroup.SelectedItem as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
						// The loop runs backwards because Delete on a row in the Added state
						// removes it from the collection at once, which would shift later indexes
						// in a forward loop.
						for (int index = questionCategoryItemMaster.Rows.Count - 1; index >= 0; index--)
						{
							var row = questionCategoryItemMaster.Rows[index];
							if (row.RowState != DataRowState.Deleted)
							{
								if (row["QUESTIONCATEGORYNAME"].ToString() == questionCategoryName)
								{
									row.Delete();
								}
							}
						}
						// Item rows are deleted first and the category row and display column
						// after, all matched by the same name.
						RemoveQuestionCategory(questionCategoryName, this.displayQuestionSettingDt, this.questionCategoryDt);

						cmbCategoryName.Text = "";
						// Clearing the DataContext and then setting it again forces the combo to
						// rebind, so the deleted category disappears from its list.
						cmbCategoryGroup.DataContext = null;
						cmbCategoryGroup.DataContext = this.questionCategoryDt;

						// After a delete the first remaining category is selected; if none remain,
						// the selection stays empty and the item combo is refreshed for no
						// category.
						if (cmbCategoryGroup.Items.Count > 0)
						{
							cmbCategoryGroup.SelectedIndex = 0;
						}
						UpdateCmbCategoryItemDataContext();
					}

					//分類追加判定用フラグ変更
					isEditFlag = true;
				}
			}
		}

		#region 各種編集処理

		/// <summary>
		/// Adds the question category.
		/// </summary>
		/// <param name="categoryName">Name of the category.</param>
		/// <param name="displayQuestionSettingDt">The display question setting dt.</param>
		/// <param name="questionCategoryDt">The question category dt.</param>
		public static void AddQuestionCategory(string categoryName, long parentID, DataTable displayQuestionSettingDt, DataTable questionCategoryDt)
		{
			// The new row gets ID 0 and the given parent; it only becomes a category column once
			// added to the display table, and a name that already exists as a column makes
			// Columns.Add throw a DuplicateNameException.
			DataRow dr = questionCategoryDt.NewRow();
			dr[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = 0;
			dr[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentID;
			dr[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = categoryName;
			questionCategoryDt.Rows.Add(dr);
			displayQuestionSettingDt.Columns.Add(categoryName);
		}

		/// <summary>
		/// Edits the question category.
		/// </summary>
		/// <param name="oldCategoryName">Name of the old category.</param>
		/// <param name="newCategoryName">New name of the category.</param>
		/// <param name="displayQuestionSettingDt">The display question setting dt.</param>
		/// <param name="questionCategoryDt">The question category dt.</param>
		public static void EditQuestionCategory(string oldCategoryName, string newCategoryName, DataTable displayQuestionSettingDt, DataTable questionCategoryDt)
		{
			// Only the first non-deleted row with the old name is renamed, then the display column
			// is renamed to match; the display column must already exist under the old name.
			foreach (DataRow row in questionCategoryDt.Rows)
			{
				if (row.RowState != DataRowState.Deleted)
				{
					if (oldCategoryName == row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString())
					{
						row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = newCategoryName;
						break;
					}
				}
			}

			// 表示用DataTableの編集
			displayQuestionSettingDt.Columns[oldCategoryName].ColumnName = newCategoryName;
		}

		/// <summary>
		/// Removes the question category.
		/// </summary>
		/// <param name="categoryName">Name of the category.</param>
		/// <param name="displayQuestionSettingDt">The display question setting dt.</param>
		/// <param name="questionCategoryDt">The question category dt.</param>
		public void RemoveQuestionCategory(string categoryName, DataTable displayQuestionSettingDt, DataTable questionCategoryDt)
		{
			// 分類テーブルから該当行を削除
			foreach (DataRow row in questionCategoryDt.Rows)
			{
				// Reading a field of a Deleted row throws DeletedRowInaccessibleException, so
				// deleted rows are skipped before the name comparison.
				if (row.RowState != DataRowState.Deleted)
				{
					if (categoryName == row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString())
					{
						// 分類グループが一致する場合
						row.Delete();
						// Only the first matching row is deleted, then the display column of the
						// same name is removed.
						break;
					}
				}
			}

			// 表示用DataTableからも削除
			displayQuestionSettingDt.Columns.Remove(categoryName);
		}

		/// <summary>
		/// Adds the question category item.
		/// </summary>
		/// <param name="questionCategoryID">The question category ID.</param>
		/// <param name="questionCategoryName">Name of the question category.</param>
		/// <param name="questionCategoryItemName">Name of the question category item.</param>
		private void addQuestionCategoryItem(long questionCategoryID, string questionCategoryName, string questionCategoryItemName)
		{
			DataRow dr = this.questionCategoryItemMaster.NewRow();
			dr["QUESTIONCATEGORYITEMMASTERID"] = 0;
			dr["PARENTID"] = this.questionSettingEntity.ParentID;
			dr["QUESTIONCATEGORYID"] = questionCategoryID;
			dr["QUESTIONCATEGORYNAME"] = questionCategoryName;
			dr["QUESTIONCATEGORYITEMNAME"] = questionCategoryItemName;
			// The order continues after the items now shown in the item combo, e.g. three items
			// give order 4.
			dr["QUESTIONCATEGORYITEMORDER"] = this.cmbCategoryItemDataContext.Rows.Count + 1;
			this.questionCategoryItemMaster.Rows.Add(dr);
		}

		/// <summary>
		/// Checks the name of the exists question category.
		/// </summary>
		/// <param name="parentID">The parent ID.</param>
		/// <param name="questionCategoryName">Name of the question category.</param>
		/// <returns></returns>
		private bool CheckExistsQuestionCategoryName(long parentID, string questionCategoryName)
		{
			// Apostrophes in the name are doubled for the filter expression, so O'Neil is matched
			// as 'O''Neil'; the view holds only current rows.
			using (DataView dv = new DataView(this.questionCategoryDt,
				"PARENTID = " + parentID + "AND " +
				"QUESTIONCATEGORYNAME = '" + questionCategoryName.Replace( "'", "''" ) + "'",
				null, DataViewRowState.CurrentRows))
			{
				foreach (DataRowView drv in dv)
				{
					if (drv.Row.RowState != DataRowState.Deleted)
					{
						// Returns true on the first matching row; no match gives false.
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Gets the point allocation.
		/// </summary>
		/// <returns></returns>
		private string getPointAllocation()
		{
			// Builds the total score as a decimal and returns it as a string.
			decimal allCategorizedPoolCheckPoint;
			allCategorizedPoolCheckPoint = 0;

			List<DataSet> questionSettingPdsList = new QuestionSettingDsListGetter().GetQuestionSettingDsList(
displayQuestionSettingDt, GetQuestionCategoryNameList());

			DataSet sheetInfoDs = this.sheetInfoEntity.CopyDataSet();
			DataTable optionValueDt = sheetInfoDs.Tables["OptionValue"];

			//// 大設問から満点値を取得する
			if( questionSettingEntity.CheckBigQuestionSetting() ){
				DataTable bigQuestionSettingDt = this.questionSettingEntity.BigQuestionSettingDt;
				
				foreach (DataRow bigRow in bigQuestionSettingDt.Rows)
				{
					string optionName = (string)bigRow[DataunitEntity.GetColumnName_OptionTable_OptionName()];
					if (optionName == "perfectScore")
					{
						//成功した場合はそのまま満点値を返す処理
						allCategorizedPoolCheckPoint = decimal.Parse(bigRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
						return allCategorizedPoolCheckPoint.ToString();
					}
				}
			} 

			foreach (DataSet questionSettingDs in questionSettingPdsList)
			{
				DataTable categoryDt = questionSettingDs.Tables["設問名"];
				// The first cell of the 設問名 table holds the category name, which is used to look
				// up its mark category IDs.
				string categoryName = categoryDt.Rows[0][0].ToString();
				long[] categoryIDs = sheetInfoEntity.getMarkCategoryIDs(categoryName);
				//設問名から採点分類IDを特定する
				DataRow[] selRows = optionValueDt.Select("false");
				if ( categoryIDs.Count() > 0 )
				{
					// Only the first mark category ID is checked for a 免除科目 option in OptionValue.
					selRows = optionValueDt.Select("targetID = '" + categoryIDs[0].ToString() + "' AND optionName = '免除科目'");
				}

				// Scores add up only for non-exempt categories, e.g. categories worth 10, 20
				// (exempt) and 5 give "15".
				if (selRows.Length == 0)
				{
                    // 該当する分類が免除科目ではない
                    allCategorizedPoolCheckPoint += questionSettingEntity.GetPointAllocationPart( questionSettingDs );
					questionSettingDs.Dispose();
                }
			}

			return allCategorizedPoolCheckPoint.ToString();
		}

        /// <summary>
        /// Returns the names of all non-deleted categories in table order; getPointAllocation
        /// passes them with the display table to build one DataSet per category.
        /// </summary>
        private List<string> GetQuestionCategoryNameList()
        {
            List<string> questionCategoryNameList = new List<string>();
            for (int index = 0; index < this.questionCategoryDt.Rows.Count; index++)
            {
                var row = this.questionCategoryDt.Rows[index];
                if (row.RowState != DataRowState.Deleted)
                {
                    questionCategoryNameList.Add(row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());
                }
            }
            return questionCategoryNameList;
        }
        #endregion
    }
}
