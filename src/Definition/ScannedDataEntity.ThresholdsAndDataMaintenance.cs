/*
 * Keeps mark-correction detection thresholds as rows of the in-memory OptionValue table. A parent
 * row (attribute ImageFile, targetID the image order number, optionName "threshold") is linked to
 * child rows (attribute OptionValue, targetID the parent's optionValueID). There is one child per
 * mark unit, keyed by its integer value, and an optional licenseCode child. The same partial class
 * also reads digit counts and table lists through short-lived ScannedDataDAO instances. It removes
 * image files and rows logically or physically, lists sheets whose image count doesn't match their
 * page count, and resolves the allowed maximum digit for a column from either the mark error
 * settings or the dataset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using CommonXDAO;
using Core;
using static Definition.Enums;
using Attribute = Definition.Enums.Attribute;

namespace Definition
{
    /// <summary>
    /// スキャンデータエンティティクラス
    /// </summary>
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        // <summary>
        // Inti用公式修正検知用判定閾値を取得
        // </summary>
        // <param name="imageFileOrderNumbers">
        // 委託ID内のInti列を読込んだイメージのImageFileOrderNumberリスト
        // </param>
        // <returns>Inti用公式修正検知用判定閾値</returns>
        public Dictionary<MarkUnitType,double> GetThreshold(IEnumerable<int> imageFileOrderNumbers, string licenseCode)
        {
            // row1 is any ImageFile-level OptionValue row for one of the given images. row2 is its
            // child whose name is exactly one digit, 0 to 9, and so holds a per-unit threshold.
            // row3 is a sibling child named licenseCode whose value equals licenseCode. Only unit
            // rows whose parent also carries the matching licenseCode child come through. Unit
            // values above 9 would not match the regex and are never read back.
            var stringDic = from row1 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                            where row1.Field<long>("attribute") == (long)Attribute.ImageFile
                            where imageFileOrderNumbers.Contains((int)row1.Field<long>("targetID"))
                            join row2 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                            on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                            where row2.Field<long>("attribute") == (long)Attribute.OptionValue
                            where Regex.IsMatch(row2.Field<string>("optionName"), "^[0-9]$")
                            join row3 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                            on row1.Field<long>("optionValueID") equals row3.Field<long>("targetID")
                            where row3.Field<long>("attribute") == (long)Attribute.OptionValue
                            where row3.Field<string>("optionName") == "licenseCode"
                            where row3.Field<string>("optionValue") == licenseCode
                            select row2;

            // Result is empty when no image has a threshold set for this license code; callers get
            // an empty dictionary rather than null.
            Dictionary<MarkUnitType, double> threshold = new Dictionary<MarkUnitType, double>();

            foreach (var str in stringDic)
            {
                // The child row's name is the unit's integer value as written by SetThreshold, so
                // the cast reverses ((int)markUnit).ToString().
                MarkUnitType markUnit = (MarkUnitType)int.Parse(str.Field<string>("optionName"));
                // Several images can carry the same unit, and the first row met wins. With images
                // 3 and 4 both holding unit 1 (0.5 for image 3, 0.7 for image 4), the result is
                // {1: 0.5} when image 3's parent row comes first in the table.
                if (!threshold.ContainsKey(markUnit))
                {
                    // Parsed with the current culture, matching the ToString("0.0") used when the
                    // value was stored.
                    threshold.Add(markUnit, double.Parse(str.Field<string>("optionValue")));
                }
            }

            return threshold;

        }

        ///<summary>
        ///Inti用公式修正検知判定用閾値を設定
        ///</summary>
        ///<param name="imageFileOrderNumber">ImageFileのImageFileOrderNumber</param>
        ///<param name="threshold">公式修正検知判定用閾値</param>
        public void SetThreshold(int imageFileOrderNumber, Dictionary<MarkUnitType, double> threshold)
        {
            // Finds this image's threshold parent rows with no license filter. If the image holds
            // threshold sets for several license codes, all of them match here.
            var dataRow = scannedDataSet.Tables["OptionValue"].AsEnumerable().Where(row =>
            
                row.Field<long>("attribute") == (long)Attribute.ImageFile &&
                row.Field<long>("targetID") == imageFileOrderNumber &&
                row.Field<string>("optionName") == "threshold"            
            );

            // An existing set is updated in place, and otherwise a new parent and its children are
            // created.
            if (dataRow.Count() > 0)
            {
                // Child rows with a one-digit name are the per-unit values. A licenseCode child is
                // excluded, so it is never overwritten.
                var stringDataRow = from row1 in dataRow
                                  join row2 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                                  on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                                  where row2.Field<long>("attribute") == (long)Attribute.OptionValue                                 
                                  where Regex.IsMatch(row2.Field<string>("optionName"), "^[0-9]$")
                                  select row2;

                // Only units that already have a stored child row are updated. A unit present in
                // threshold but missing from the rows is not added here.
                foreach (var row in stringDataRow)
                {                  
                    // The indexer throws KeyNotFoundException when a stored unit is absent from
                    // threshold, so the dictionary must cover every unit already stored.
                    double d = threshold[(MarkUnitType)int.Parse(row.Field<string>("optionName"))];
                    // Stored as text rounded to one decimal place, for example 0.87 becomes "0.9",
                    // so the precision read back by GetThreshold is one decimal.
                    row.SetField<string>("optionValue", d.ToString("0.0"));
                }
            }
            else
            {
                // The new ID becomes the parent's optionValueID, and each child row points at it
                // through targetID.
                int optionValueID = GenerateOptionValueID();

                DataRow row1 = this.GetNewOptionValueRow();
                row1.SetField<long>("optionValueID", optionValueID);
                row1.SetField<long>("attribute", (long)Attribute.ImageFile);
                row1.SetField<long>("targetID", imageFileOrderNumber);
                row1.SetField<string>("optionName", "threshold");
                // The parent carries no value of its own; it only anchors the child rows.
                row1.SetField<string>("optionValue", string.Empty);
                this.AddOptionValueRow(row1);

                // One child row is written per dictionary key, named by the unit's integer value.
                foreach (MarkUnitType markUnit in threshold.Keys)
                {
                    AddOptionValue(Attribute.OptionValue, optionValueID, ((int)markUnit).ToString(), threshold[markUnit].ToString("0.0"));
                }
            }
        }


        /// <summary>
        /// Inti用公式修正検知判定用閾値を設定
        /// </summary>
        /// <param name="imageFileOrderNumber">
        /// ImageFileのImageFileOrderNumber
        /// </param>
        /// <param name="threshold">
        /// 公式修正検知判定用閾値
        /// </param>
        /// <param name="licenseCode">
        /// Inti列ライセンスコード
        /// </param>
        public void SetThreshold(int imageFileOrderNumber, Dictionary<MarkUnitType, double> threshold, string licenseCode)
        {
            // Collects the optionValueIDs of parents that own a licenseCode child with this value;
            // a child's targetID is its parent's optionValueID.
            var id = from row in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                     where row.Field<long>("attribute") == (long)Attribute.OptionValue
                     where row.Field<string>("optionName") == "licenseCode"
                     where row.Field<string>("optionValue") == licenseCode
                     select row.Field<long>("targetID");

            // Restricts this image's threshold parents to those tagged with this license code. One
            // image can therefore hold a separate threshold set per license code.
            var dataRow = from row in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                            where row.Field<long>("attribute") == (long)Attribute.ImageFile &&
                            row.Field<long>("targetID") == imageFileOrderNumber &&
                            row.Field<string>("optionName") == "threshold" &&
                            id.Contains(row.Field<long>("optionValueID"))                    
                          select row;

            if (dataRow.Count() > 0)
            {
                // Same digit-named child selection as the overload without a license, so the
                // licenseCode child is left untouched.
                var stringDataRow = from row1 in dataRow
                                      join row2 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                                      on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                                      where row2.Field<long>("attribute") == (long)Attribute.OptionValue
                                      where Regex.IsMatch(row2.Field<string>("optionName"), "^[0-9]$")
                                      select row2;


                foreach (var row in stringDataRow)
                {                    
                    // Throws KeyNotFoundException if a unit stored for this license set is missing
                    // from threshold. Keys without an existing row are not added.
                    double d = threshold[(MarkUnitType)int.Parse(row.Field<string>("optionName"))];
                    row.SetField<string>("optionValue", d.ToString("0.0"));
                }
            }
            else
            {
                int optionValueID = GenerateOptionValueID();

                DataRow row1 = this.GetNewOptionValueRow();
                row1.SetField<long>("optionValueID", optionValueID);
                row1.SetField<long>("attribute", (long)Attribute.ImageFile);
                row1.SetField<long>("targetID", imageFileOrderNumber);
                row1.SetField<string>("optionName", "threshold");
                row1.SetField<string>("optionValue", string.Empty);
                this.AddOptionValueRow(row1);

                // The licenseCode child is what lets GetThreshold and the lookup above find this
                // set again for the same license.
                AddOptionValue(Attribute.OptionValue, optionValueID, "licenseCode", licenseCode);

                foreach (MarkUnitType markUnit in threshold.Keys)
                {
                    AddOptionValue(Attribute.OptionValue, optionValueID, ((int)markUnit).ToString(), threshold[markUnit].ToString("0.0"));
                }
            }
        }


        #region マーク数
        /// <summary>
        /// 現在選択されているマークカテゴリに対して、マークエリアの数を返す
        /// </summary>
        /// <param name="markCategoryID">マークカテゴリID</param>
        /// <returns>
        /// マークエリアの数
        /// </returns>
        public int GetMarkAreaCount(int markCategoryID)
        {
            // Each call opens its own DAO and disposes it on return. The count is read from the
            // database, not from scannedDataSet.
            using (ScannedDataDAO dao = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                return dao.GetMarkAreaCount(markCategoryID);
            }
        }

        /// <summary>
        /// 現在選択されているマークカテゴリに対して、その中で一番長いマークエリアの
        /// 中のマークユニットの数（桁数）を返す
        /// </summary>
        /// <param name="markCategoryID">マークカテゴリID</param>
        /// <returns>
        /// マークユニットの数
        /// </returns>
        public int GetMaxDigit(int markCategoryID)
        {
            // Reads from the database through a DAO that is disposed after the call, independent
            // of any in-memory rows.
            using (ScannedDataDAO dao = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                return dao.GetMaxCategoryDigit(markCategoryID);
            }
        }

        /// <summary>
        /// 現在選択されているマークカテゴリに対して、その中で最も短いマークエリアの
        /// 中のマークユニットの数（桁数）を返す
        /// </summary>
        /// <param name="markCategoryID">マークカテゴリID</param>
        /// <returns>
        /// マークユニットの数
        /// </returns>
        public int GetMinDigit(int markCategoryID)
        {
            // Reads from the database through a DAO that is disposed after the call, independent
            // of any in-memory rows.
            using (ScannedDataDAO dao = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                return dao.GetMinCategoryDigit(markCategoryID);
            }
        }

        #endregion マーク数

        #region 画像リーダー用
        /// <summary>
        /// スキャンデータセルの行を画像位置として取得する。
        /// </summary>
        /// <returns></returns>
        public DataTable GetScannedDataCellTransposeRowColumn()
        {
            // The table is fetched straight from the database, and the DAO is disposed once it has
            // been returned.
            using (ScannedDataDAO dao = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                return dao.GetScannedDataCellTransposeRowColumn();
            }
        }
        #endregion 画像リーダー用

        #region データ追加関連
        /// <summary>
        /// 引数で指定したテーブルの新規行を作成して返す。
        /// </summary>
        /// <param name="tableName">テーブルの型</param>
        /// <returns>新規行のDataRow</returns>
        public DataRow GetNewRow(String tableName)
        {
            // The new row has the table's schema but stays detached until passed to AddRow.
            return this.scannedDataSet.Tables[tableName].NewRow();
        }

        /// <summary>
        /// ScannedDataDatasetクラスの継承先で実装する。
        /// 引数でテーブルの型と新規行のDataRowを指定し
        /// 新規行を指定した型のテーブルに行を追加する。
        /// </summary>
        /// <param name="tableName">テーブルの型</param>
        /// <param name="newRow">新規行のDataRow</param>
        public virtual void AddRow(String tableName, DataRow newRow)
        {
            // Virtual so derived classes can replace how a row is attached; the base version only
            // appends to the named table.
            this.scannedDataSet.Tables[tableName].Rows.Add(newRow);
        }
        #endregion データ追加連携

        #region データ削除
        ///<summary>
        ///imageFileの画像ファイルを削除
        ///</summary>
        ///<param name="sheetOrderNumber">シート読込順</param>
        /// <param name="currentSaveDirectoryPath">保存先ディレクトリパス</param>
        /// <param name="sheetSaveDirectoryPathCreator">保存先ディレクトリパス生成クラス</param>
        public void DeleteImageFile(int sheetOrderNumber, String currentSaveDirectoryPath, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator)
        {
            // Only the files on disk are removed; the ImageFile rows stay in the dataset.
            DataRow[] imageFileRows = GetImageFileRows(sheetOrderNumber);

            foreach (DataRow imageFileRow in imageFileRows)
            {
                // The folder depends on the row's readErrorType, so images with and without read
                // errors can sit in different directories.
                string directoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, this, (ReadErrorType)(int)imageFileRow.Field<long>("readErrorType"), SheetSaveDirectoryPathCreator.FileType.Image);
                string filePath = System.IO.Path.Combine(directoryPath, imageFileRow.Field<string>("fileName"));

                // Missing files are skipped without error.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
        }

        ///<summary>
        ///imageFileの画像ファイルを削除
        ///</summary>
        ///<param name="currentSaveDirectoryPath">保存先ディレクトリパス</param>
        ///<param name="sheetSaveDirectoryPathCreator">保存先ディレクトリパス生成クラス</param>
        public void DeleteImageFile(String currentSaveDirectoryPath, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator)
        {
            // Same as the per-sheet overload but covers every ImageFile row currently in the
            // dataset.
            foreach (DataRow imageFileRow in this.scannedDataSet.Tables["ImageFile"].Rows)
            {
                string directoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, this, (ReadErrorType)(int)imageFileRow.Field<long>("readErrorType"), SheetSaveDirectoryPathCreator.FileType.Image);
                string filePath = System.IO.Path.Combine(directoryPath, imageFileRow.Field<string>("fileName"));

                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// ScannedDataDatasetクラスの継承先で実装する。
        /// 引数で行の型とリーダー用の識別番号を指定し
        /// 指定した型のテーブルの行を論理削除する。
        /// </summary>
        /// <param name="sheetOrderNumber"> シート読込順 </param>
        public void LogicalDelete(int sheetOrderNumber)
        {
            // The rows are returned as an array before the loop, so removing them from the table
            // does not disturb the iteration.
            DataRow[] imageFileRows = this.GetImageFileRows(sheetOrderNumber);

            foreach(DataRow imageFileRow in imageFileRows)
            {
                // Each removed image is recorded by an IsUsed row with attribute ImageFile and
                // targetID set to its imageFileOrderNumber.
                int isUsedID = GenerateIsUsedID();
                DataRow row = GetNewIsUsedRow();
                row.SetField<long>("isUsedID", isUsedID);
                row.SetField<long>("attribute", (long)Attribute.ImageFile);
                row.SetField<long>("targetID", imageFileRow.Field<long>("imageFileOrderNumber"));
                // bool.ToString yields "False", which is the text stored in isUsed.
                row.SetField<string>("isUsed", false.ToString());
                this.AddIsUsedRow(row);

                // Rows.Remove detaches the row from the table instead of marking it Deleted. The
                // image disappears from memory, and its absence is recorded only by the IsUsed row
                // above.
                this.scannedDataSet.Tables["ImageFile"].Rows.Remove(imageFileRow);
            }
        }

        /// <summary>
        ///  ScannedDataDatasetクラスの継承先で実装する。
        /// 引数で行の型とリーダー用の識別番号を指定し
        /// 指定した型のテーブルの行を物理削除する。
        /// </summary>
        /// <param name="currentSaveDirectoryPath"> 委託IDのディレクトリパス</param>
        /// <param name="sheetSaveDirectoryPathCreator"> 保存先ディレクトリパス生成</param>
        public void PhysicalDelete(String currentSaveDirectoryPath, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator)
        {
            // The files must go first, because their paths are built from ImageFile row fields
            // that are marked deleted just below.
            DeleteImageFile(currentSaveDirectoryPath, sheetSaveDirectoryPathCreator);
            foreach (DataTable dt in this.scannedDataSet.Tables)
            {
                // Walks backwards because Delete on a row in the Added state removes it from the
                // collection at once, which would shift later indices in a forward loop.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    dt.Rows[i].Delete();
                }
            }
            // Pushes the rows marked deleted in every table to the database.
            UpdateDataBase();
        }

        /// <summary>
        /// 共通化テーブルのデータを削除する
        /// </summary>
        public void DeleteCombineData()
        {
            // Only three tables are deleted row by row and sent to SetConfirmedData. OptionValue
            // rows tied to ImageFile are deleted in the database only, and the in-memory
            // OptionValue rows keep their state.
            using (ScannedDataDAO ScannedDataDAO = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                foreach (DataTable dt in this.scannedDataSet.Tables)
                {
                    switch (dt.TableName)
                    {
                        case "ImageFile":
                        case "ScannedDataCell":
                        case "FrameLessLockSheet":
                            // Backwards for the same reason as in PhysicalDelete: deleting an
                            // Added row removes it and shifts the rows after it.
                            for (int i = dt.Rows.Count - 1; i >= 0; i--)
                            {
                                dt.Rows[i].Delete();
                            }

                            // DBから削除
                            ScannedDataDAO.SetConfirmedData(dt);
                            break;

                        // Rows stay untouched in memory, so the forward loop is not affected by
                        // the database deletes.
                        case "OptionValue":
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // ImageFileに紐づくOptionValueをDBから削除
                                if (dt.Rows[i]["attribute"].ToString() == Attribute.ImageFile.GetHashCode().ToString())
                                {
                                    // For an enum, GetHashCode gives its underlying integer value,
                                    // the same number stored in the attribute column. One DAO call
                                    // is made per matching row, so rows sharing a targetID repeat
                                    // the same delete.
                                    ScannedDataDAO.DeleteOptionValueDataRow(Attribute.ImageFile.GetHashCode(), long.Parse(dt.Rows[i]["targetID"].ToString()));
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        # endregion データ削除

        /// <summary>
        /// ページ数が足りないシートのリストを取得する。
        /// 読み飛ばしシートとエラーシートを除く。
        /// </summary>
        /// <param name="includeLastSheet">データが入っていない最終行を含むか</param>
        /// <returns>
        /// ページ数が足りないシートの各ページのDataRow
        /// </returns>
        public DataRow[] GetNotEnoughPageSheet(bool includeLastSheet)
        {
            /*
             * 読み飛ばしやエラーが含まれているシートはページが足りなくても表示しないようにするために
             * 先にそれらを除外して処理する。
             */
            var prunedImageFiles = this.scannedDataSet.Tables["ImageFile"].AsEnumerable();

            //最終行：データが入っていない場合があるので、非表示
            if (!includeLastSheet && prunedImageFiles.Any())
            {
                // This step is skipped when the ImageFile table has no rows. The
                // last sheet is found before errors are filtered, so it is the highest
                // sheetOrderNumber among all images.
                long maxSheetOrderNumber = prunedImageFiles.Select(row => row.Field<long>("sheetOrderNumber")).Max();
                // Every page of the last sheet is dropped, not just one row.
                prunedImageFiles = prunedImageFiles.Where((imageFile) => imageFile.Field<long>("sheetOrderNumber") != maxSheetOrderNumber);
            }

            //読み飛ばし行、エラーを除外
            prunedImageFiles = prunedImageFiles.Where((imageFile) =>
                imageFile.Field<long>("readErrorType") == (long)ReadErrorType.NoError);


            //シート単位で応答するページ数を満たしていないシートを返す必要がある。
            var pageCounts =
                from imageFileGroup in
                    (from imageFile in prunedImageFiles
                     group imageFile by imageFile.Field<long>("sheetOrderNumber"))
                select new { sheetOrderNumber = imageFileGroup.Key, count = imageFileGroup.Count() };

            //imageFileを引っ張ってきて、pageCountsを使って絞り込んで、ImageFile行だけ返す。
            var notEnoughSheetQuery =
                from c in
                    (from imageFile in prunedImageFiles
                     join page in this.scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                     on imageFile.Field<long>("scannedDataPageID") equals page.Field<long>("scannedDataPageID")
                     join gp in pageCounts
                     on imageFile.Field<long>("sheetOrderNumber") equals gp.sheetOrderNumber
                     select new { imageFile, page, gp })
                where c.page.Field<long>("pageCount") != (long)c.gp.count
                select c.imageFile;

            // The count per sheet is the number of surviving NoError images, compared with the
            // pageCount of the page each image refers to. If sheet 5 has one NoError image whose
            // page has pageCount 2, that image is returned. Images with no matching
            // ScannedDataPage row drop out of the join.
            return notEnoughSheetQuery.ToArray();
        }

        /// <summary>
        /// 文字列変換設定を取得
        /// </summary>
        /// <returns>取得したテーブル</returns>
        public System.Data.DataTable GetStringConvertSetting()
        {
            // Returns the table held in the instance, which SetStringConvertSetting replaces;
            // nothing is queried here.
            return this.StringConvertSettingTable;
        }

        /// <summary>
        /// 文字列変換設定を取得
        /// </summary>
        /// <returns>取得したテーブル</returns>
        public static System.Data.DataTable getStringConvertSetting_query(string connectionString, BaseDAO.DBType targetDBType, Int64 parentDataUnitID)
        {
            // Static, so it reads straight from the database by parent data unit ID without
            // touching any loaded dataset.
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                return dao.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
            }
        }

        /// <summary>
        /// 文字列変換設定をセット
        /// </summary>
        /// <param name="stringConvertSettingTable">文字列変換設定テーブル</param>
        public void SetStringConvertSetting(System.Data.DataTable stringConvertSettingTable)
        {
            // Only the reference is stored, so later changes to the passed table are seen by
            // GetStringConvertSetting.
            this.StringConvertSettingTable = stringConvertSettingTable;
        }

        /// <summary>
        /// 指定したカラムに属している使用中のグループがあるか
        /// </summary>
        /// <param name="columnName">カラムの識別名</param>
        /// <returns>属している使用中のグループがあるか</returns>
        public bool IsUsedGroup(string columnName)
        {
            // Returns true at the first group that has at least one mark category flagged as in
            // use. Any stops at the first such category.
            var groups = this.GetGroups(columnName);
            foreach (DataRow group in groups)
            {
                // Convert.ToInt32 accepts the boxed column value whatever its integer type, and
                // throws OverflowException if it exceeds the int range.
                IEnumerable<DataRow> markCategories = this.GetMarkCategory(System.Convert.ToInt32(group.Field<object>("groupID")));
                var isUsed = markCategories.Any(r => this.GetIsUsed(Attribute.MarkCategory, System.Convert.ToInt32(r.Field<object>("markCategoryID"))));
                if (isUsed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 必要なテーブルがあるか確認
        /// </summary>
        /// <param name="connectionString">DBの接続文字列</param>
        /// <param name="targetDBType">DBの種類</param>
        public static void CheckCreateTeble(string connectionString, BaseDAO.DBType targetDBType)
        {
            // The table list is read once, before any table is created. Each missing table is then
            // created through its own DAO call.
            System.Data.DataTable tableName = GetTableName(connectionString, targetDBType);

            // QUESTIONSCORERTABLEがなければ作成
            if (!CheckTableName(tableName, "QUESTIONSCORERTABLE"))
            { 
                CreateQUESTIONSCORERTABLE(connectionString, targetDBType);
            }

                    // WORKINGUSERONLINEがなければ作成
            if (!CheckTableName(tableName, "WORKINGUSERONLINE"))
            {
                CreateWORKINGUSERONLINE(connectionString, targetDBType);
            }

            // FrameLessLockSheetがなければ作成
            if (!CheckTableName(tableName, "FrameLessLockSheet"))
            {
                CreateFreamLessLockSheet(connectionString, targetDBType);
            }
            
            // IndividualCellValue_Administratorがなければ作成
            if (!CheckTableName(tableName, "IndividualCellValue_Administrator"))
            {
                CreateTableIndividualCellValueAdministrator(connectionString, targetDBType);
            }
        }

        /// <summary>
        /// テーブル名を取得
        /// </summary>
        /// <param name="connectionString">DBの接続文字列</param>
        /// <param name="targetDBType">DBの種類</param>
        /// <returns>テーブル名のデータテーブル</returns>
        public static System.Data.DataTable GetTableName(string connectionString, BaseDAO.DBType targetDBType)
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                return dao.GetTableName();
            }
        }

        /// <summary>
        /// テーブル名がTableNameに存在するかチェック
        /// </summary>
        /// <param name="dt">テーブル一覧を取得したテーブル</param>
        /// <param name="tableName">テーブル名</param>
        /// <returns>
        /// 戻り値：
        ///     なし：false
        ///     ある：true
        /// </returns>
        protected static bool CheckTableName(System.Data.DataTable dt, string tableName)
        {
            // The comparison is exact and case-sensitive, so a name differing only in case counts
            // as missing and would be created again.
            return dt.AsEnumerable().Any(r => r["tbl_name"].ToString() == tableName);
        }

        /// <summary>
        /// テーブルQUESTIONSCORERTABLEを作成
        /// </summary>
        /// <param name="connectionString">DBの接続文字列</param>
        /// <param name="targetDBType">DBの種類</param>
        /// <returns>なし</returns>
        protected static void CreateQUESTIONSCORERTABLE(string connectionString, BaseDAO.DBType targetDBType)
        {
            // Short-lived DAO, disposed once the table has been created.
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                dao.CreateQUESTIONSCORERTABLE();
            }
        }

        /// <summary>
        /// WORKINGUSERONLINEを作成
        /// </summary>
        /// <param name="connectionString">DBの接続文字列</param>
        /// <param name="targetDBType">DBの種類</param>
        /// <returns>なし</returns>
        protected static void CreateWORKINGUSERONLINE(string connectionString, BaseDAO.DBType targetDBType)
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                dao.CreateTableWORKINGUSERONLINE();
            }
        }

        /// <summary>
        /// テーブルIndividualCellValue_Administratorを作成
        /// </summary>
        /// <param name="connectionString">DBの接続文字列</param>
        /// <param name="targetDBType">DBの種類</param>
        /// <returns>なし</returns>
        protected static void CreateTableIndividualCellValueAdministrator(string connectionString, BaseDAO.DBType targetDBType)
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                dao.CreateTableIndividualCellValueAdministrator();
            }
        }

        /// <summary>
        /// スキャンデータセルのセル値を""にし、未入力状態にする
        /// </summary>
        /// <param name="groupDisplayName">グループの表示名</param>
        public void ClearCellValue(string groupDisplayName)
        {
            // Keys pair an integer with the group's display name. Only rows whose name matches are
            // reset.
            foreach (Tuple<int, string> v in scannedDataCellDict.Keys)
            {
                if (v.Item2 == groupDisplayName)
                {
                    // Rows are edited in place and the dictionary itself is not modified, so
                    // enumerating its keys meanwhile does not throw.
                    DataRow row = this.scannedDataCellDict[v];
                    row.SetField<string>("cellValue", "");
                    // Clearing the value also returns the cell state to raw, so the cell reads as
                    // not yet entered or corrected.
                    row.SetField<long>("cellState", (long)CorrectStateType.raw);
                }
            }
        }

        /// <summary>
        /// 数字列のカラムネームのリストを取得する。
        /// </summary>
        /// <returns>カラムネームのリスト</returns>
        public IEnumerable<string> GetNumberColumnNames()
        {
            return GetColumnNamesByMarkGroupType(MarkGroupType.number, MarkGroupType.none);
        }

        ///<summary>
        ///マークカテゴリの最大桁数に対して設定して良い最大桁数を返す
        ///</summary>
        ///<param name="columnName">カラム名</param>
        /// <returns>
        /// 戻り値：
        ///     なし：-1
        ///     あり：マークカテゴリの最大桁数に対して設定して良い最大桁数
        /// </returns>
        public int GetMaxDigit(string columnName)
        {
            // When mark error settings are loaded, the limit comes from them. Otherwise it is read
            // from the dataset's group and error definition rows.
            if (this.markErrorSettingEntity != null)
            {
                var digitErrNums = this.markErrorSettingEntity.markErrorDifinitionEntity.GetMarkErrorNumbers(ErrorJudgeType.markDigitError);

                var settings = this.markErrorSettingEntity.GetMarkErrorSettings(columnName);
                // Takes the first setting for this column whose error number belongs to the
                // digit-error judge type. Any others are ignored.
                var setting = settings.FirstOrDefault(val => digitErrNums.Contains(val.MarkErrorNumber));
                if (setting != null)
                {
                    return int.Parse(setting.GetOptionValue("MaxMarkDigit"));
                }
                // -1 is returned only on this branch, when no digit-error setting exists for the
                // column.
                return -1;
            }
            else
            {
                // First throws InvalidOperationException if the column has no group, so this
                // branch requires at least one.
                DataRow group = this.GetGroups(columnName).First();
                DataRow markErrorDefinition = this.GetMarkErrorDefinition(System.Convert.ToInt32(group.Field<object>("groupID")), TargetTable.group);
                Hashtable hash = this.GetErrorOptionValueHashtable(System.Convert.ToInt32(markErrorDefinition.Field<object>("columnErrorID")));
                // The key here is "maxMarkDigit", while the settings branch reads "MaxMarkDigit".
                // Convert.ToInt32 turns a missing entry (null) into 0, not -1.
                return System.Convert.ToInt32(hash["maxMarkDigit"]);
            }
        }
    }
}
