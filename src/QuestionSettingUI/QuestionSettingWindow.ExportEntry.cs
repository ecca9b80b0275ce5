/*
 * Exports the correct-answer and scoring settings to a .zisp file and converts imported scoring
 * data into the window's question-setting tables. The export handler validates the entity and,
 * after the user confirms, clears the old scorer settings. It then asks for a target file, runs
 * AnswerScoringExportWorker under a loading ring, and saves the question setting only once a file
 * exists. If that save fails, the new file is deleted, and the TEMP exp_* working folder is
 * cleaned up whatever the outcome. The helper methods read sheet, page and image data for the
 * sheet selected by the sheetType field. setAnswerScoringInfo builds fresh tables with new IDs and
 * hands them to setInportData, and refreshDisp rebinds every control to the updated entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Linq;
using System.IO;
using CommonXDAO;
using Core;
using Definition;
using Definition.QuestionSetting;
using QuestionSettingIF;
using static Definition.Enums;
using DigiRakuIF;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Windows.Controls.Primitives;

namespace QuestionSettingUI
{
	/// <summary>
	/// 設問設定Windowのxaml.cs
	/// </summary>
	public partial class QuestionSettingWindow : Window
	{
        #region エクスポートボタン押下

        /// <summary>
        /// エクスポートボタン押下時イベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void MenuItemExportEntry_Click(object sender, RoutedEventArgs e)
		{
            #region 正解配点情報を登録してエクスポート

            // Validation runs before any database change or dialog, so an entity that cannot be
            // registered ends the handler with nothing deleted or written.
            if (!QuestionSettingManager.CheckRegisterableEntity(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity))
			{
				return;
			}

            // The DAO is disposed as soon as the confirmation step ends, so no scorer connection
            // stays open while the save dialog and the export run.
            using (var scorerDAO = new ScorerDAO(connectionString))
            {
                // Only when a pre-change scorer setting exists for parentId does the user have to
                // choose; otherwise the export goes ahead with no prompt.
                if (scorerDAO.CheckPreScorerSetting(parentId)) 
                {
                    // 採点設定テーブルに変更前採点設定情報が存在した場合

                    // メッセージを規定してダイアログを表示（継続可否確認メッセージ）
                    DialogResult result = System.Windows.Forms.MessageBox.Show("正解配点が変更されています。\r\n採点者設定を削除してもよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    // With YesNo buttons only Yes or No can come back: Yes deletes and falls
                    // through to the export, No leaves before any file is touched.
                    switch (result)
                    {
                        // 「はい」
                        case System.Windows.Forms.DialogResult.Yes:
                            // 採点者情報削除
                            scorerDAO.DeletePreScorerTableDataUnitID(parentId);
                            // The deletion takes effect at once, before the save dialog, so
                            // cancelling the dialog afterwards still leaves the scorer data
                            // deleted.
                            break;
                        // 「いいえ」
                        case System.Windows.Forms.DialogResult.No:
                            // 処理を抜ける
                            return;
                    }
                }
            }

            // This holds the export's TEMP\exp_* working folder. The finally block uses it to clean
            // up, and it stays "" when the dialog is cancelled.
            string sTempFolder = "";

			// The try covers the dialog, the export and the save, so any exception among them is
			// logged and shown, and the finally block cleans TEMP in every case.
			try
			{
				// 正解配点情報エクスポートダイアログを表示し、出力する場所とファイル名を取得
				string sFileName = "";
				// ShowDialog returns a nullable bool, so the check below compares against true and
				// treats both false and null as cancel.
				bool? result = false;
				// A saved output folder is used only if it is non-empty and still exists;
				// otherwise the dialog opens in My Documents.
				string sSaveDirectoryPath = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
				if (sSaveDirectoryPath == null || sSaveDirectoryPath.Length == 0 || Directory.Exists(sSaveDirectoryPath) == false)
				{
					sSaveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				}

				// Both Microsoft.Win32 and System.Windows.Forms are imported, so the WPF-side
				// SaveFileDialog has to be fully qualified.
				Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
				// String型の初期ファイル名
				sfd.FileName = "正解配点情報_" + DataunitEntity.GetDataunitName(parentId, connectionString, Core.BaseDAO.DBType.SQLite) + ".zisp";
				// Square brackets in the data unit name become parentheses, e.g. "正解配点情報_[A]"
				// turns into "正解配点情報_(A)" before the extension.
				sfd.FileName = sfd.FileName.Replace("[", "(");
				sfd.FileName = sfd.FileName.Replace("]", ")");

				// 初期表示するディレクトリ
				sfd.InitialDirectory = sSaveDirectoryPath;

				//ファイルの種類を設定
				sfd.Filter = "エクスポートファイル(*.zisp)|*.zisp";

				//[ファイルの種類]ボックスの最初を選択状態とする
				sfd.FilterIndex = 0;

				//タイトルを設定する
				sfd.Title = "名前を付けて保存";

				//ダイアログを閉じた後にカレントディレクトリを復元する
				sfd.RestoreDirectory = true;
				// If the user types a name with no extension, the dialog appends .zisp from the
				// filter.
				sfd.AddExtension = true;

				// On cancel nothing below runs, so sTempFolder and sFileName both stay "" and only
				// the TEMP cleanup in finally is done.
				result = sfd.ShowDialog();
				if (result == true)
				{
					// ウインドウレスのローディング中リングコントロールを呼出す

					// 正解配点情報(.info)と正解シート画像を一時フォルダに出力し、選択されたファイルへ圧縮する
					// (インポートして登録が読む形式)。処理本体は AnswerScoringExportWorker.Export。
					AnswerScoringExportWorker exportWorker = new AnswerScoringExportWorker { source = new AnswerScoringExportSource { window = this }, sfd = sfd };
					// The worker reaches this window through its source object and takes the
					// target path from sfd. FormLoadingRing runs exportWorker.Export, and the
					// worker reports the written file through sFileName.
					using (FormLoadingRing ring = new FormLoadingRing(exportWorker.Export, null))
					{
						// This blocks until the export delegate finishes; the ring is shown while
						// it runs. The worker's TEMP\exp_* folder is removed in finally below.
						try
						{
							ring.ShowDialog();
						}
						finally
						{
							// Reading the folder in the inner finally captures it even if the
							// export throws, so the outer finally can still delete it; ?? keeps
							// the value non-null.
							sTempFolder = exportWorker.source.sTempFolder ?? "";
						}
					}
					// A null or empty name means the worker produced no file, so no save and no
					// completion window follow.
					sFileName = exportWorker.sFileName ?? "";

                    if (sFileName != "")
                    {
                        // The question setting is registered only after the file has been written.
                        // If saveQuestionSetting returns false the new file is removed, so no
                        // export is left behind for settings that were not saved.
                        if (!saveQuestionSetting(false))
                        {
                            // 保存に失敗した場合、エクスポートファイルを削除
                            System.IO.File.Delete(Path.Combine(sFileName));
                        }
                        else
                        {
                            // 入力事項未修正の正解配点编集メインから正解配点を登録してエクスポートすると、登録しましたが編集を行っていないのに閉める時保存を確認するメッセを表示する
                            // 保存が成功した場合、設問設定が未修正です。
                            isEdited = false;
                            
                            // エクスポート完了ウインドウを表示
                            Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", "正解配点", System.IO.Path.GetDirectoryName(sFileName), this, sFileName);
                        }
                    }
                }
            }
			catch (Exception ex)
			{
				// The log goes to RootSaveDirectoryPath\Log, or to Desktop\Log when that setting
				// is null, empty or missing, because Directory.Exists("") is false.
				string sLogFolderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (sLogFolderPath == null || Directory.Exists(sLogFolderPath) == false)
				{
					sLogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				sLogFolderPath = System.IO.Path.Combine(sLogFolderPath, "Log");
				OutputException.OutputExceptionFile(ex, sLogFolderPath, true);

				// ex.ToString() passes the full type, message and stack trace to the error window
				// as detail text.
				Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "正解配点情報の登録してエクスポートに失敗しました。", ex.ToString());
			}
			finally
			{
				// Cleanup has its own try so that an error while deleting temp files is only
				// logged; it never replaces an earlier exception or reaches the user.
				try
				{
					// The working folders live under RootSaveDirectoryPath\TEMP, the same root the
					// export worker writes to.
					string sRootSaveDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "TEMP");

					// This runs even after a cancel, in which case sTempFolder is the "" set
					// above.
					deleteTmpSubFolder(sRootSaveDirectoryPath, sTempFolder, "exp_*");
				}
				catch (Exception ex)
				{
					// Same Log-folder fallback as the outer catch, but no message window is shown
					// for a cleanup failure.
					string sExpLogFolderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
					if (sExpLogFolderPath == null || Directory.Exists(sExpLogFolderPath) == false)
					{
						sExpLogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					}
					sExpLogFolderPath = System.IO.Path.Combine(sExpLogFolderPath, "Log");

					OutputException.OutputExceptionFile(ex, sExpLogFolderPath, true);
				}
			}

			#endregion
		}

        #endregion

        #region ユーティリティ

        /// <summary>
        /// ページ情報のシートページIDを取得する
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <returns>シートページID</returns>
        private int getSheetPageID(int pageNumber)
        {
            // 0 is the result when no page matches, so callers must read 0 as not found.
            int sheetpageid = 0;
            // The sheet comes from the window's sheetType field, not from a parameter. Its long ID
            // is narrowed to int for the page lookup.
            DataRow row = sheetInfoEntity.GetSheet(sheetType);

            long sheetId = (long)row["ID"];
            DataRow[] pageRows = sheetInfoEntity.GetSheetPages((int)sheetId);

            foreach (DataRow sheetPageRow in pageRows)
            {
                if (sheetPageRow != null)
                {
                    // The stored pageNumber is a long and is compared with the int argument after
                    // widening; the first matching row wins because of the break.
                    if ((long)sheetPageRow["pageNumber"] == pageNumber)
                    {
                        // The boxed value must be unboxed as long before it can be narrowed to
                        // int; casting the object straight to int would throw.
                        sheetpageid = (int)(long)sheetPageRow["ID"];
                        break;
                    }
                }
            }

            return sheetpageid;
        }

        /// <summary>
        /// シートページ数を取得する
        /// </summary>
        /// <returns>シートページ数</returns>
        public long getSheetPageCount()
        {
            // Uses the same sheet lookup as getSheetPageID and returns the number of page rows,
            // widened from int to long.
            DataRow row = sheetInfoEntity.GetSheet(sheetType);
            DataRow[] pageRows = sheetInfoEntity.GetSheetPages((int)(long)row["ID"]);

            return pageRows.Length;
        }

        /// <summary>
        /// シートが自由様式かどうかを取得する
        /// </summary>
        /// <param name="sheetID">シートID</param>
        /// <returns>自由様式フラグ</returns>
        public bool getFreeFormat(long sheetID)
        {
            // Only the first option value counts, and only the exact text "TRUE" gives true.
            // "true", any other value or an empty array all give false.
            string[] value = sheetInfoEntity.GetOptionValue(Enums.Attribute.Sheet, (int)sheetID, "freeFormat");
            if (value.Length != 0)
            {
                if (value[0] == "TRUE")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 正答データページに対する、サムネイルのファイル名を取得する
        /// </summary>
        /// <param name="sheetPageNumber">シートページ番号</param>
        /// <returns>ファイルパス(File Not Found時、""を返却）</returns>
        private string getImageSourceFilePathToTargetSheetPageNumber(long sheetPageNumber)
        {
			// Scanned data is loaded for the parentId data unit, and the page number below is the
			// only criterion used to pick a row.
			long key = parentId;

            //親ブロックであればブロックIDを使用して読取データを取得する
            ScannedDataEntity childScannedEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, key, Core.BaseDAO.DBType.SQLite, true, false, false);
            // Only rows read with no error are used. The loop does not break, so when several rows
            // match the page, the last one decides the path.
            var ends = ((ScannedDataEntityUseDataUnit)childScannedEntity).GetCorrectAnswerImageFileNames();

            string imagePath = "";
            foreach (var row in ends)
            {
                if (row != null)
                {
                    if ((int)(long)row["readErrorType"] == (int)ReadErrorType.NoError)
                    {
                        if (sheetPageNumber == (long)row["pageNumber"])
                        {
                            string filename = (string)row["fileName"];

                            //読み取りデータページの抽出
                            System.Data.DataRow scannedDataPageRow = childScannedEntity.GetScannedDataPage(((int)(long)row["scannedDataPageID"]));

                            string shtType = (string)scannedDataPageRow["sheetType"];

							// The path is built as currentSaveDirecrotyPath\Image\fileName, e.g.
							// "p1.png" becomes ...\Image\p1.png. When no row matches, "" is
							// returned.
							imagePath = Path.Combine(Path.Combine(currentSaveDirecrotyPath, "Image"), filename);
                        }
                    }
                }
            }
            return imagePath;
        }

        /// <summary>
        /// シートのタイプを取得する
        /// </summary>
        /// <param name="sheetID">シートID</param>
        /// <param name="bFreeFormat">自由様式フラグ</param>
        /// <returns>シートタイプ（取得失敗は""で返却）</returns>
        private string getSheetType(long sheetID, bool bFreeFormat)
        {
            // The sheet comes from the sheetType field, and the type string is cut only when
            // bFreeFormat is true.
            DataRow sheetrow = sheetInfoEntity.GetSheet(sheetType);
            string shtType = (string)sheetrow["type"];

            // 自由様式だったらtypeを刈り取る
            if (bFreeFormat)
            {
                // For free-format sheets the part from the first '_' onward is dropped, e.g.
                // "X_Y_Z" becomes "X". A type with no '_' stays as it is.
                if (shtType.IndexOf('_') != -1)
                {
                    shtType = shtType.Substring(0, shtType.IndexOf('_'));
                }
            }

            return shtType;
        }

        /// <summary>
        /// 採点設定情報データセットを表示用テーブルに設定する
        /// </summary>
        /// <param name="dsAnswerScoringInfo">解答採点情報</param>
        /// <param name="dicGrader">採点者辞書</param>
        private void setAnswerScoringInfo(DataSet dsAnswerScoringInfo, Dictionary<string, string> dicGrader)
        {
            bool removeGroup = false;
            // The copy is taken before the group column is removed, so groupSettingCopy keeps
            // "グループ設定" while the rest of the method works without it.
            groupSettingCopy = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()].Copy();
            if(dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()].Columns.Contains("グループ設定"))
            {
                removeGroup = true;
                var cols = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()].Columns;
                int removeColIndex = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()].Columns.IndexOf("グループ設定");
                // This changes the caller's imported dataset itself, not a copy.
                dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()].Columns.RemoveAt(removeColIndex);

            }

            Dictionary<string, long> dicCategoryIndex;
            Dictionary<string, List<string>> dicCategory;

            DataTable displayTd;
            DataTable questionTd;
            DataTable categoryTd;
            DataTable categoryItemTd;
            DataTable categoryItemMasterTd;
            DataTable markCategoryTd;
            List<DataTable> scoringCriteriaTdList;

            // このメソッドで表示用テーブルを生成した物は、旧データセットの形式となっている
            // さらに、問い合わせがあった設問情報、設問設定情報、カテゴリ情報のDBに保存する際に新データセットの
            // ケースで使用しているSQLを使用してDBに保存している
            // 対応：取得した旧データセットの情報を新データセットと同じ形式に変換をしておく	
            dicCategoryIndex = new Dictionary<string, long>();
            dicCategory = new Dictionary<string, List<string>>();

            // Clone copies columns only, with no rows. Every table below starts empty, is filled
            // from the import and is passed to setInportData.
            displayTd = questionSettingEntity.DisplayQuestionSettingDt.Clone();
            questionTd = questionSettingEntity.QuestionDt.Clone();
            categoryTd = questionSettingEntity.QuestionCategoryDt.Clone();
            categoryItemTd = questionSettingEntity.QuestionCategoryItemDt.Clone();
            categoryItemMasterTd = questionSettingEntity.QuestionCategoryItemMaster.Clone();
            markCategoryTd = questionSettingEntity.CategoryChoicesDt.Clone();
            scoringCriteriaTdList = new List<DataTable>();

            DataTable kaitou;
            // Without the display table in the import, kaitou stays null and none of the
            // conversion below runs, so the entity keeps its current data.
            if (dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_displayTable()) == true)
            {
                kaitou = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()];
            }
            else
            {
                kaitou = null;
            }

            if (kaitou != null)
            {
                // Existing category columns are dropped from both the live display table and its
                // clone, so the imported categories can be added again without a name clash.
                // Deleted rows are skipped because reading their fields throws.
                foreach (DataRow kaitouRow in questionSettingEntity.QuestionCategoryDt.Rows)
                {
                    if (kaitouRow.RowState == DataRowState.Deleted)
                        continue;

                    if (questionSettingEntity.DisplayQuestionSettingDt.Columns.Contains(kaitouRow.Field<string>("QUESTIONCATEGORYNAME")))
                    {
                        questionSettingEntity.DisplayQuestionSettingDt.Columns.Remove(kaitouRow.Field<string>("QUESTIONCATEGORYNAME"));
                    }

                    if (displayTd.Columns.Contains(kaitouRow.Field<string>("QUESTIONCATEGORYNAME")))
                    {
                        displayTd.Columns.Remove(kaitouRow.Field<string>("QUESTIONCATEGORYNAME"));
                    }
                }

                // The clone copies only the schema. The seven fixed columns are removed so that
                // the columns left are the six core ones plus any category columns.
                DataTable kaitouClone = kaitou.Clone();

                kaitouClone.Columns.Remove("減点");
                kaitouClone.Columns.Remove("X");
                kaitouClone.Columns.Remove("Y");
                kaitouClone.Columns.Remove("高さ");
                kaitouClone.Columns.Remove("幅");
                kaitouClone.Columns.Remove("シート面");
                kaitouClone.Columns.Remove("選択設問設定");

                DataRow kaitouClonewRow = kaitouClone.NewRow();
                // Each column outside the six core ones counts as a category. For example, columns
                // 設問, 正解, 配点, 採点タイプ, 採点者, 選択肢 and 難易度 leave just the 難易度 key in dicCategory.
                for (int i = 0; i < kaitouClone.Columns.Count; i++)
                {
                    kaitouClonewRow[i] = kaitouClone.Columns[i].ToString();
                    if (kaitouClone.Columns[i].ToString() != "正解"
                        && kaitouClone.Columns[i].ToString() != "配点"
                        && kaitouClone.Columns[i].ToString() != "採点タイプ"
                        && kaitouClone.Columns[i].ToString() != "設問"
                        && kaitouClone.Columns[i].ToString() != "採点者"
                        && kaitouClone.Columns[i].ToString() != "選択肢")
                    {
                        dicCategory.Add(kaitouClone.Columns[i].ToString(), new List<string>());
                    }
                }
                kaitouClone.Rows.Add(kaitouClonewRow);

                using (Question questionDAO = new Question(questionSettingEntity.ConnectionString, questionSettingEntity.DbType))
                {
                    // 設問カテゴリ情報を新規設問の作成処理の前に更新処理を行う
                    DataTable newCategory = null;
                    if (dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_QuestionCategory()) == true)
                    {
                        newCategory = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_QuestionCategory()];
                    }
                    else
                    {
                        newCategory = null;
                    }

                    if (newCategory != null)
                    {
                        // New category IDs continue from the database maximum. With a maximum of 5
                        // and two imported categories, they get 6 and 7.
                        long categoryCount = questionDAO.GetMaxIDQUESTIONCATEGORY() + 1;
                        foreach (DataRow catRow in newCategory.Rows)
                        {
                            var newRow = categoryTd.NewRow();
                            newRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = categoryCount;
                            newRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentId;
                            newRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = catRow.Field<string>("QUESTIONCATEGORYNAME");
                            categoryTd.Rows.Add(newRow);

                            // Adding a column that still existed would throw, which is why
                            // matching category columns were removed above.
                            questionSettingEntity.DisplayQuestionSettingDt.Columns.Add(catRow.Field<string>("QUESTIONCATEGORYNAME"));

                            // For a repeated category name only its first ID is kept, though every
                            // occurrence still gets its own row in categoryTd.
                            if (dicCategoryIndex.ContainsKey(catRow.Field<string>("QUESTIONCATEGORYNAME")) == false)
                            {
                                dicCategoryIndex.Add(catRow.Field<string>("QUESTIONCATEGORYNAME"), categoryCount);
                            }
                            categoryCount++;
                        }

                        //カテゴリ列にまったく更新がなされていないのにテーブルをコピーをしているのであやしいので件数が0件の場合は何もしないようにする。
                        if (0 != newCategory.Rows.Count)
                        {
                            // The re-clone gives displayTd the category columns just added. When
                            // no categories were imported, the earlier clone is kept.
                            displayTd = questionSettingEntity.DisplayQuestionSettingDt.Clone();
                        }
                    }

                    // Question IDs run on from the database maximum, one per imported row. The
                    // same IDs are handed out again below, so each question's ID matches across
                    // all the tables.
                    long questionCount = questionDAO.GetMaxIDQUESTION() + 1;
                    using (new ImportScoringTypeConverter())
                    {
                        foreach (DataRow row in kaitou.Rows)
                        {
                            // A missing scoring type is stored as "-1".
                            string scoType = "-1";
                            if (row.Field<string>("採点タイプ") != null)
                            {
                                scoType = row.Field<string>("採点タイプ");
                            }
                            string scorer;
                            // A scorer is copied only when withScorer is set and the scorer column
                            // is visible. Known names are mapped through dicGrader, unknown names
                            // are kept as imported, and otherwise the scorer is "".
                            if (withScorer && displayTd.Columns[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()].ColumnMapping != MappingType.Hidden)
                            {
                                scorer = row.Field<string>("採点者");
                                if (scorer != null && dicGrader.ContainsKey(row.Field<string>("採点者")))
                                {
                                    scorer = dicGrader[row.Field<string>("採点者")];
                                }
                            }
                            else
                            {
                                scorer = "";
                            }

                            DataRow newRow = displayTd.NewRow();
                            newRow["QUESTIONID"] = questionCount;
                            newRow["PARENTID"] = parentId;
                            newRow["設問"] = row.Field<string>("設問");
                            newRow["正解"] = row.Field<string>("正解");
                            newRow["配点"] = row.Field<string>("配点");
                            newRow["減点"] = row.Field<string>("減点");
                            newRow["採点タイプ"] = scoType;
                            newRow["採点者"] = scorer;
                            displayTd.Rows.Add(newRow);

                            DataRow newRow2 = questionTd.NewRow();
                            newRow2["QUESTIONID"] = questionCount;
                            newRow2["PARENTID"] = parentId;
                            newRow2["QUESTIONNAME"] = row.Field<string>("設問");
                            newRow2["CORRECT"] = row.Field<string>("正解");
                            newRow2["SCORE"] = row.Field<string>("配点");
                            newRow2["SCOREDOWN"] = row.Field<string>("減点");
                            newRow2["SCORINGTYPE"] = scoType;
                            questionTd.Rows.Add(newRow2);
                            questionCount++;

                            // Each category value is copied onto the display row, and the distinct
                            // values per category are collected in dicCategory.
                            foreach (string categoryName in dicCategory.Keys)
                            {
                                newRow[categoryName] = row.Field<string>(categoryName);
                                if (dicCategory[categoryName].Contains(row.Field<string>(categoryName)) == false)
                                {
                                    dicCategory[categoryName].Add(row.Field<string>(categoryName));
                                }

                            }
                        }
                    }

                    // Each imported category gets one item row per question, in kaitou row order.
                    // The counter restarts at the same maximum + 1 so that item i points to
                    // question i.
                    foreach (string categoryName in dicCategoryIndex.Keys)
                    {
                        long questionIdcount = questionDAO.GetMaxIDQUESTION() + 1;
                        foreach (DataRow row in kaitou.Rows)
                        {
                            var newRow = categoryItemTd.NewRow();
                            newRow["QUESTIONID"] = questionIdcount;
                            newRow["QUESTIONCATEGORYID"] = dicCategoryIndex[categoryName];
                            newRow["PARENTID"] = parentId;
                            newRow["QUESTIONCATEGORYITEMNAME"] = row.Field<string>(categoryName);

                            categoryItemTd.Rows.Add(newRow);
                            questionIdcount++;
                        }
                    }

                    DataTable categoryItemMaster = null;
                    if (dsAnswerScoringInfo.Tables.Contains("QUESTIONCATEGORYITEMMASTER") == true)
                    {
                        categoryItemMaster = dsAnswerScoringInfo.Tables["QUESTIONCATEGORYITEMMASTER"];
                    }
                    else
                    {
                        categoryItemMaster = null;
                    }

                    if (categoryItemMaster != null)
                    {
                        // Item master IDs also continue from the database maximum. A master row
                        // whose category name was not among the imported categories gets category
                        // ID 0.
                        long categoryItemMasterCount = questionDAO.GetMaxIDQUESTIONCATEGORYITEMMASTER() + 1;
                        foreach (DataRow itemRow in categoryItemMaster.Rows)
                        {
                            long newParentID = 0;

                            if (dicCategoryIndex.ContainsKey(itemRow.Field<string>("QUESTIONCATEGORYNAME")))
                            {
                                newParentID = dicCategoryIndex[itemRow.Field<string>("QUESTIONCATEGORYNAME")];
                            }

                            var newRow = categoryItemMasterTd.NewRow();
                            newRow["QUESTIONCATEGORYITEMMASTERID"] = categoryItemMasterCount;
                            newRow["PARENTID"] = parentId;
                            newRow["QUESTIONCATEGORYID"] = newParentID;

                            newRow["QUESTIONCATEGORYITEMNAME"] = itemRow.Field<string>("QUESTIONCATEGORYITEMNAME");
                            newRow["QUESTIONCATEGORYITEMORDER"] = itemRow.Field<string>("QUESTIONCATEGORYITEMORDER");
                            newRow["QUESTIONCATEGORYNAME"] = itemRow.Field<string>("QUESTIONCATEGORYNAME");
                            categoryItemMasterTd.Rows.Add(newRow);
                            categoryItemMasterCount++;
                        }
                    }

                    // Scoring criteria tables are looked up by row index. A missing table is
                    // skipped, so the list keeps only those that exist, in row order.
                    for (int i = 0; i < kaitou.Rows.Count; i++)
                    {
                        DataTable newCriteria = null;
                        if (dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_ScoringCriteriaTable(i)) == true)
                        {
                            // A copy is taken so that zeroing the IDs below leaves the imported
                            // dataset unchanged.
                            newCriteria = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_ScoringCriteriaTable(i)].Copy();
                        }
                        else
                        {
                            newCriteria = null;
                        }

                        if (newCriteria != null)
                        {
                            foreach (DataRow newCriteriaRow in newCriteria.Rows)
                            {
                                newCriteriaRow[QuestionSettingEntity.GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()] = 0;   // ScoringCriteriaIDを初期化しておく
                            }

                            scoringCriteriaTdList.Add(newCriteria);
                        }
                    }
                }

                // Mark category rows bring over only the category name, the mark group type and
                // the choices columns.
                DataTable markCategory = null;
                if (dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_MarkCategoryTable()) == true)
                {
                    markCategory = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_MarkCategoryTable()];
                }
                else
                {
                    markCategory = null;
                }

                if (markCategory != null)
                {
                    foreach (DataRow markCategoryRow in markCategory.Rows)
                    {
                        var newRow = markCategoryTd.NewRow();
                        newRow["カテゴリ名"] = markCategoryRow.Field<string>("カテゴリ名");
                        newRow["マークグループタイプ"] = markCategoryRow.Field<string>("マークグループタイプ");
                        newRow["選択肢"] = markCategoryRow.Field<string>("選択肢");
                        markCategoryTd.Rows.Add(newRow);
                    }
                }

                // 設問設定情報、設問情報データを更新
                questionSettingEntity.setInportData(displayTd, scoringCriteriaTdList, categoryTd, categoryItemTd, categoryItemMasterTd, markCategoryTd, questionTd);
            }
        }

        /// <summary>
        /// 画面表示の更新を行う
        /// </summary>
        private void refreshDisp()
        {
            // Setting null first forces the grid to rebind even when the same table instance is
            // assigned again.
            this.dataGrid.DataContext = null;
            this.dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            // データグリッドでViewの更新
            this.dataGrid.UpdateLayout();

            // hasUserHandle is false only while the category combo is rebound and deselected,
            // which marks those changes as not made by the user.
            hasUserHandle = false;
            // カテゴリリストの再表示
            this.cmbCategoryGroup.DataContext = null;
            this.cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;

            // Index -1 leaves no category group selected after the rebind.
            this.cmbCategoryGroup.SelectedIndex = -1;
            hasUserHandle = true;

            // カテゴリグループが3個以下の場合はここで更新する
            UpdateCmbCategoryItemDataContext();

            // リストとデータグリッドの表示を更新
            UpdateDataGridCategoryItemScoreList();

            // デリゲートしてメソッドを呼ぶ
            DrawingDataGrid();


            SetAllScoringTypeControl();


            // 開始設問、終了設問のDataContextを更新
            this.cmbStartRange1.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            this.cmbStartRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            // The first start-range combo starts on the first question and its end combo on the
            // last.
            this.cmbStartRange1.SelectedIndex = 0;

            this.cmbEndRange1.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            this.cmbEndRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            // With an empty table, Rows.Count - 1 is -1, which leaves the end combo without a
            // selection.
            this.cmbEndRange1.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;

            this.cmbStartRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            this.cmbStartRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            this.cmbStartRange2.SelectedIndex = 0;

            this.cmbEndRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            this.cmbEndRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            this.cmbEndRange2.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;

            // 採点者設定画面を開いているが、設問設定最終で保存を押下されたら、設問設定のエンティティのポインタの参照先が切り替わってしまうため、その切り替え
            if (ucScorerSetting != null && questionSettingEntity is QuestionSettingEntityWithScorer)
            {
                // The scorer panel gets the current entity again, so it works on the same instance
                // as this window.
                ucScorerSetting.ResetComboBoxQuestion((QuestionSettingEntityWithScorer)questionSettingEntity);
            }

            // 採点内容列の文言をトランスフォーム
            TransformScoreText();
            // 配点の集計
            questionSettingEntity.ResetPointAllocation();
            // The total is recomputed from the current table before it is shown.
            tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();

			// [設問選択]ウィンドウが開かれているならば、配点情報を更新する
			if (ucSelectQuestion != null)
			{
				// The open question-selection window gets the new scores. A non-empty score from
				// it replaces the total just shown, and the window is cleared afterwards.
				ucSelectQuestion.SetScore(questionSettingEntity);

                string changedScoreValue = ucSelectQuestion.getScore();
                if (changedScoreValue != "")
                {
                    tbxSumScore.Text = changedScoreValue;
                }

                ucSelectQuestion.Clear();
            }

			this.SetQuestionNameType();

			// Button states are set only after all data and selections above are in place.
			this.SetButtonEnabled();

			// 最初に設定ボタンを押下しておく
			this.UpdateTimerStart();
		}

        #endregion
    }
}
