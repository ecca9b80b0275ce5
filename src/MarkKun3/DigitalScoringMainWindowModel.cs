/*
 * Drives the main window's startup and permission logic. At launch, CheckStartable loads the
 * stored licence for the edition named by the ApplicationDisplayName config value and shows the
 * expiry or welcome dialog. It then checks that the data folder holds SCANNEDDATABOOK.SSDATA and
 * can be accessed, falling back to a folder-selection dialog. Once a folder is open, the Set…
 * methods read the administrator licence from that folder's database and enable, disable, show or
 * hide buttons and menu items depending on whether the current licence is registered and is that
 * administrator. The static ConvertScannedData and SelectAuthority methods prepare older data
 * folders and decide whether the session runs as administrator or as a scorer, recording the mode
 * in the shared OnlineOrOffline field.
 */
using Core;
using static Core.BaseDAO;
using DigitalScoring;
using Definition;
using Definition.License;
using Definition.License.Enums;
using Definition.QuestionSetting;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;
using System.Data.SQLite;
using System.Collections;
using CommonConfirmerIF;
using CommonConfirmerUI;
using CommonReaderBL;
using CustomSettingUI;
using DataFolderIF;
using DataFolderUI;
using DigiRakuUI;
using LicenseUI;
using QuestionSettingUI;
using ScoringResultUI;
using ImporterUI;
using ReportCreatorIF;
using ReportCreatorBL;
using AttendanceSettingUI;
using AttendanceOutputIF;
using AttendanceOutputUI;
using CommonWpfUI;
using Microsoft.Win32;
using NamelistUI;
using System.Windows.Controls;
using CommonSettingUI;
using DigiRakuCore;
using CommonSettingIF;
using NamelistIF;
using DataunitIF;
using System.IO.Compression;
using DigiRakuFreeFormatIF;
using MenuItem = System.Windows.Controls.MenuItem;

namespace MarkKun3
{
	/// <summary>
	/// Holds only the owner window. Dialogs raised by the instance methods are parented to it, and
	/// SetupQASiteLink casts it to MainWindow, so that method needs a MainWindow as owner.
	/// </summary>
	public class DigitalScoringMainWindowModel
	{
		private System.Windows.Window owner;

