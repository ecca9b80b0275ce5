/*
 * Subuser management window for the _PP entity, built on SubuserWindowModel2 with the same wiring
 * as SubuserWindow but keyed by numeric subuser ids and a name-only add dialog. When
 * CheckScorerAdded_PP reports the subuser as added and the user confirms, that subuser's online
 * individual scoring data is first merged under the data folder path, then the model deletes. The
 * merge runs inside a FormLoadingRing dialog.
 */
using Core;
using static Core.BaseDAO;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DataFolderUI
{
    /// <summary>
    /// SubuserWindow2.xaml の相互作用ロジック
    /// </summary>
    public partial class SubuserWindow2 : Window
	{
		/// <summary>
		/// Reported to the caller as DialogResult on close.
		/// </summary>
		private bool isChanged;
		private string connectionStringQuestionSetting;

		public SubuserWindow2(Definition.DataFolderUserEntity_PP entity, string connectionStringQuestionSetting)
		{
			this.InitializeComponent();
			this.isChanged = false;
			this.Title = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty) + " " + this.Title;
			this.DataContext = new DataFolderIF.SubuserWindowModel2(entity, this.dataGrid, connectionStringQuestionSetting);
			this.Loaded += (this.DataContext as DataFolderIF.SubuserWindowModel2).Window_Loaded;
			this.dataGrid.SelectionChanged += (this.DataContext as DataFolderIF.SubuserWindowModel2).dataGrid_SelectionChanged;
			this.connectionStringQuestionSetting = connectionStringQuestionSetting;
		}

		#region イベント

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			var win = new SubuserPropertyWindow2((this.DataContext as DataFolderIF.SubuserWindowModel2).Entity);
			win.Icon = this.Icon;
			win.Owner = this;

			//採点者を追加
			if ((bool)win.ShowDialog())
			{
				(this.DataContext as DataFolderIF.SubuserWindowModel2).AddSubuser(win.tbxUserName.Text.Trim());
			}
			this.isChanged = true;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = this.isChanged;
			this.Close();
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			var ids = (this.DataContext as DataFolderIF.SubuserWindowModel2).GetSelectedSubuserIdList();
			if (ids.Count > 0)
			{
				// Only the first selected id is used for the checks and the merge.
				var id = ids[0];
				//削除できるか
				if (DataFolderIF.WorkingUser.CheckDeletableSubuser_PP(this.connectionStringQuestionSetting, DBType.SQLite, id))
				{
					//採点者を削除
					DataTable checkOnlineUsePrivUserID;
					DataTable checkDistributedScoringUsePrivUserID;
					if (DataFolderIF.WorkingUser.CheckScorerAdded_PP(this.connectionStringQuestionSetting, id, out checkOnlineUsePrivUserID, out checkDistributedScoringUsePrivUserID))
					{
						var confirmDeletionWindow = new ConfirmDeletionWindow(checkOnlineUsePrivUserID, checkDistributedScoringUsePrivUserID);
						confirmDeletionWindow.Owner = this;
						if ((bool)confirmDeletionWindow.ShowDialog())
						{
							this.isChanged = true;

							//オンライン個別採点中のデータチェックとオンライン個別マージ
							var dataFolderPath = DataFolderIF.DataFolder.GetDataFolderPath();
							// Runs inside a modal loading dialog and finishes before the model's
							// delete call below.
							onlineMergDataCheckAndMerge(id, this.connectionStringQuestionSetting, dataFolderPath, confirmDeletionWindow);

							(this.DataContext as DataFolderIF.SubuserWindowModel2).btnDelete_Click(sender, e);
						}
					}
					else
					{
						this.isChanged = true;
						(this.DataContext as DataFolderIF.SubuserWindowModel2).btnDelete_Click(sender, e);
					}
				}
			}
		}

		#endregion

		#region その他静的メソッド


		/// <summary>
		/// Finds working users for this subuser that have graded online scoring. For each row it
		/// merges the online file via MergeFileCheckToMerge, passing the id zero-padded to seven
		/// digits (42 becomes "0000042"). Only when a merged file path comes back is that row's
		/// online working state removed and the file deleted.
		/// </summary>
		private static void onlineMergDataCheckAndMerge(long dataFolderUserId, string settingConnectionString, string rootSaveDirectoryPath, Window w)
		{
			// The lambda is the work handed to FormLoadingRing, and the form is disposed once
			// ShowDialog returns.
			using (var frm = new FormLoadingRing((sender2, e2) =>
				{
					var workingUsers = DataFolderIF.WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForUserID_PP(settingConnectionString, DBType.SQLite, Definition.License.License.GetLicense(), dataFolderUserId);
					//該当する採点者（未PWでも採点済みユーザー）が存在する
					if (workingUsers.Count() > 0)
					{
						foreach (DataRow dr in workingUsers)
						{
							// Each row supplies its own working data unit id; the user id used for
							// removal is read from the row's DATAFOLDERUSERID column.
							long workingDataUnitId = Convert.ToInt64(dr["WORKINGDATAUNITID"]);
							var mergedFileFullpath = DigiRakuIF.OnlineDistributedScoringIF.MergeFileCheckToMerge(workingDataUnitId, dataFolderUserId.ToString("0000000"), rootSaveDirectoryPath, w);
							if (mergedFileFullpath != null)
							{
								//ワーキングユーザーのオンライン個別採点中情報を削除
								DataFolderIF.WorkingUser.RemoveOnlineWorkingStateSeleteScorer(settingConnectionString, DBType.SQLite, Convert.ToInt64(dr["DATAFOLDERUSERID"]), workingDataUnitId);
								// A file that cannot be deleted is ignored, so the remaining rows
								// are still processed.
								try
								{
									//マージさせた採点者のオンライン採点ファイルを削除
									File.Delete(mergedFileFullpath);
								}
								catch (Exception)
								{
									//(何も処理をしない)
								}
							}
						}
					}
				}
			   ,null))
			{
				frm.ShowDialog();
			}
		}
		
		#endregion
	}
}
