/*
 * Gives the confirmation screens one object through which they read, correct and save scanned
 * sheet data. Nearly every public method passes its arguments straight to the correctingManager
 * field and returns what it returns. The public constructor creates a general CorrectingManager.
 * The protected constructor leaves the field unset, so a derived class must assign its own manager
 * before any other member is used. A few members add logic of their own: the dialog flow for
 * exporting free-entry area images, converting row values by each column's read type, scoring
 * through the scoring manager types, and the list of no-mark areas the user has already checked,
 * which is kept on the manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerBL;
using CommonConfirmerBL.CustomReport;
using Core;
using static Core.BaseDAO;
using Core.Forms;
using Definition;
using static Definition.Enums;

namespace CommonConfirmerIF
{
    public class CommonConfirmerIF
    {
        /// <summary>
        /// The shared state behind every method here. It is set by the public constructor, or by a
        /// derived class's constructor when the protected one is used. Every forwarding method
        /// dereferences it.
        /// </summary>
        protected CorrectingManager correctingManager;

        /// <summary>
        /// 使用シートタイプ
        /// </summary>
        public IEnumerable<string> useSheetTypes => correctingManager.useSheetTypes;

        /// <summary>
        /// Backing field for NowAutoSaving. Nothing in this class reads it, so its meaning is set
        /// entirely by the callers that toggle it.
        /// </summary>
        private bool _nowAutoSaving = false;

        /// <summary>
        /// Builds the general manager from the save directory, the scanned data, the sheet
        /// definitions and the sheet types in use. useSheetTypes reads its value back from this
        /// manager.
        /// </summary>
        public CommonConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes)
        {
            this.correctingManager = new CorrectingManager(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes);
        }

        /// <summary>
        /// Used by derived classes such as KintaiConfirmerIF, which put a specialised manager into
        /// correctingManager themselves.
        /// </summary>
        protected CommonConfirmerIF()
        {
        }

        /// <summary>
        /// グリッド表示用のDataTableを取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetGrid()
        {
            return correctingManager.GetDisplayScannedDataTable();
        }

        /// <summary>
        /// セルの色を取得
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnDisplayName"></param>
        /// <returns></returns>
        public System.Drawing.Color GetCellColor(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            return correctingManager.GetCellColor(sourceTable, sheetOrderNumber, columnDisplayName);
        }

        /// <summary>
        /// 誤読文字のcountテーブルを取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetErrorCountTable()
        {
            return correctingManager.GetErrorCountTable();
        }

        /// <summary>
        /// 未確認誤読文字の合計数を取得
        /// </summary>
        /// <returns></returns>
        public int GetTotalErrorCount()
        {
            return correctingManager.GetTotalErrorCount();
        }

        /// <summary>
        /// スキャンデータファイルに通常修正情報を反映し保存する
        /// </summary>
        public void UpdateScannedData()
        {
            correctingManager.UpdateScannedData();
        }

        /// <summary>
        /// シート数の修正内容をスキャンデータに反映し保存する(ユーザ編集済みの場合のみ処理に入る)
        /// </summary>
        public void UpdateSheetCount()
        {
            correctingManager.UpdateSheetCount();
        }

        /// <summary>
        /// スキャン状況情報(シート枚数、読取日付、スキャナID、読取枚数)のテーブルを取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetScannedDataInfo()
        {
            return correctingManager.GetScannedDataInfo();
        }

        /// <summary>
        /// no mark 画像情報を取得する（サムネイル表示用)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PicturePanelItemBase> GetNoMarkImages(bool checkCheckedError, DataTable errorPatternTable, EventHandler pictureBoxDoubleClickEvent, readSheettype readSheetType)
        {
            // The double-click handler is passed through so that the thumbnail items built by the
            // manager already carry it. readSheetType selects which sheets' images are gathered.
            return correctingManager.GetNoMarkImages(checkCheckedError, errorPatternTable, pictureBoxDoubleClickEvent,readSheetType);
        }

        /// <summary>
        /// ピクチャーボックスの位置からNOマーク画像管理用の配列からのインデックスを取得する
        /// </summary>
        /// <returns></returns>
        public void GetIndexFromImageForNoMark(PictureBox picBox, out int sheetOrderNumber, out string columnName)
        {
            // Both out values come from the manager, which maps the clicked thumbnail back to its
            // sheet order number and column.
            correctingManager.GetIndexFromImageForNoMark(picBox, out sheetOrderNumber, out columnName);
        }

        /// <summary>
        /// ScannedDataEntityを取得する。他のクラスが電子化システム関係のDLLを参照しなくても使用できるようにこのメソッドを作成。
        /// </summary>
        /// <returns></returns>
        public ScannedDataEntity GetScannedDataEntity()
        {
            return correctingManager.GetScannedDataEntity();
        }

        /// <summary>
        /// SheetInfoEntityを取得する。他のクラスが電子化システム関係のDLLを参照しなくても使用できるようにこのメソッドを作成。
        /// </summary>
        /// <returns></returns>
        public SheetInfoEntity GetSheetInfoEntity()
        {
            return correctingManager.GetSheetInfoEntity();
        }

        /// <summary>
        /// シート枚数の指定値のシートを取り扱い対象外にする
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        public void LogicalDelete(int sheetOrderNumber)
        {
            correctingManager.LogicalDelete(sheetOrderNumber);
        }

        /// <summary>
        /// シート枚数の指定値のシートの画像ファイル一覧を取得
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        /// <returns></returns>
        public DataRow[] GetImageFiles(int sheetOrderNumber)
        {
            return correctingManager.GetImageFiles(sheetOrderNumber);
        }

        /// <summary>
        /// シート枚数の指定値のシートの画像ファイルパスを取得
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="currentSaveFileDirectory"></param>
        /// <returns></returns>
        public string GetSheetImageFilePath(DataRow imageFile, string currentSaveFileDirectory)
        {
            return correctingManager.GetSheetImageFilePath(imageFile, currentSaveFileDirectory);
        }

        /// <summary>
        /// 総シート数を取得
        /// </summary>
        /// <returns></returns>
        public int GetSheetCount()
        {
            return correctingManager.GetSheetCount();
        }

        /// <summary>
        /// シート枚数の指定値のカラムのエラー種別と判定カテゴリを取得
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        /// <returns></returns>
        public MarkErrorSetting GetCellError(int sheetOrderNumber, string columnDisplayName)
        {
            return correctingManager.GetCellError(sheetOrderNumber, columnDisplayName);
        }

        /// <summary>
        ///  指定行のKey項目一致行のシート枚数を配列で取得
        /// </summary>
        /// <param name="displayTable"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <returns>一致した行のシート枚数の配列</returns>
        public int[] GetDuplicationRowSheetOrderNumber(DataTable displayTable, int sheetOrderNumber)
        {
            return correctingManager.GetDuplicationRowSheetOrderNumber(displayTable, sheetOrderNumber);
        }

        /// <summary>
        ///  指定シートのカラムのセル値を変更する
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="sourceTable">参照元テーブル</param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnDisplayName"></param>
        public void ChangeCellValue(string newValue, DataTable sourceTable, int sheetOrderNumber, string columnDisplayName, string newDisplayValue)
        {
            // sourceTable is the displayed table that holds the cell. newValue and newDisplayValue
            // are both passed on, so the stored value and the shown text can differ.
            correctingManager.ChangeCellValue(newValue, sourceTable, sheetOrderNumber, columnDisplayName, newDisplayValue);
        }

        /// <summary>
        /// Returns the question score only when the manager's runtime type is exactly
        /// CorrectingManagerForScoring or CorrectingManagerForScoring_GCR. Any other manager gives
        /// 0, including a class derived from either of them, because GetType() is compared for
        /// equality rather than tested with "is". For example, an instance built by the public
        /// constructor holds a plain CorrectingManager, so the result is 0.
        /// </summary>
        public decimal getScore(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            decimal score = 0;
            if(correctingManager.GetType()== typeof(CorrectingManagerForScoring))
            {
                CorrectingManagerForScoring sManager = (CorrectingManagerForScoring)correctingManager;
                score = sManager.getQuestonScore(sourceTable, sheetOrderNumber, columnDisplayName);
            }
            // The two checks are separate ifs, but they compare against different exact types, so
            // at most one branch runs.
            if (correctingManager.GetType() == typeof(CorrectingManagerForScoring_GCR))
            {
                CorrectingManagerForScoring_GCR sManager = (CorrectingManagerForScoring_GCR)correctingManager;
                score = sManager.getQuestonScore(sourceTable, sheetOrderNumber, columnDisplayName);
            }

            return score;
        }
        /// <summary>
        /// Same type dispatch as the overload above. markValueList is passed on so the scoring
        /// manager can score against those mark values; any other manager type still gives 0.
        /// </summary>
        public decimal getScore(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName,List<string> markValueList)
        {
            decimal score = 0;
            if (correctingManager.GetType() == typeof(CorrectingManagerForScoring))
            {
                CorrectingManagerForScoring sManager = (CorrectingManagerForScoring)correctingManager;
                score = sManager.getQuestonScore(sourceTable, sheetOrderNumber, columnDisplayName,markValueList);
            }       
            if (correctingManager.GetType() == typeof(CorrectingManagerForScoring_GCR))
            {
                CorrectingManagerForScoring_GCR sManager = (CorrectingManagerForScoring_GCR)correctingManager;
                score = sManager.getQuestonScore(sourceTable, sheetOrderNumber, columnDisplayName, markValueList);
            }

                return score;
        }

        /// <summary>
        /// 指定項目の確認済フラグを1：確認済にし、誤読状態を解除する
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnDisplayName"></param>
        public void ChangeToConfirmed(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            correctingManager.ChangeToConfirmed(sourceTable, sheetOrderNumber, columnDisplayName);
        }

        /// <summary>
        /// 誤読判定を行う
        /// </summary>
        /// <returns></returns>
        public Tuple<int, string>[] GetMarkErrors(bool checkCheckedError, DataTable errorPatternTable, ErrorJudgeType judgeErrorType = ErrorJudgeType.allError)
        {
            // If no judge type is given, allError is used, so every kind of misread is judged.
            // Each result pairs a number with a column name.
            return correctingManager.GetMarkErrors(checkCheckedError, errorPatternTable,judgeErrorType);
        }

        public DataTable checkAttendanceAndRemoveRow(ScannedDataEntity scannedDataEntity, DataTable displayDatatable, SheetInfoEntity sheetInfoEntity, attendanceSetting target, XControler xControlerAttendanceSetting)
        {
            return correctingManager.checkAttendanceAndRemoveRow(scannedDataEntity, displayDatatable, target, xControlerAttendanceSetting);
        }

        public Tuple<long, ErrorJudgeType>[] GetMarkErrorJudgeType(long markErrorType)
        {
            return correctingManager.GetMarkErrorJudgeType(markErrorType);
        }

        /// <summary>
        /// 指定したグループIDに存在する記入欄の数を取得する
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public int GetMarkAreaCountInGroup(int groupID)
        {
            return correctingManager.GetMarkAreaCountInGroup(groupID);
        }

        /// <summary>
        /// 引数で受け取った表示用スキャンデータテーブルから判定エラーのKeyを作り、回答情報に反映する
        /// </summary>
        /// <param name="displayScannedDataTable"></param>
        public void ReCreateMarkErrorTable(DataTable displayScannedDataTable)
        {
            // Rebuilds the manager's misread keys from the table as it is displayed now, so call
            // it after the displayed rows have changed.
            correctingManager.ReCreateMarkErrorTable(displayScannedDataTable);
        }

        /// <summary>
        /// 引数で受け取った行のKey項目から各カラムの正規化後の値を持った名称のシート番号を検索する
        /// </summary>
        /// <param name="targetRow"></param>
        public void UpdateKeyValue(ref DataRow targetRow)
        {
            // ref is passed through to the manager, which may replace the row the caller's
            // variable refers to.
            correctingManager.UpdateKeyValue(ref targetRow);
        }

        /// <summary>
        /// 一致しなかった場合の枚数設定確認を削除する
        /// </summary>
        /// <param name="dataRow"></param>
        public void RemoveQuestionMarkFromNumber(DataRow dataRow, long sheetOrderNumber)
        {
            correctingManager.RemoveQuestionMarkFromNumber(dataRow, sheetOrderNumber);
        }

        public string GetMarkErrorName(long markErrorNumber)
        {
            return correctingManager.GetMarkErrorName(markErrorNumber);
        }

        #region 記述欄切り出し

        /// <summary>
        /// 記述欄切り出し画像出力
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="ownerForm"></param>
        public void OutputFreePartImage(DataTable sourceTable, IWin32Window ownerForm)
        {
            //記述欄データ確認
            if (correctingManager.ExistFreePart())
            {
                //設定ファイルから出力先フォルダパスを入れる
                string outputPath = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");

                //出力先フォルダが存在しない場合デスクトップにしておく
                if (!Directory.Exists(outputPath))
                {
                    // Used when the saved folder setting does not name an existing directory, so
                    // the dialog always opens on a real location.
                    outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                //フォルダ指定ダイアログを表示して出力先フォルダを取得する
                FolderBrowserDialog fbDialog = new FolderBrowserDialog();
                fbDialog.Description = "出力先のフォルダを指定してください";
                fbDialog.SelectedPath = outputPath;

                if (fbDialog.ShowDialog() == DialogResult.OK)
                {
                    // The chosen folder is saved to user config straight away. It is therefore
                    // remembered for next time even if the write check or the Word check below
                    // cancels this export.
                    outputPath = fbDialog.SelectedPath;

                    //指定したフォルダパスを設定ファイルに書き出す
                    ConfigControler.SetUserConfigValue("OutputDirectoryPath", outputPath);

                    //出力可能かチェック(出力ファイルが開かれてないか)
                    if (!correctingManager.CheckOutputableFreePartImage(outputPath))
                    {
                        // The manager's check failed for the chosen folder, which the message
                        // treats as output files being held open. Nothing is written.
                        MessageBox.Show("ファイルが開かれている可能性があります。" + "\r\n" + "既に開かれている場合、正常に保存ができません。" + "\r\n" + "出力をキャンセルします。",
                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        //wordが起動できるか
                        bool canProcessWord = true;
                        // A WordDealer is created only to test whether Word can start and is
                        // disposed at once. The real output goes through the manager below.
                        using (WordDealer worDealer = new WordDealer())
                        {
                            canProcessWord = worDealer.StartableWordProcess;
                        }
                        if (!canProcessWord)
                        {
                            MessageBox.Show("Micosoft® Word®を起動する事ができません。"
                                            + Environment.NewLine + "記述欄切り出しをキャンセルします。",
                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // The manager writes the images for the rows of sourceTable into
                            // outputPath. The completion form then offers to open that folder.
                            correctingManager.OutputFreePartImage(sourceTable, outputPath, ownerForm);

                            OutputCompleteForm.Show("出力が完了しました\n\nフォルダを開きますか？", "記述欄切り出し", outputPath);
                        }
                    }
                }
            }
            else
            {
                // Shown when the manager reports no free-entry area. No dialog or config change
                // happens in this case.
                MessageBox.Show("選択中のシートに記述欄が存在しません。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 記述欄データ確認
        /// </summary>
        /// <returns></returns>
        public bool ExistFreePart()
        {
            return correctingManager.ExistFreePart();
        }

        #endregion

        #region [セル値を出力用に変換する]
        /// <summary>
        /// Puts each value of row back into the form used for output, one column at a time. For
        /// each column it finds the scanned data cell for this sheet, follows the cell's groupID to
        /// its group, and reads the readType of the group's first mark category. A converter chosen
        /// for that read type then rewrites the value. Columns with no matching cell, group or
        /// category are left unchanged.
        /// </summary>
        public void CellValueConvert(ref DataRow row, int sheetOrderNumber)
        {
            //正規化前に戻しておく
            // 読み取り種別を取得する
            ScannedDataEntity scannedDataEntity = this.correctingManager.GetScannedDataEntity();

            foreach (DataColumn col in row.Table.Columns)
            {
                // Columns are matched to scanned cells by ColumnName, so columns that exist only
                // in the display table return no cell and are skipped.
                DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, col.ColumnName);
                if (scannedDataCell != null)
                {
                    DataRow groupExp = scannedDataEntity.GetGroup(Convert.ToInt32(scannedDataCell.Field<object>("groupID")));
                    if (groupExp != null)
                    {
                        // A group may have several mark categories; only the first one's readType
                        // decides the conversion.
                        DataRow category = scannedDataEntity.GetMarkCategory(Convert.ToInt32(groupExp.Field<object>("groupID"))).FirstOrDefault();

                        if (category != null)
                        {
                            ReadType readType =(ReadType)Convert.ToInt32(category.Field<object>("readType"));
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            // The current value is converted from its string form and written back
                            // into the same row, so the caller's row is changed in place.
                            row[col] = cellValueConverter.CellValueConvert(row[col].ToString());
                        }
                    }
                }
            }
        }

        #endregion

        #region [自由記述が存在するシートか]
        /// <summary>
        /// Reports whether the sheet has a free-comment area, using the manager's own check.
        /// </summary>
        public bool ExistFreeComment()
        {
            return correctingManager.ExistFreeComment();
        }
        #endregion

        #region [誤読還元]
        /// <summary>
        /// The list lives on the manager and is created on first add. A null list means nothing has
        /// been recorded yet, so there is nothing to clear.
        /// </summary>
        public void Clear_UserCheckedNomarkAreas()
        {
            if (this.correctingManager.UserCheckedNomarkAreas == null)
            {
                return;
            }

            this.correctingManager.UserCheckedNomarkAreas.Clear();
        }

        /// <summary>
        /// Creates the list on first use. The same sheet and column pair is not checked for before
        /// adding, so it can be stored more than once; CheckContains_UserCheckedNomarkAreas still
        /// answers correctly in that case.
        /// </summary>
        public void Add_UserCheckedNomarkAreas(int sheetOrderNumber,string columnName)
        {
            if(this.correctingManager.UserCheckedNomarkAreas == null )
            {
                this.correctingManager.UserCheckedNomarkAreas = new List<Tuple<int, string>>();
                this.correctingManager.UserCheckedNomarkAreas.Add(new Tuple<int, string>(sheetOrderNumber, columnName));
            }
            else
            {
                this.correctingManager.UserCheckedNomarkAreas.Add(new Tuple<int, string>(sheetOrderNumber, columnName));
            }
        }

        /// <summary>
        /// A linear search that needs both the sheet order number and the column name to match
        /// exactly, with ordinal string equality. It returns false while the list has never been
        /// created.
        /// </summary>
        public bool CheckContains_UserCheckedNomarkAreas(int sheetOrderNumber,string columnName)
        {
            if(this.correctingManager.UserCheckedNomarkAreas == null)
            {
                return false;
            }
            Tuple<int, string> checkedArea = this.correctingManager.UserCheckedNomarkAreas.FirstOrDefault(area => area.Item1 == sheetOrderNumber && area.Item2 == columnName);
            return checkedArea != null;
            
        }
        #endregion

        /// <summary>
        /// A plain get/set over _nowAutoSaving with no side effects. Callers use it as a shared
        /// flag while an automatic save is running.
        /// </summary>
        public bool NowAutoSaving
        {
            get { return _nowAutoSaving; }
            set { _nowAutoSaving = value; }
        }
        #region [合焦点方式のグループ設定情報の出力を行う]
        /// <summary>
        /// Returns the group setting table as the manager builds it, for output of the focal-point
        /// style group settings.
        /// </summary>
        public DataTable GetGroupSetting()
        {
            return this.correctingManager.GetGroupSetting();
        }
        #endregion
    }
}