		public DigitalScoringMainWindowModel(System.Windows.Window owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// アプリケーション開始時の、ライセンス有効確認を行います。
		/// </summary>
		/// <returns></returns>
		public bool CheckStartable()
		{
			// ライセンスファイルのチェック
			bool isInvalidLicense = false;
			// Loading the licence for the configured edition is what surfaces a corrupt stored
			// licence. Only InvalidLicenseException is caught here, so an unknown display name
			// raises NotImplementedException straight out of CheckStartable.
			try
			{
				// ライセンスファイルの存在チェック
				switch (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
				{
					case "デジらく採点2":
						Definition.License.License.NewLicense();
						break;
					case "デジらく採点2 普通紙対応版":
						DigiRakuCore.LicenseForPP.NewLicense();
						break;
					default:
						throw new NotImplementedException("アプリケーション名が不正です。");
				}
			}
			catch (InvalidLicenseException)
			{
				isInvalidLicense = true;
			}

			if (isInvalidLicense)
			{
				// Both editions share this confirmation text, and only the standard edition
				// appends the note that it will start as the free version. Any answer other than
				// Yes aborts startup by returning false.
				string message = "記録されているライセンス情報が不正です。" + Environment.NewLine
					+ "記録されているライセンス情報を削除してもよろしいですか。" + Environment.NewLine
					+ "この操作は元に戻せません。" + Environment.NewLine + Environment.NewLine;

				switch (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
				{
					case "デジらく採点2":
						message += "無料版として起動します。";
						if (System.Windows.MessageBox.Show(owner, message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
						MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
						{
							return false;
						}
						// The inner switch re-reads the same config value, so with an unchanged
						// value it takes the standard-edition branch here: the stored licence
						// configuration is deleted and a fresh licence is loaded in its place.
						switch (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
						{
							case "デジらく採点2":
								Definition.License.License.DeleteLicenseConfig();
								Definition.License.License.NewLicense();
								break;
							case "デジらく採点2 普通紙対応版":
								DigiRakuCore.LicenseForPP.DeleteLicenseConfig();
								DigiRakuCore.LicenseForPP.NewLicense();
								break;
							default:
								throw new NotImplementedException("アプリケーション名が不正です。");
						}
						break;
					case "デジらく採点2 普通紙対応版":
						if (System.Windows.MessageBox.Show(owner, message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
						MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
						{
							return false;
						}
						// Same delete-and-reload step; with an unchanged config value the
						// paper-edition branch runs and resets LicenseForPP.
						switch (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
						{
							case "デジらく採点2":
								Definition.License.License.DeleteLicenseConfig();
								Definition.License.License.NewLicense();
								break;
							case "デジらく採点2 普通紙対応版":
								DigiRakuCore.LicenseForPP.DeleteLicenseConfig();
								DigiRakuCore.LicenseForPP.NewLicense();
								break;
							default:
								throw new NotImplementedException("アプリケーション名が不正です。");
						}
						break;
					default:
						throw new NotImplementedException("アプリケーション名が不正です。");
				}
			}

			// ライセンス登録済みであれば
			Visibility visibility;
			// A registered licence skips the welcome screen. If it is past its limit date, the
			// expiry dialog must be confirmed before the data-folder check, and a false result
			// from that dialog ends startup.
			if (Definition.License.License.GetLicense().IsRegistedLicense == true)
			{
				//ライセンスの期限チェック
				if (Definition.License.License.GetLicense().IsExpiredLimitDate == true)
				{
					// The paper edition passes Collapsed so ExpiredWindow hides one of its
					// elements; the standard edition passes Visible.
					if (LicenseForPP.IsLicenseForPP())
					{
						visibility = System.Windows.Visibility.Collapsed;
					}
					else
					{
						visibility = System.Windows.Visibility.Visible;
					}

					if (ExpiredWindow.ShowDialog(this.owner, visibility) == false)
					{
						return false;
					}
				}

				// データフォルダのチェック
				return this.checkDataFolderOnStartup();
			}

			// ユーザ情報よりウェルカム画面を表示するか
			if (bool.Parse(ConfigControler.GetUserConfigValue("showsWelcomeWindowOnStartup", "true")) == true)
			{
				// The welcome screen appears only for an unregistered licence, and only while the
				// user setting is true; the default is "true", and the value goes through
				// bool.Parse. The paper edition opens it with Collapsed visibility, and a false
				// dialog result from either variant ends startup.
				if (LicenseForPP.IsLicenseForPP())
				{
					if (WelcomeWindow.ShowDialog(this.owner, System.Windows.Visibility.Collapsed) == false)
					{
						return false;
					}
				}
				else
				{
					if (WelcomeWindow.ShowDialog(this.owner) == false)
					{
						return false;
					}
				}
			}
			// Unregistered users who pass or skip the welcome screen reach the same data-folder
			// check as registered ones.
			return this.checkDataFolderOnStartup();
		}

		/// <summary>
		/// 期限の迫ったライセンスではないか調べます。
		/// 期限が迫っていて、もし期限内ならメッセージボックスを出します。
		/// </summary>
		public bool CheckLicenseExpirPresently()
		{
			// Worked example of the remaining-day count: a limit date 10.5 days away gives
			// floor(10.5)+1 = 11. A limit that passed half a day ago gives floor(-0.5)+1 = 0,
			// which still falls within the warning range.
			Definition.License.License l = Definition.License.License.GetLicense();
			if (l.AppEdition == Definition.License.Enums.AppEdition.product)
			{
				// 期限までの残り日数
				int remainingDays = (int)Math.Floor((l.LimitDate - DateTime.Now).TotalDays) + 1;
				// The warning shows only for the product edition and only within 30 days. The
				// method always returns true.
				if (remainingDays <= 30)
				{
					// The box shows the remaining-day count and the limit date in the licence's
					// own display format; it is informational and has no effect on the result.
					string message = string.Format("ライセンスの期限まで残り {0} 日です。\r\n\r\n有効期限 ： {1}", remainingDays, l.GetLimitDateForDisplay());
					System.Windows.MessageBox.Show(owner, message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			return true;
		}

		// データフォルダが存在するか判定
		// あれば、サブユーザーが存在するか判定
		private bool checkDataFolderOnStartup()
		{
			// データフォルダのパスを取得
			string dataFolderPath = DataFolder.GetDataFolderPath();
			// A missing or empty stored path, and a path without the SQLite data book, both lead
			// to an information box and then to the folder-selection dialog, whose result becomes
			// the startup result.
			if (string.IsNullOrEmpty(dataFolderPath) == false)
			{
				//データフォルダが存在するかを調べる
				string scannedDataFilePath = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
				// The data book is opened with a shared cache and WAL journal mode; CreateDbTables
				// builds an identical string for the same file.
				string scannedDataConnectionString = "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";

				// The output setting templates are copied in before the access check, so they are
				// placed even when that check then sends the user off to choose another folder.
				if (File.Exists(scannedDataFilePath))
				{
					// 出力設定ファイルをデータフォルダに作成
					this.setOutputSettingFilePath(dataFolderPath, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""));

					//データフォルダヘのアクセス可能状態を確認
					return this.checkAccessibleDataFolder(scannedDataConnectionString);
				}
				else
                {
					System.Windows.MessageBox.Show("データが見つかりません。" + Environment.NewLine + "データの保存先を指定してください。",
						 Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
					return this.showSelectDataFolderWindow();
				}
			}
			else
			{
				System.Windows.MessageBox.Show("データの保存先を指定してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information); ;
				return this.showSelectDataFolderWindow();
			}
		}

		// データフォルダのパス選択ダイアログを表示し、指定が無い場合はアプリケーションを終了する
		private bool showSelectDataFolderWindow()
		{
			// The dialog's nullable result is read with .Value. False means no folder was chosen,
			// and that false travels back through checkDataFolderOnStartup to CheckStartable as a
			// failed startup.
			bool result = SelectDataFolderParentWindow.ShowDialog(Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), owner).Value;
			if (result == false)
			{
				// Clearing the licence is offered only to a registered main user who cancelled
				// the folder selection.
				if(Definition.License.License.GetLicense().IsRegistedLicense&&Definition.License.License.GetLicense().User == User.main)
                {
					// The registered licence is deleted through a new License instance only after
					// the user confirms; either way the method still returns false.
					MessageBoxResult messageboxResult = System.Windows.MessageBox.Show("設定されたライセンスでアクセスできるデータが見つかりませんでした。\r\nライセンス情報をクリアしますか？",
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning);
					if (messageboxResult == MessageBoxResult.Yes)
                    {
						Definition.License.License license = new Definition.License.License();
						license.DeleteLicense();
					}
                }
			}

			return result;
		}

		/// <summary>
		/// データフォルダヘのアクセス可能状態を確認し、
		/// アクセスできない状態であれば、フォルダ選択ウインドウを開くように促す
		/// </summary>
		/// <param name="scannedDataConnectionString"></param>
		/// <returns></returns>
		private bool checkAccessibleDataFolder(string scannedDataConnectionString)
        {
			//データフォルダヘのアクセス可能状態を確認
			if (Accessibility.CheckAccessible(DataFolderUserEntity.GetDataFolderUserEntity(scannedDataConnectionString, DBType.SQLite, false), scannedDataConnectionString))
			{
				return true;
			}
			else
			{
				// An inaccessible folder is treated like a missing one. The selection dialog
				// decides the result, and cancelling it may offer to clear the licence.
				return this.showSelectDataFolderWindow();
			}
		}

		/// <summary>
		/// 採り込んだデータの保存先フォルダに、出力設定ファイルを配置します。
		/// ・スプレッドシート用の出力設定
		/// ・小問別集計表用の出力設定
		/// </summary>
		/// <param name="destFolderPath">データの保存先パス</param>
		protected void setOutputSettingFilePath(string destFolderPath, string applicationDisplayName)
		{
			// Templates are taken from the Components folder beside the executing assembly. Each
			// destination file is copied only when absent, so a settings file already in the data
			// folder, including one the user has edited, is not overwritten; File.Copy raises an
			// exception if a template is missing.
			string appSrcPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Components");

			// outputSettingMrk.xmsl
			string xmslFileDestPath = Path.Combine(destFolderPath, "outputSettingMrk.xmsl");
			if (File.Exists(xmslFileDestPath) == false)
			{
				string xmslFileSrcPath = Path.Combine(appSrcPath, "outputSettingMrk.xmsl");
				File.Copy(xmslFileSrcPath, xmslFileDestPath);
			}

			// outputSettingMrk.xssd
			string xssdFileDestPath = Path.Combine(destFolderPath, "outputSettingMrk.xssd");
			if (File.Exists(xssdFileDestPath) == false)
			{
				string xssdFileSrcPath = Path.Combine(appSrcPath, "outputSettingMrk.xssd");
				File.Copy(xssdFileSrcPath, xssdFileDestPath);
			}
		}

		/// <summary>
		/// データフォルダのデータベースにテーブルが存在しない場合はテーブル作成
		/// </summary>
		public void CreateDbTables()
		{
			// Returns quietly when no data folder is set or its SCANNEDDATABOOK.SSDATA is missing,
			// so it can be called before any folder is chosen. Otherwise the steps below bring
			// that SQLite file's schema up to date, creating tables or adding columns where they
			// are absent.
			string dataFolderPath = DataFolder.GetDataFolderPath();
			if (dataFolderPath.Length == 0)
			{
				return;
			}

			string scannedDataFilePath = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
			if (!File.Exists(scannedDataFilePath))
			{
				return;
			}

			// Same connection string format as checkDataFolderOnStartup.
			string scannedDataConnectionString = "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";

			//データフォルダのユーザーテーブルが存在しない場合はテーブル作成
			DataFolderUserEntity.CreateDbTable(scannedDataConnectionString, DBType.SQLite, true);

			//ワーキングユーザーテーブルの作成
			WorkingUser.CreateDbTable(scannedDataConnectionString, DBType.SQLite);

			// 設問設定テーブル作成
			QuestionSettingEntity.CreateDbTable(scannedDataConnectionString, DBType.SQLite);

			// 採点者テーブルのカラム追加(すでに存在する場合は追加しない)
			ScorerEntity.CheckAndAddSheetOrderNumberColumn(scannedDataConnectionString);

			// 採点者のテーブル
			ScorerEntity.CreateDbTable(scannedDataConnectionString, DBType.SQLite);

			// モノクロ二値化画像のテーブル
			UseMonochromeImageEntity.CreateDbTable(scannedDataConnectionString, DBType.SQLite);

			// 欠席情報のテーブルを作成する
			AttendanceEntity.CreateFrameLessAbsenceTable(scannedDataConnectionString, DBType.SQLite);

			//ScannedDataテーブルにIsAlignedカラムの追加
			ScannedDataEntity.AddIsAlignedColumn(scannedDataConnectionString, DBType.SQLite);
		}

		/// <summary>
		/// 画像補正の列をReadSettingDB内のQuestionSettingテーブルに追加 
		/// </summary>
		/// <param name="connStringReadSetting"></param>
		public void AddColumnToReadSettingDB(string connStringReadSetting)
        {
			// Works on the read-setting database whose connection string the caller supplies, not
			// on the data book.
			ReadSettingEntity.AddUsesImageAligner(connStringReadSetting, DBType.SQLite);
		}

		/// <summary>
		/// すでにDBにあるかもしれないユーザー名を書き換える
		/// </summary>
		/// <param name="scannedDataConnectionString">データフォルダのパス</param>
		public void SetPcAccountName(string scannedDataConnectionString)
		{
			// Only a registered licence has a licence code to record. The data folder's user
			// entity stores that code through SetPcAccountName, and unregistered sessions leave
			// the database untouched.
			if (Definition.License.License.GetLicense().IsRegistedLicense)
			{
				// 管理ユーザー情報を取得
				var p = DataFolderUserEntity.GetDataFolderUserEntity(scannedDataConnectionString, DBType.SQLite, false);

				//ユーザー名を書き換える
				p.SetPcAccountName(Definition.License.License.GetLicense().LicenseCode);
			}
		}

		/// <summary>
		/// ツリービューのコンテキストメニューの使用可否を設定
		/// </summary>
		public void SetTreeViewContextMenuEnabled(string settingConnectionString, System.Windows.Controls.ContextMenu cMenu)
		{
			//ライセンスに登録されているユーザーを取得
			Definition.License.License license = Definition.License.License.GetLicense();

			// Restrictions apply only to a registered licence that is not the folder's
			// administrator. Unregistered use and the administrator keep the menu as it was built.
			if (license.IsRegistedLicense)
			{
				var p = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, DBType.SQLite, false);

				//管理ユーザーを取得
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				if (license.IsAdministrator(administratorLicense) == false)
				{
					// Items are matched by header text, so renaming a header changes which branch
					// it falls into. "採点" is forced on, "データ確認・修正" keeps whatever state it already
					// has, and every other item is disabled; each item is cast to MenuItem.
					foreach (MenuItem m in cMenu.Items)
					{
						if (m.Header.ToString() == ("データ確認・修正"))
						{
							m.IsEnabled = m.IsEnabled;
						}
						else if (m.Header.ToString() == ("採点"))
						{
							//採点メニューは有効
							m.IsEnabled = true;
						}
						else
						{
							m.IsEnabled = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// 管理者以外が管理するテストの場合は採点と採点結果処理のみ使用可能とする
		/// </summary>
		/// <param name="test">選択しているテスト</param>
		/// <param name="settingConnectionString">データフォルダのパス</param>
		/// <param name="ucTestButton">UC本体</param>
		public void SetUcTestButtonsEnabled(TestData test, string settingConnectionString, UcMainTestButtonForDigitalScoring ucTestButton, Definition.DataunitEntity dataunitEntity)
		{
			//ライセンスに登録されているユーザーを取得
			Definition.License.License license = Definition.License.License.GetLicense();

			// For a registered licence the buttons are set in three passes: enabled state by
			// administrator status, then visibility by the distributed-scoring setting, then
			// visibility by whether the test is a combined test. An unregistered licence only
			// disables the two distributed-scoring buttons and hides the combined-file import.
			if (license.IsRegistedLicense)
			{
				//分散採点を利用するかどうか
				bool? canDistributedScoring = DigitalScoring.DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, test.id);

				// The scoring button takes on the correction button's current enabled state, so
				// whatever btnCorrect holds when this method runs carries over.
				ucTestButton.btnScoring.IsEnabled = ucTestButton.btnCorrect.IsEnabled;

				//管理ユーザーを取得
				Definition.License.License administratorLicense = DataFolderUserEntity.GetAdministratorLicense(settingConnectionString, DBType.SQLite);

				if (license.IsAdministrator(administratorLicense))
				{
					// When scorers are registered for the folder, merge is enabled by an advanced
					// scorer setting, or by a preliminary scorer setting together with an existing
					// read sheet for the test. Otherwise merge is disabled.
					if (MainWindow.UseSubScorer(settingConnectionString))
					{
						// 登録が有るなら、採点者別指定のボタンを有効に
						ucTestButton.btnSetScorer.IsEnabled = true;

						//以下の状態なら採点結果(直接編集可能)は使用可能
						if (DigitalScoring.DigitalScoringIF.CheckAdvancedScorerSetting(settingConnectionString, test.id))
						{
						 	ucTestButton.btnScoringMerge.IsEnabled = true;
						}
						else if (DigitalScoring.DigitalScoringIF.CheckPreScorerSetting(settingConnectionString, test.id) 
							&& ScannedDataEntityUseDataUnit.GetExistReadSheet(settingConnectionString, test.id, DBType.SQLite))
						{
							ucTestButton.btnScoringMerge.IsEnabled = true;
						}
						else
                        {
							ucTestButton.btnScoringMerge.IsEnabled = false;
						}

						// プレインストールデータならば、答ボタンは無効
						using (CommonXDAO.DataUnitDAO dataunitDAO = new CommonXDAO.DataUnitDAO(settingConnectionString, DBType.SQLite))
						{
							// Pre-installed data locks the answer button in both branches, and the
							// DAO is disposed as soon as the check returns.
							if (dataunitDAO.CheckIsPreInstallData(test.id))
							{
								// 答ボタン無効
								ucTestButton.btnAnswerSetting.IsEnabled = false;
							}
							else
							{
								// 答ボタン有効
								ucTestButton.btnAnswerSetting.IsEnabled = true;
							}
						}

					}
					else
					{
						//採点者の登録がなければボタン使用不可
						ucTestButton.btnSetScorer.IsEnabled = false;
						ucTestButton.btnScoringMerge.IsEnabled = false;
						using (CommonXDAO.DataUnitDAO dataunitDAO = new CommonXDAO.DataUnitDAO(settingConnectionString, DBType.SQLite))
						{
							if (dataunitDAO.CheckIsPreInstallData(test.id))
							{
								// 答ボタン無効
								ucTestButton.btnAnswerSetting.IsEnabled = false;
							}
							else
							{
								// 答ボタン有効
								ucTestButton.btnAnswerSetting.IsEnabled = true;
							}
						}
					}
				}
				else
				{
					// A non-administrator loses every button listed here. btnScoring and
					// btnCorrect are not touched in this branch, so scoring stays available.
					ucTestButton.btnNameList.IsEnabled = false;
					ucTestButton.btnAnswerSetting.IsEnabled = false;
					ucTestButton.btnRead.IsEnabled = false;
					ucTestButton.btnScoreResult.IsEnabled = false;
					ucTestButton.btnOutput.IsEnabled = false;
					ucTestButton.btnReadCsv.IsEnabled = false;
					ucTestButton.btnSetScorer.IsEnabled = false;
					ucTestButton.btnScoringMerge.IsEnabled = false;
					ucTestButton.btnFrameLessSheetSort.IsEnabled = false;
					ucTestButton.btnImportCombimeFile.IsEnabled = false;
				}

				// 以下はライセンスと関係なく、条件のみで行う 
				if (canDistributedScoring != null)
				{
					// A null setting shows all three buttons. When distributed scoring is on, the
					// administrator sees set-scorer and merge but not the plain scoring button,
					// while other users keep scoring visible. When it is off, only scoring is
					// shown of the three.
					bool canUse = canDistributedScoring.Value;

					if (canUse)
					{

						ucTestButton.btnSetScorer.Visibility = Visibility.Visible;
						ucTestButton.btnScoringMerge.Visibility = Visibility.Visible;
						if (license.IsAdministrator(administratorLicense))
                        {
							ucTestButton.btnScoring.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
							ucTestButton.btnScoring.Visibility = Visibility.Visible;
						}
					}
					else
					{
						ucTestButton.btnSetScorer.Visibility = Visibility.Collapsed;
						ucTestButton.btnScoringMerge.Visibility = Visibility.Collapsed;
						ucTestButton.btnScoring.Visibility = Visibility.Visible;
					}

				}
				else
				{
					ucTestButton.btnSetScorer.Visibility = Visibility.Visible;
					ucTestButton.btnScoringMerge.Visibility = Visibility.Visible;
					ucTestButton.btnScoring.Visibility = Visibility.Visible;
				}

				// The isCombineTest option is stored as text: an empty value counts as false, and
				// anything else goes through bool.Parse. A combined test shows only the import
				// button among these and hides read, sorting, correction and all scoring buttons,
				// which overrides the visibility chosen just above.
				string combine = dataunitEntity.GetOptionValue2(test.id, "isCombineTest");
				bool isCombineTest = combine.Length > 0 ? bool.Parse(combine) : false;
				if (isCombineTest)
                {
					ucTestButton.btnImportCombimeFile.Visibility = Visibility.Visible;
					ucTestButton.btnRead.Visibility = Visibility.Collapsed;
					ucTestButton.btnFrameLessSheetSort.Visibility = Visibility.Collapsed;
					ucTestButton.btnCorrect.Visibility = Visibility.Collapsed;
					ucTestButton.btnSetScorer.Visibility = Visibility.Collapsed;
					ucTestButton.btnScoringMerge.Visibility = Visibility.Collapsed;
					ucTestButton.btnScoring.Visibility = Visibility.Collapsed;

				}
				else
                {
					// For a normal test, btnFrameLessSheetSort and the scoring buttons keep the
					// visibility set earlier in this method or by the caller.
					ucTestButton.btnImportCombimeFile.Visibility = Visibility.Collapsed;
					ucTestButton.btnRead.Visibility = Visibility.Visible;
					ucTestButton.btnCorrect.Visibility = Visibility.Visible;
				}
					
			}
			else
			{
				// フリーの場合は、分散採点を利用できない
				ucTestButton.btnSetScorer.IsEnabled = false;
				ucTestButton.btnScoringMerge.IsEnabled = false;
				ucTestButton.btnImportCombimeFile.Visibility = Visibility.Collapsed;
			}

			// This check runs for every licence state: output stays enabled only when the licence
			// carries the ReportPack or the GoogleClassRoom option.
			if (!Definition.License.License.GetLicense().CheckExistOption("ReportPack") && !Definition.License.License.GetLicense().CheckExistOption("GoogleClassRoom"))
			{
				ucTestButton.btnOutput.IsEnabled = false;
			}

		}

		/// <summary>
		/// 管理者以外が管理するテストの場合は採点と採点結果処理のみ使用可能とする
		/// </summary>
		/// <param name="test">選択しているテスト</param>
		/// <param name="settingConnectionString">データフォルダのパス</param>
		/// <param name="ucQuestionnaireButton">UC本体</param>
		public void SetUcQuestionnaireButtonsEnabled(TestData test, string settingConnectionString, UcMainQuestionnaireButtonForDigitalScoring ucQuestionnaireButton)
		{
			//ライセンスに登録されているユーザーを取得
			Definition.License.License license = Definition.License.License.GetLicense();

			// Follows the test-button logic without the combined-test, pre-installed-data and
			// scoring-button handling. Here the merge button depends on the advanced scorer
			// setting alone.
			if (license.IsRegistedLicense)
			{
				//分散採点を利用するかどうか
				bool? canDistributedScoring = DigitalScoring.DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, test.id);

				//管理ユーザーを取得
				Definition.License.License administratorLicense = DataFolderUserEntity.GetAdministratorLicense(settingConnectionString, DBType.SQLite);

				if (license.IsAdministrator(administratorLicense))
				{
					if (MainWindow.UseSubScorer(settingConnectionString))
					{
						// 登録が有るなら、採点者別指定のボタンを有効に
						ucQuestionnaireButton.btnSetScorer.IsEnabled = true;

						//以下の状態なら採点結果(直接編集可能)は使用可能
						if (DigitalScoring.DigitalScoringIF.CheckAdvancedScorerSetting(settingConnectionString, test.id))
						{
							ucQuestionnaireButton.btnScoringMerge.IsEnabled = true;
						}
						else
                        {
							ucQuestionnaireButton.btnScoringMerge.IsEnabled = false;
						}
					}
					else
					{
						// 採点者の登録がなければボタン使用不可
						ucQuestionnaireButton.btnSetScorer.IsEnabled = false;
						ucQuestionnaireButton.btnScoringMerge.IsEnabled = false;
					}
				}
				else
				{
					ucQuestionnaireButton.btnNameList.IsEnabled = false;
					ucQuestionnaireButton.btnAnswerSetting.IsEnabled = false;
					ucQuestionnaireButton.btnRead.IsEnabled = false;
					ucQuestionnaireButton.btnScoreResult.IsEnabled = false;
					ucQuestionnaireButton.btnReadCsv.IsEnabled = false;
					ucQuestionnaireButton.btnSetScorer.IsEnabled = false;
					ucQuestionnaireButton.btnScoringMerge.IsEnabled = false;
				}

				// 以下はライセンスと関係なく、条件のみで行う 
				if (canDistributedScoring != null)
				{
					// Null shows both distributed-scoring buttons, true shows them and false hides
					// them; their enabled state was set independently above.
					bool canUse = canDistributedScoring.Value;

					if (canUse)
					{
						ucQuestionnaireButton.btnSetScorer.Visibility = Visibility.Visible;
						ucQuestionnaireButton.btnScoringMerge.Visibility = Visibility.Visible;
					}
					else
					{
						ucQuestionnaireButton.btnSetScorer.Visibility = Visibility.Collapsed;
						ucQuestionnaireButton.btnScoringMerge.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					ucQuestionnaireButton.btnSetScorer.Visibility = Visibility.Visible;
					ucQuestionnaireButton.btnScoringMerge.Visibility = Visibility.Visible;
				}
			}
			else
			{
				// フリーの場合は、分散採点を利用できない
				ucQuestionnaireButton.btnSetScorer.IsEnabled = false;
				ucQuestionnaireButton.btnScoringMerge.IsEnabled = false;
			}
		}

		/// <summary>
		/// 管理者以外の場合は一部の機能を使用不可とする
		/// </summary>
		/// <param name="settingConnectionString">データフォルダのパス</param>
		/// <param name="ucExam">UC本体</param>
		public void SetUcExamButtonsEnabled(string settingConnectionString, UcMainExamButton ucExam)
		{
			//ライセンスに登録されているユーザーを取得
			Definition.License.License license = Definition.License.License.GetLicense();

			// A registered non-administrator loses the name-list, creation, import, type,
			// multi-sheet read, sorting and output buttons. Unregistered use is not restricted
			// here.
			if (license.IsRegistedLicense)
			{
				var p = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, DBType.SQLite, false);

				//管理ユーザーを取得
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				if (license.IsAdministrator(administratorLicense) == false)
				{
					//管理者以外は使用不可
					ucExam.btnNameList.IsEnabled = false;
					ucExam.btnTestCreate.IsEnabled = false;
					ucExam.btnImportDataTestCreate.IsEnabled = false;
					ucExam.btnExamType.IsEnabled = false;
					ucExam.btnReadMultiSheet.IsEnabled = false;
					ucExam.btnReadDataSort.IsEnabled = false;
					ucExam.btnOutput.IsEnabled = false;
				}
			}
			// Unlike the test buttons, exam output depends on ReportPack alone, and this applies
			// whether or not the licence is registered.
			if (!Definition.License.License.GetLicense().CheckExistOption("ReportPack"))
			{
				ucExam.btnOutput.IsEnabled = false;
			}
		}

		/// <summary>
		/// Opens the co-user management dialog modally and returns its result. The paper edition
		/// uses SubuserWindow2 with its own user entity type, and owner cannot be null because its
		/// icon is copied.
		/// </summary>
		public static bool? ShowSubuserWindow(Window owner, string connectionString, DBType dbType)
		{
			Window subuserWindow;
			if (LicenseForPP.IsLicenseForPP())
			{
				subuserWindow = new DataFolderUI.SubuserWindow2(DataFolderUserEntity_PP.GetDataFolderUserEntity_PP(connectionString, dbType), connectionString); ;
			}
			else
			{
				subuserWindow = new DataFolderUI.SubuserWindow(DataFolderUserEntity.GetDataFolderUserEntity(connectionString, dbType, false), connectionString);
			}
			subuserWindow.Owner = owner;
			subuserWindow.Icon = owner.Icon;
			return subuserWindow.ShowDialog();
		}

		/// <summary>
		/// Passes the current licence to the working-user dialog, and discards the dialog's result.
		/// </summary>
		public static void ShowWorkingUserWindow(Window owner, string connectionString, DBType dbType)
		{
			DataFolderUI.WorkingUserWindow workingUserWindow = new DataFolderUI.WorkingUserWindow(connectionString, dbType, Definition.License.License.GetLicense());
			workingUserWindow.Owner = owner;
			workingUserWindow.Icon = owner.Icon;
			workingUserWindow.ShowDialog();
		}

		/// <summary>
		/// 管理者以外の場合はコンテキストメニューを全て使用不可とする
		/// </summary>
		/// <param name="settingConnectionString">データフォルダのパス</param>
		/// <param name="cMenu">コンテキストメニュー</param>
		public static void SetTvDataContextMenuEnabled(string settingConnectionString, ref System.Windows.Controls.ContextMenu cMenu)
		{
			//ライセンスに登録されているユーザーを取得
			if (Definition.License.License.GetLicense().IsRegistedLicense)
			{
				// Every item in the menu is disabled for a registered non-administrator; the
				// administrator and unregistered use keep the menu as it is.
				var p = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, DBType.SQLite, false);

				//管理ユーザーを取得
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				//ライセンスユーザーを取得
				Definition.License.License myLicense = Definition.License.License.GetLicense();

				if (myLicense.IsAdministrator(administratorLicense) == false)
				{
					foreach (MenuItem m in cMenu.Items)
					{
						m.IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// For a registered licence, File menu items other than MenuItemClose, and the data-unit
		/// visibility item, follow administrator status, and named Tool items are gated one by one.
		/// For an unregistered licence, Tool items outside a fixed list of five names are disabled
		/// and the File menu is left alone. Items are matched by Name, and each one is cast to
		/// MenuItem.
		/// </summary>
		public static void SetMainWindowMenuItem(string settingConnectionString, MarkKun3.MainWindow w)
		{
			//ライセンスファイル
			Definition.License.License license = Definition.License.License.GetLicense();
			if (license.IsRegistedLicense)
			{
				//管理ユーザーを取得
				var p = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, DBType.SQLite, false);
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				//ファイル
				foreach (MenuItem m in w.mItemFile.Items)
				{
					//閉じる
					if (m.Name == "MenuItemClose")
					{
						continue;
					}

					//管理ユーザー以外は処理を制限
					m.IsEnabled = license.IsAdministrator(administratorLicense);
				}
				//単元区分
				w.MenuItemSetDataunitVisiblity.IsEnabled = license.IsAdministrator(administratorLicense);

				//ツール
				foreach (MenuItem m in w.mItemTool.Items)
				{
					// The save-folder item follows the shared isScreenChanged flag rather than the
					// licence, so it reflects whatever that flag holds when this method runs. Tool
					// items with names not listed here keep their state.
					if (m.Name == "MenuItemRootSaveDirectory")
					{
						//画面変更中以外は使用可能
						m.IsEnabled = !isScreenChanged;
					}
					else if (m.Name == "MenuItem_ReadSetting")
					{
						//読み込み方法の設定
						m.IsEnabled = license.IsAdministrator(administratorLicense);
					}
					else if (m.Name == "MenuItemSubuser")
					{
						//複数名で共同運用
						m.IsEnabled = license.IsAdministrator(administratorLicense);
					}
					else if (m.Name == "MenuItem_ScanSnapsetting")
					{
						//ScanSnapの設定
						m.IsEnabled = license.IsAdministrator(administratorLicense);
					}
					else if (m.Name == "MenuItemWorkingUser")
					{
						//ユーザの見直し
						m.IsEnabled = license.IsAdministrator(administratorLicense);
					}
				}
			}
			else
			{
				// Free use keeps only the save-folder, read-setting, ScanSnap, custom-setting and
				// symbol-drawing items; this branch disables the rest and re-enables nothing.
				foreach (MenuItem m in w.mItemTool.Items)
				{
					string name = m.Name;
					if (name != "MenuItemRootSaveDirectory" 
						&& name != "MenuItem_ReadSetting"
						&& name != "MenuItem_ScanSnapsetting" 
						&& name != "MenuItemCustomSetting"
						&& name != "MenuItemDrawSymbolSetting"
						)
					{
						m.IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Only a registered non-administrator is restricted: the five creation buttons for exams,
		/// folders, tests, questionnaires and combined tests are disabled, and nothing is
		/// re-enabled for anyone else.
		/// </summary>
		public static void SetUcFolderButtonsEnabled(string settingConnectionString, UcMainFolderButton ucFolder)
		{
			//ライセンスに登録されているユーザーを取得
			Definition.License.License license = Definition.License.License.GetLicense();

			if (license.IsRegistedLicense)
			{
				var p = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, DBType.SQLite, false);

				//管理ユーザーを取得
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				if (license.IsAdministrator(administratorLicense) == false)
				{
					//テスト・アンケート・フォルダの作成が不可
					ucFolder.btnExamCreate.IsEnabled = false;
					ucFolder.btnFolderCreate.IsEnabled = false;
					ucFolder.btnTestCreate.IsEnabled = false;
					ucFolder.btnQuestionnaireCreate.IsEnabled = false;
					ucFolder.btnCombineTestCreate.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// The automatic ScanSnap start at launch is skipped only for a registered
		/// non-administrator. The administrator is read from the scanned-data database, while the
		/// scan setting is taken from the read-setting database and applied with the display name
		/// and the Win32 owner.
		/// </summary>
		public void SetAutoScanOnAppLoading(string connStringReadSetting, System.Windows.Forms.IWin32Window iWin32Window, string connStringScannedData)
		{
			//LicenseファイルからLicense情報を取得
			Definition.License.License license = Definition.License.License.GetLicense();
			if (license.IsRegistedLicense)
			{
				//管理ユーザーを取得

				var p = DataFolderUserEntity.GetDataFolderUserEntity(connStringScannedData, DBType.SQLite, false);
				Definition.License.License administratorLicense = p.GetAdministratorLicense();

				if (license.IsAdministrator(administratorLicense) == false)
				{
					//管理ユーザーじゃない場合AutoScan・ScanSnapを起動しない
					return;
				}
			}

			//CommonSetting
			CommonSettingIF.CommonSettingIF cmSettingIF = new CommonSettingIF.CommonSettingIF(connStringReadSetting, DBType.SQLite);

			cmSettingIF.SetScanSnapHomeOnAppLoading(ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), iWin32Window);
		}

		/// <summary>
		/// Reuses the identity stored in the user config when there is one. Otherwise it creates an
		/// identity and stores it, so later launches get the same machine name, account,
		/// first-launch time and random number.
		/// </summary>
		public static Definition.UserInfo CreateUserInfo()
		{
			Definition.UserInfo userInfo;

			// exe.configに記録があるか
			if (UserInfoBL.ExistUserConfigAtConfig() == true)
			{
				userInfo = UserInfoBL.GetUserInfoFromConfig();
			}
			else
			{
				userInfo = UserInfoBL.CreateUserInfo();
				UserInfoBL.SetUserInfoToConfig(userInfo);
			}

			return userInfo;
		}
		
		/// <summary>
		/// Prepares a data folder for use and reports, through userInfo_Admin, the administrator
		/// recorded in it. Returns false with userInfo_Admin null when the data cannot or will not
		/// be converted. On true, userInfo_Admin is the stored administrator, or the current user
		/// when none is stored, in which case the current user is written to the database.
		/// </summary>
		public static bool ConvertScannedData(string connectionString, string saveDirectoryPath, Definition.UserInfo userInfo, out Definition.UserInfo userInfo_Admin, System.Windows.Window parentWindow)
		{
			using (CommonXDAO.UserInfoDAO dao = new CommonXDAO.UserInfoDAO(connectionString))
			{
				//UserInfoテーブルがなければ、旧データの可能性があるので確認
				if (dao.ExistUserInfoTable() == false)
				{
					// 採点者情報テーブルがなければ、採点者は登録されていないことが分かる
					if (dao.CanConvertToPP() == false)
					{
						// 変換できないデータ（採点者が登録されたデータ）
						System.Windows.MessageBox.Show("旧バージョンのデータです。採点者が設定されているデータは変換できません。",
						Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);

						userInfo_Admin = null;
						return false;
					}

					System.Windows.MessageBoxResult msgResult = System.Windows.MessageBox.Show("旧バージョンのデータです。新バージョン用にデータを変換しますか？",
					Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning);
					// Choosing No leaves the old data unconverted and aborts.
					if (msgResult == MessageBoxResult.No)
					{
						userInfo_Admin = null;
						return false;
					}

					// Re-checked after the dialog: a table that exists now was not created by this
					// call, so the administrator stored in it is read, and a null result refuses
					// access.
					if (dao.ExistUserInfoTable() == true)
					{
						// 他のユーザーが変換処理を実行中
						userInfo_Admin = UserInfoBL.GetUserInfoFromDB(dao);

						if (userInfo_Admin == null)
						{
							System.Windows.MessageBox.Show("他のユーザーが変換処理をしています。アクセスできません。",
								Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
							userInfo_Admin = null;
							return false;
						}

						userInfo_Admin = UserInfoBL.GetUserInfoFromDB(dao);
						if (userInfo_Admin == null)
						{
							userInfo_Admin = new Definition.UserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber, "");
							dao.SetUserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber);
						}
					}
					else
					{
						// userinfoを作成し、自分(管理者)をそこに記録
						dao.CreateUserInfoTable();
						// Tables are created before the files are converted, and the current user
						// is written as administrator only after the loading dialog closes.
						dao.CreateScorerInfoTable();

						// ファイルを変換
						using (var loader = new Core.FormLoadingRing(
								  new DoWorkEventHandler((sender, e) =>
								  {
									  // ConvertFile runs as the loading ring's DoWork handler
									  // while its modal dialog is shown.
									  ConvertFile(saveDirectoryPath);
								  }), null))
						{
							// WindowInteropHelper supplies the WPF window's handle, so the
							// WinForms loading dialog is parented to it.
							var wih = new WindowInteropHelper(parentWindow);
							Core.Forms.parentForm f = new Core.Forms.parentForm(wih.Handle);
							loader.ShowDialog(f);
						}
						userInfo_Admin = new Definition.UserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber, "");
						dao.SetUserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber);
					}
				}
				else
				{
					// Current-format data: the stored administrator is used, and when none is
					// stored the current user is recorded as administrator.
					userInfo_Admin = UserInfoBL.GetUserInfoFromDB(dao);

					if (userInfo_Admin == null)
					{
						userInfo_Admin = new Definition.UserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber, "");
						dao.SetUserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber);
					}
				}
			}

			return true;
		}
		
		/// <summary>
		/// Renames legacy files under the target directory and all its subdirectories. Files ending
		/// in .isf and .stamp get their five-character suffix replaced by seven zeros; then PNG
		/// files that begin with an original .isf base name are renamed to match. Those base names
		/// are collected before renaming, deduplicated and sorted longest first, so the longest
		/// matching prefix wins for each PNG.
		/// </summary>
		private static void ConvertFile(string targetDirectory)
		{
			
			IList<string> fileNameList = Directory.GetFiles(targetDirectory, "*.isf", SearchOption.AllDirectories).ToList();
			IList<string> imgNameList;
			// Example: "sheet_1A2B3.isf" becomes "sheet_0000000.isf", and "sheet_1A2B3" is kept
			// for the PNG pass. The pattern needs exactly five uppercase letters or digits before
			// the extension.
			ConvertFile_ReplaceName_isf(fileNameList, "_[0-9A-Z]{5}.isf$", "_0000000.isf", out imgNameList);

			fileNameList = Directory.GetFiles(targetDirectory, "*.stamp", SearchOption.AllDirectories).ToList();
			ConvertFile_ReplaceName_stamp(fileNameList, "_[0-9A-Z]{5}.stamp$", "_0000000.stamp");

			IList<string> img_NameList = imgNameList.Distinct().AsEnumerable().OrderByDescending(str => str.Length).ToList();

			fileNameList = Directory.GetFiles(targetDirectory, "*.png", SearchOption.AllDirectories).ToList();
			ConvertFile_ReplaceName_png(fileNameList, img_NameList);
		}

		/// <summary>
		/// Each original base name is added to imgNames whether or not the pattern matched, and
		/// each file is moved within its own directory.
		/// </summary>
		private static void ConvertFile_ReplaceName_isf(IList<string> targetFilePathList, string pattern, string replacement, out IList<string> imgNames)
		{
			imgNames = new List<string>();

			foreach (var targetFilePath in targetFilePathList)
			{
				var targetFileName = Path.GetFileName(targetFilePath);
				var newFilePath = System.Text.RegularExpressions.Regex.Replace(targetFileName, pattern, replacement);
				var imgName = Path.GetFileNameWithoutExtension(targetFileName);
				File.Move(targetFilePath, Path.Combine(Path.GetDirectoryName(targetFilePath), newFilePath));
				imgNames.Add(imgName);
			}
		}

		/// <summary>
		/// Same renaming as the .isf pass, without collecting names; files stay in their own
		/// directory.
		/// </summary>
		private static void ConvertFile_ReplaceName_stamp(IList<string> targetFilePathList, string pattern, string replacement)
		{
			foreach (var targetFilePath in targetFilePathList)
			{
				var targetFileName = Path.GetFileName(targetFilePath);
				var newFilePath = System.Text.RegularExpressions.Regex.Replace(targetFileName, pattern, replacement);
				File.Move(targetFilePath, Path.Combine(Path.GetDirectoryName(targetFilePath), newFilePath));
			}
		}

		/// <summary>
		/// Worked example: with imgName "sheet_1A2B3", the file "sheet_1A2B3_01.png" matches
		/// ^sheet_1A2B3_ and becomes "sheet_" + "0000000" + "_01.png" = "sheet_0000000_01.png". The
		/// last five characters of imgName are dropped on the assumption that they are the suffix,
		/// and a PNG that matches no name keeps its name.
		/// </summary>
		private static void ConvertFile_ReplaceName_png(IList<string> targetFilePathList, IList<string> imgNames)
		{
			foreach (var targetFilePath in targetFilePathList)
			{
				var targetFileName = Path.GetFileName(targetFilePath);
				var newFilePath = "";
				foreach (var imgName in imgNames)
				{
					var pattern = @"^" + imgName + @"_";
					if (System.Text.RegularExpressions.Regex.IsMatch(targetFileName, pattern))
					{
						newFilePath = imgName.Substring(0, imgName.Length - 5) + "0000000" + targetFileName.Substring(imgName.Length);
						File.Move(targetFilePath, Path.Combine(Path.GetDirectoryName(targetFilePath), newFilePath));
						// Stops at the first match, which is the longest name, so each file is
						// moved at most once.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Decides whether this session runs as administrator or as a scorer. A non-null
		/// UserAuthority starts the session; null means cancel. In that case changeDirectory tells
		/// the caller to pick another data folder, and overrideAdminInfo asks it to rewrite the
		/// stored administrator information. The method also sets the shared OnlineOrOffline field.
		/// </summary>
		public static DigiRakuCore.UserAuthority SelectAuthority(Window parentWindow, string connectionString, Definition.UserInfo userInfo, Definition.UserInfo userInfo_Admin, bool isStartUp, out bool changeDirectory, out bool overrideAdminInfo)
		{
			changeDirectory = false;
			overrideAdminInfo = false;
			string msg;
			System.Windows.MessageBoxResult msgResult;

			// 採点者テーブルを取得
			DataTable scorerInfoDt = UserInfoBL.GetScorerInfo(connectionString);
			// Scorer rows are decrypted in place before use. The row count then separates folders
			// with no scorers from folders that have them.
			Definition.UserInfoBL.Decrypt_ScorerInfoDt(ref scorerInfoDt);

			// With no scorers, startup goes straight on as administrator, while a folder chosen
			// later needs a Yes. The wording differs when the folder already holds data units.
			if (scorerInfoDt.Rows.Count == 0)
			{
				// まだ登録なし
				if (isStartUp == true)
				{
					msgResult = MessageBoxResult.Yes;
				}
				else
				{
					if (Definition.UserInfoBL.ExistDataUnit(connectionString) == true)
					{
						msg = "採点者の登録されていないデータ保存先が選択されました。管理者として処理を続行してもよろしいですか？";
					}
					else
					{
						msg = "新しいデータ保存先が選択されました。\r\n管理者として処理を続行してもよろしいですか？";
					}
					msgResult = System.Windows.MessageBox.Show(msg,
						 Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning);
				}


				if (msgResult == MessageBoxResult.Yes)
				{
					// A Yes clears the offline marker. A matching machine identity grants the
					// administrator menu directly. Otherwise a stored password must be entered,
					// or, when there is none, the user must agree to take over the folder's
					// administrator information.
					OnlineOrOffline = "";
					// 管理者として開始
					if (userInfo.MatchUserData(userInfo_Admin) == true)
					{
						// 管理者メニュー
						return new DigiRakuCore.UserAuthority(true, 0, "");
					}
					else
					{
						if (string.IsNullOrEmpty(userInfo_Admin.PassWord) == true)
						{
							msg = "指定されているデータ保存先には、他のユーザーが作成したデータが存在します。\r\nデータの管理ユーザー情報を書き換えますか。" +
									"\r\n\r\nこの操作を実行すると元の管理ユーザーはデータにアクセスできなくなります。\r\n実行してもよろしいですか。";
							msgResult = System.Windows.MessageBox.Show(msg,
								Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
								MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

							if (msgResult == MessageBoxResult.Yes)
                            {
								overrideAdminInfo = true;
								return new DigiRakuCore.UserAuthority(true, 0, "");
							}

							// 管理者情報を記録せず終了
							changeDirectory = true;
							return null;
						}
						else
						{
							// パスワード入力
							bool? result_pw = Core.WindowInputPassword.ShowDialog(parentWindow, userInfo_Admin.PassWord);

							if (result_pw == true)
							{
								// 開始する
								return new DigiRakuCore.UserAuthority(true, 0, "");
							}
							else
							{
								changeDirectory = true;
								// 何もせずキャンセル
								return null;
							}
						}
					}
				}
				else
				{
					changeDirectory = true;
					// 何もせずキャンセル
					return null;
				}
			}
			else
			{
				// When scorers exist, a folder marked for offline distributed scoring is looked up
				// first, and the scorer's ID, name and password are read while the DAO is open.
				bool isOfflineScoring = false;
				long offlineScoringUserID = 0;
				string offlineScoringUserName = "";
				string offlineScoringUserPassword = "";

				using (CommonXDAO.UserInfoDAO dao = new CommonXDAO.UserInfoDAO(connectionString))
				{
					// オフライン採点用のデータ確認
					if (dao.ExistOfflineDistributedScoringDataInfo() == true)
					{
						// オフライン採点のデータ保存先が選択された状態で起動した
						isOfflineScoring = true;
						offlineScoringUserID = dao.GetOfflineDistributedScoringUserID();
						offlineScoringUserName = dao.GetOfflineDistributedScoringUserName();

						offlineScoringUserPassword = UserInfoBL.GetPassword_Scorer(connectionString, offlineScoringUserID);
					}
				}

				// オフライン分散採点か
				if (isOfflineScoring == true)
				{
					// オフライン採点のデータ保存先が選択された状態で起動した
					if (isStartUp == true)
					{
						// Only the tense of the prompt differs between startup and a folder chosen
						// later; both need a Yes.
						msg = string.Format("{0} のオフライン分散採点用のデータ保存先が選択されています。\r\n{0} として処理を続行してもよろしいですか？",
							offlineScoringUserName);
					}
					else
					{
						msg = string.Format("{0} のオフライン分散採点用のデータ保存先が選択されました。\r\n{0} として処理を続行してもよろしいですか？",
							offlineScoringUserName);
					}
					msgResult = System.Windows.MessageBox.Show(msg,
						 Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning);

					if (msgResult == MessageBoxResult.Yes)
					{
						// Yes records the offline mode. A stored password must be entered
						// correctly, while an empty password skips that prompt.
						OnlineOrOffline = "オフライン";
						if (string.IsNullOrEmpty(offlineScoringUserPassword) == false)
						{
							// パスワード入力
							bool? result_pw = Core.WindowInputPassword.ShowDialog(parentWindow, offlineScoringUserPassword);

							if (result_pw != true)
							{
								changeDirectory = true;
								// 何もせずキャンセル
								return null;
							}
						}

						// 採点モード開始
						DataRow targetDr = scorerInfoDt.AsEnumerable()
													   .Where(r => Convert.ToInt64(r["SCORERINFOID"]) == offlineScoringUserID)
													   .DefaultIfEmpty(null)
													   .First();
						// DefaultIfEmpty(null).First() yields null when no scorer row has the
						// offline ID. No authority is returned in that case, and control falls
						// through to the selection window below, with OnlineOrOffline still set to
						// offline until a choice there clears it.
						if (targetDr != null)
						{
							// 自身のデータが有ることを確認
							// 採点モード
							return new DigiRakuCore.UserAuthority(false, Convert.ToInt64(targetDr["SCORERINFOID"]), targetDr["DATAFOLDERUSERNAME"].ToString());
						}
					}
					else
					{
						changeDirectory = true;
						// 何もせずキャンセル
						return null;
					}
				}
			}

			// 採点者・管理者選択画面を開く
			DigiRakuUI.WindowSelectAuthority winSelectAuthority;
			// Loops until an authority is returned or the selection window is closed without
			// confirming; cancelling the scorer list only reopens the selection window. The
			// constructor depends on whether this machine is the administrator and, if not, on
			// whether an administrator password exists.
			while (true)
			{
				if (userInfo.MatchUserData(userInfo_Admin) == true)
				{
					winSelectAuthority = new DigiRakuUI.WindowSelectAuthority(connectionString, userInfo, true);
				}
				else
				{
					if (string.IsNullOrEmpty(userInfo_Admin.PassWord) == true)
					{
						winSelectAuthority = new DigiRakuUI.WindowSelectAuthority(connectionString, userInfo, false);
					}
					else
					{
						winSelectAuthority = new DigiRakuUI.WindowSelectAuthority(connectionString, userInfo, userInfo_Admin.PassWord);
					}
				}

				winSelectAuthority.Owner = parentWindow;
				bool? result = winSelectAuthority.ShowDialog();

				if (result != true)
				{
					break;
				}

				// The override flag comes from each confirmed selection and keeps the value from
				// the last one made.
				overrideAdminInfo = winSelectAuthority.OverrideAdminInfo;
				OnlineOrOffline = "";

				// 採点者／管理者
				switch (winSelectAuthority.SelectedAuthority)
				{
					case DigiRakuUI.WindowSelectAuthority.Authority.Admin:
						// 管理者メニュー
						return new DigiRakuCore.UserAuthority(true, 0, "");
					case DigiRakuUI.WindowSelectAuthority.Authority.Scorer:
						// 採点者
						// 採点者を指定
						DigiRakuUI.WindowSelectScorer winSelectScorer = new DigiRakuUI.WindowSelectScorer(connectionString, scorerInfoDt);
						winSelectScorer.Owner = parentWindow;
						result = winSelectScorer.ShowDialog();
						// A scorer is accepted only when the list is confirmed with a row
						// selected, and that row's SCORERINFOID and DATAFOLDERUSERNAME form the
						// authority.
						if (result == true && winSelectScorer.selectedRow != null)
						{
							// 採点モード
							return new DigiRakuCore.UserAuthority(false, Convert.ToInt64(winSelectScorer.selectedRow["SCORERINFOID"]), winSelectScorer.selectedRow["DATAFOLDERUSERNAME"].ToString());
						}
						break;
				}
			}

			// Reached only when the selection window was closed without confirming; the window
			// itself reports whether the user asked to change folders.
			changeDirectory = winSelectAuthority.ChangeDirectory;
			return null;
		}

		/// <summary>
		/// サポートサイトへのリンクを設定します。
		/// </summary>
		public void SetupQASiteLink(ApplicationConfig applicationConfig)
		{
			// サポートサイトへのリンク
			string url = applicationConfig.GetConfigValue("QASiteURL", ""); 
			((MarkKun3.MainWindow)owner).tblQA.Visibility = Visibility.Visible;
			((MarkKun3.MainWindow)owner).hLinkQA.NavigateUri = new Uri(url);
			((MarkKun3.MainWindow)owner).hLinkQA.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.hLinkQA_RequestNavigate);
			((MarkKun3.MainWindow)owner).tblQADisplay.Text = "サポートサイトはこちら";
		}

		/// <summary>
		/// Opens the support site only when a HEAD request to the same URL succeeds. Any exception
		/// is logged under the Log subfolder of the configured save folder, or of the desktop when
		/// that folder is unset or missing, and is then shown in an error window.
		/// </summary>
		private void hLinkQA_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				if (DigitalScoringMainWindowModel.IsInternetConnected(e.Uri.ToString()))
				{
					System.Diagnostics.Process.Start(e.Uri.ToString());
				}
				else
				{
					System.Windows.MessageBox.Show("サポートサイトの表示にはインターネット接続が必要です。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);

				}
			}
			catch (Exception exception)
			{
				// 出力先の取得
				string logPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

				if (logPath == null || Directory.Exists(logPath) == false)
				{
					// 使用されていない場合は、デスクトップ
					logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				logPath = Path.Combine(logPath, "Log");

				// ログへの記録
				OutputException.OutputExceptionFile(exception, logPath, true);

				// 画面へのメッセージの表示
				Core.Forms.ErrorMessageWindow.Show(owner, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "サポートサイトの表示に失敗しました。", exception.ToString());

			}
		}

		/// <summary>
		/// Sends a HEAD request to the given URL and treats any response as connected. Any
		/// exception, including an HTTP error status or a malformed URL, yields false, and a
		/// response that was obtained is closed in finally.
		/// </summary>
		public static bool IsInternetConnected(string targetUrl)
		{
			System.Net.HttpWebRequest webRequest = null;
			System.Net.HttpWebResponse webResponse = null;

			try
			{
				webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(targetUrl);
				webRequest.Method = System.Net.WebRequestMethods.Http.Head;
				webResponse = (System.Net.HttpWebResponse)webRequest.GetResponse();
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (webResponse != null)
				{
					webResponse.Close();
				}
			}
		}

		/// <summary>
		/// Shared session mode: SelectAuthority sets it to "オフライン" for offline distributed scoring
		/// and to an empty string on its other accepting paths.
		/// </summary>
		public static string OnlineOrOffline = "";
		/// <summary>
		/// Shared flag read by SetMainWindowMenuItem to disable the save-folder menu item; this
		/// class reads it but never assigns it.
		/// </summary>
		public static bool isScreenChanged = false;
	}
}
