/*
 * Exports data for offline distributed scoring to scorers picked from a checked list. The list is
 * filled on load from the scanned-data database. The output button then runs a fixed sequence:
 * gather the checked scorers, merge pending online scoring results for every scorer and data unit,
 * ask for a parent folder, stop if a selected scorer is still working, move pending pre-scorer
 * settings into the scorer settings, and run the export in a progress dialog. The export goes into
 * a new timestamped folder under the chosen one, and the completion window can open that folder.
 * Errors are logged and reported in an error window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using System.Collections.ObjectModel;
using DigiRakuIF;
using Definition;
using Core;
using Core.Forms;
using Definition.QuestionSetting;
using System.IO;
using DigiRakuCore;
using CommonXDAO;
using DataFolderIF;

namespace DigiRakuUI
{
    /// <summary>
    /// オフライン分散採点用データ出力ウィンドウ
    /// </summary>
    public partial class WindowOutputDistributedScoringData : Window
    {
		/// <summary>採点計画DB接続文字列</summary>
		private string scannedDataConnectionString;

		/// <summary>ルート保存ディレクトリパス</summary>
		private string rootSaveDirectoryPath;

		/// <summary>データユニットIDリスト</summary>
		private IList<long> dataUnitIDList;

		/// <summary>採点者のリストボックスアイテム</summary>
		private ObservableCollection<ListBoxItem> lbxItems;

        /// <summary>
        /// Supplies each data unit's SheetType option when pre-scorer settings are converted.
        /// </summary>
        private DataunitEntity dataunitEntity;

        /// <summary>
        /// This and customSheetDirectoryPath are used only to build the SheetInfoEntity during that
        /// conversion.
        /// </summary>
        private string sheetInfoConnectionString;
        private string customSheetDirectoryPath;

        /// <summary>
        /// 採点者用リストボックスアイテム
        /// </summary>
		private class ListBoxItem
		{
			/// <summary>
			/// 採点者
			/// </summary>
			public ScorerData scorerData;

			/// <summary>
			/// チェックフラグ
			/// </summary>
			public bool IsChecked { get; set; }

			/// <summary>
			/// 名前
			/// </summary>
			public string UserName
			{
				get { return this.scorerData.UserName; }
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="isChecked">チェックフラグ</param>
			/// <param name="scorerData">採点者</param>
			public ListBoxItem(bool isChecked, ScorerData scorerData)
			{
				// IsChecked raises no change notification, so code that changes it must rebind the
				// list before the change shows.
				this.IsChecked = isChecked;
				this.scorerData = scorerData;
			}
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="scannedDataConnectionString">採点計画DB接続文字列</param>
		/// <param name="rootSaveDirectoryPath">ルート保存ディレクトリパス</param>
		/// <param name="dataUnitIDList">データユニットIDリスト</param>
		/// <param name="dataunitEntity">データユニット情報</param>
		/// <param name="sheetInfoConnectionString">シート情報DB接続文字列</param>
		/// <param name="customSheetDirectoryPath">カスタムシートディレクトリパス</param>
		public WindowOutputDistributedScoringData(string scannedDataConnectionString, string rootSaveDirectoryPath, IList<long> dataUnitIDList, DataunitEntity dataunitEntity, string sheetInfoConnectionString, string customSheetDirectoryPath)
		{
			InitializeComponent();

			// Stored for the output steps; nothing is read from the databases until the window
			// loads.
			this.scannedDataConnectionString = scannedDataConnectionString;
			this.rootSaveDirectoryPath = rootSaveDirectoryPath;
			this.dataUnitIDList = dataUnitIDList;
			this.dataunitEntity = dataunitEntity;
			this.sheetInfoConnectionString = sheetInfoConnectionString;
			this.customSheetDirectoryPath = customSheetDirectoryPath;
		}

		/// <summary>
		/// ウィンドウ読み込み時
		/// </summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント引数</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // 採点者をリスト表示する
			List<ScorerData> scoringList = new ScorerIF(scannedDataConnectionString, 0).GetListBoxItem();
			// Every scorer starts unchecked. The collection is bound before it is filled, and
			// later changes go through the same instance.
			this.lbxItems = new ObservableCollection<ListBoxItem>();
			this.listBox.ItemsSource = this.lbxItems;
			foreach (ScorerData scorerData in scoringList)
			{
				this.lbxItems.Add(new ListBoxItem(false, scorerData));
			}
		}

		/// <summary>
		/// 出力ボタン押下時
		/// </summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント引数</param>
		private void btnOutput_Click(object sender, RoutedEventArgs e)
		{
			List<ScorerData> selectedScorerList;
			bool result;
			
			try
			{
				// 選択中採点者
				selectedScorerList = new List<ScorerData>();
				// listBox.Items shows lbxItems, so this reads the checkboxes' current state.
				foreach (ListBoxItem item in this.listBox.Items)
				{
					if (item.IsChecked == true)
					{
						selectedScorerList.Add(item.scorerData);
					}
				}

				// If nothing is checked, a message asks for a selection and nothing else happens.
				if (0 == selectedScorerList.Count)
				{
                    System.Windows.MessageBox.Show(this, $"出力対象を選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				// オンライン採点結果のデータがあるかチェックし、あった場合は取り込みする
				foreach (ScorerData scorerData in selectedScorerList)
				{
					// Merging runs before the folder dialog, so online results are merged even if
					// that dialog is then cancelled. It runs once per scorer and data unit, each
					// time in its own loading dialog.
					foreach (long dataUnitID in this.dataUnitIDList)
					{
						onlineMergDataCheckAndMerge(scorerData.DataFolderUserID, dataUnitID, scannedDataConnectionString, rootSaveDirectoryPath, this);
					}
				}

				// 保存先確認ダイアログ
				System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
				// The last chosen parent folder is offered again if it still exists; otherwise the
				// desktop is offered.
				string savedPath = ConfigControler.GetUserConfigValue("OfflineDistributedScoring_OutputDirectory", "");
				if (System.IO.Directory.Exists(savedPath))
				{
					folderBrowserDialog.SelectedPath = savedPath;
				}
				else
				{
					folderBrowserDialog.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
				}
				if (System.Windows.Forms.DialogResult.OK != folderBrowserDialog.ShowDialog())
				{
					// OK以外はなにもしない
					return;
				}

				// 保存先指定
				string outputDirectoryPath = System.IO.Path.Combine(folderBrowserDialog.SelectedPath, "オフライン分散採点用データ_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
				// The parent folder is remembered before the export runs, so it is kept even if
				// the export fails.
				ConfigControler.SetUserConfigValue("OfflineDistributedScoring_OutputDirectory", folderBrowserDialog.SelectedPath);
				
				// オフライン分散採点中の採点者がいるか
				result = false;
				foreach (ScorerData scorerData in selectedScorerList)
				{
					foreach (long dataUnitID in dataUnitIDList)
					{
						bool existsPreScorerSettingWorkingUser;
						// With the PP license, a scorer is checked for this data unit first. If
						// not busy there, the scorer is checked again without a data unit
						// argument, and a hit shows the offline-scoring-in-progress message.
						if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
						{
							existsPreScorerSettingWorkingUser = WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser_PP(this.scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, scorerData.DataFolderUserID, dataUnitID);
							if (!existsPreScorerSettingWorkingUser && WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser_PP(this.scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, scorerData.DataFolderUserID))
							{
								MessageBox.Show(string.Format("オフライン分散採点中の採点者が選択されています。\r\n採点を完了しオフライン分散採点結果データ取り込み後に再度実施してください。", scorerData.UserName), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return;
							}
						}
						else
						{
							// Without the PP license, the check uses a license built from the
							// scorer's LicenseCode, for this data unit.
							Definition.License.License license = new Definition.License.License(scorerData.LicenseCode);
							existsPreScorerSettingWorkingUser = WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser(this.scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, license, dataUnitID);
						}
						if (existsPreScorerSettingWorkingUser)
						{
							MessageBox.Show(string.Format("{0} が作業中です。作業終了までお待ちください。", scorerData.UserName), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}
					}
				}

				foreach (long dataUnitID in this.dataUnitIDList)
				{
					// PreScorerSetting情報をScorerSettingへ登録
					if (ScannedDataEntityUseDataUnit.GetExistReadSheet(scannedDataConnectionString, dataUnitID, Core.BaseDAO.DBType.SQLite))
					{
						using (ScorerDAO scorerDAO = new ScorerDAO(scannedDataConnectionString))
						{
							 if (scorerDAO.GetPreScorerTable(dataUnitID.ToString()).Rows.Count > 0)
							{
								string[] sheetTypes = new string[] { this.dataunitEntity.GetOptionValue(dataUnitID, "SheetType") };
								SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(this.sheetInfoConnectionString, this.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
								QuestionSettingEntity questionSettingEntity =new QuestionSettingEntityWithScorer(this.scannedDataConnectionString, dataUnitID, sheetInfoEntity, sheetTypes[0], Core.BaseDAO.DBType.SQLite);

								// During the conversion the working state is preScorerSetting
								// under the current license. It becomes waitingMainWindow once the
								// pre-scorer rows are deleted.
								WorkingUserForDigitalScoring.UpdateWorkingState(this.scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.preScorerSetting, dataUnitID);
								ScorerIF scorerSettingIF = new ScorerIF(this.scannedDataConnectionString, dataUnitID);
								// The conversion uses the question settings built from this data
								// unit's sheet type, and the result is saved through the same
								// ScorerIF.
								DataTable scorerSettingTable = scorerSettingIF.PreScorerSettingConvertToScorerSetting(questionSettingEntity);
								scorerSettingIF.UpdateData(scorerSettingTable, null);
								scorerDAO.DeletePreScorerTableDataUnitID(dataUnitID);
								WorkingUserForDigitalScoring.UpdateWorkingState(this.scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow, dataUnitID);
							}
							scorerDAO.Dispose();
						}
					}
                }

				// データ取り出し
				ProgressDialog_WPF.ShowDialog(
					(System.ComponentModel.DoWorkEventHandler)
					((sender2, e2) =>
					{
						// The export runs in the progress dialog's background worker. It writes
						// result, which is read after ShowDialog returns.
						BackgroundWorkerCustom backgroundWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);

						result = OfflineDistributedScoringIF.OutputData(outputDirectoryPath, this.rootSaveDirectoryPath, this.dataUnitIDList, selectedScorerList, this, backgroundWorker);
					}),
					this, true, ProgressDialog_WPF.ValueStyle.PERSENTAGE);
				// A false result is reported as there being no file available to output.
				if (result == true)
				{
					// 出力完了ウィンドウから出力先のフォルダを開けるようにする
					OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", this.Title, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this, outputDirectoryPath);
				}
				else
				{
					System.Windows.MessageBox.Show(this, "出力できるファイルがありません", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch (Exception ex)
			{
				// Logs go to the Log folder under RootSaveDirectoryPath, or under the desktop when
				// that setting is missing or the folder does not exist.
				string logSavePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (logSavePath == null || false == System.IO.Directory.Exists(logSavePath))
				{
					logSavePath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
				}
				logSavePath = System.IO.Path.Combine(logSavePath, "Log");
				OutputException.OutputExceptionFile(ex, logSavePath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this), "デジらく採点2", "オフライン分散採点用データ出力に失敗しました。", ex.ToString());
			}
		}

        /// <summary>
        /// オンライン分散採点結果の取込完了を確認する
        /// </summary>
        /// <param name="dataFolderUserId">対象者ID</param>
        /// <param name="dataUnitID">データユニットID</param>
        /// <param name="settingConnectionString">採点計画DB接続文字列</param>
        /// <param name="rootSaveDirectoryPath">ルート保存ディレクトリパス</param>
        /// <param name="w">親ウィンドウ</param>
        private static void onlineMergDataCheckAndMerge(long dataFolderUserId, long dataUnitID, string settingConnectionString, string rootSaveDirectoryPath, Window w)
        {
            // Each call shows its own loading dialog, and the check and merge run as that dialog's
            // work.
            using (FormLoadingRing fLoading = new FormLoadingRing(
                (sender2, e2) =>
                {
                    // Gets the rows for this data unit under the current license; if there are
                    // none, nothing is merged.
                    DataRow[] workingUserTable = WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(settingConnectionString, BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), dataUnitID);
                    int cntWorkingUserOnline = workingUserTable.Count();

                    //カウントが1以上であれば
                    if (cntWorkingUserOnline > 0)
                    {
                        //採点者1人ずつゼロ埋め文字列に変換して
                        String strDataFolderUserId = "00000";
                        // IDs are zero-padded to five digits, or to seven with the PP license, so
                        // 42 becomes "00042" or "0000042". Both sides use the same format, and the
                        // padded ID is what gets passed to the merge.
                        if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                        {
                            strDataFolderUserId = "0000000";
                        }
                        foreach (DataRow drWorkingUserOnline in workingUserTable)
                        {
                            String tmpUserId = Convert.ToInt64(drWorkingUserOnline["DATAFOLDERUSERID"]).ToString(strDataFolderUserId);

                            //指定されたユーザidと採点ユーザidが一致した場合マージ実行
                            if (dataFolderUserId.ToString(strDataFolderUserId) == tmpUserId)
                            {
                                // A non-null path leads to resetting the user's online working
                                // state for this data unit; null leaves that state unchanged.
                                string uploadFile = OnlineDistributedScoringIF.MergeFileCheckToMerge(dataUnitID, tmpUserId, rootSaveDirectoryPath, w);

                                //上記のファイルパスが存在するかチェックする
                                if (uploadFile != null)
                                {
                                    //添付ファイルがあれば配布処理状態を配布待ち状態に戻す
                                    WorkingUser.RemoveOnlineWorkingStateUserOneTest(settingConnectionString, BaseDAO.DBType.SQLite, dataFolderUserId, dataUnitID);

                                    //zipファイルを削除する
                                    try
                                    {
                                        // Errors while deleting are ignored, so a failed delete
                                        // neither stops the loop nor surfaces a message.
                                        File.Delete(uploadFile);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }, null
                ))
            {
                fLoading.ShowDialog();
            }
        }

        /// <summary>
        /// 閉じるボタン押下時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

        /// <summary>
        /// 全てチェックボタン押下時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnAllCHeck_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in this.lbxItems)
            {
                item.IsChecked = true;
            }

            // 全ての更新できるようリストボックスのバインド解除して再度呼び出す
            this.listBox.ItemsSource = null;            
            this.listBox.ItemsSource = this.lbxItems;
        }

        /// <summary>
        /// 全てチェック外すボタン押下時
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void btnAllUnCHeck_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in this.lbxItems)
            {
                item.IsChecked = false;
            }
            // Rebinds the list in the same way as check-all, because IsChecked changes are not
            // reported to the list.
            this.listBox.ItemsSource = null;
            this.listBox.ItemsSource = this.lbxItems;
        }
    }
}
