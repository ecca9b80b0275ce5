#region Using Directives
using Core;
using CommonXDAO;
using Definition;
using Definition.License;
using Definition.QuestionSetting;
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

using System.Windows.Controls.Primitives;
#endregion // Using Directives

namespace QuestionSettingUI {
	/// <summary>
	/// QuestionSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class QuestionSettingWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

		/// <summary>
		/// Plain holder pairing a category item name with its point allocation.
		/// </summary>
		private class CategoryItemData {
			public String categoryItemName { get; set; }
			public Decimal pointAllocation { get; set; }
			public CategoryItemData() {
			}
		}

		// InitializeComponent and the IComponentConnector/IStyleConnector Connect methods are
		// generated from QuestionSettingWindow.xaml by the build.

		#region 設問情報削除

		/// <summary>
		/// 設問情報の統計項目削除
		/// </summary>
		private void deleteFreeFormaQuestionCategoryItem(String delCategoryName) {
			// Walks backwards because Delete on a row that was added and never accepted removes it
			// from Rows at once, which would shift the indices still to be visited if the loop ran
			// forwards.
			for (int i = this.questionSettingEntity.QuestionCategoryItemMaster.Rows.Count - 1; i >= 0; i--) {
				DataRow drQuestionCategoryItemMaster = this.questionSettingEntity.QuestionCategoryItemMaster.Rows[i];
				// Rows already marked Deleted are skipped, since reading a field of a deleted row
				// throws.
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
