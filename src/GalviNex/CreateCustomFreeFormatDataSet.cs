/*
 * Builds a custom free-format sheet definition from a base sheet definition and a table of
 * user-drawn question areas, and writes it as a .sssetting XML file in the FreeFormat save
 * directory. The constructor loads the base SheetInfoEntity and the data unit's ScannedDataEntity.
 * OutputCustomFreeSheetInfo validates the name and questions, loads the newest existing
 * free-format file to seed the ID counters, then walks Sheet, SheetPage, MarkCategory, MarkArea,
 * MarkUnit and Part and gives each copied or new row a fresh ID. Old-to-new ID pairs kept in three
 * combo tables let the final step rebuild the MarkCategory-to-Part links. Other members read page
 * geometry and adjusters, and rebuild scan data for new sheet types.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using CommonXDAO;
using Definition;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace GalviNex
{
    /// <summary>
    /// このクラスの使用方法
    /// カスタム自由様式の管理機能において、IDとしてselect文の結果を直接使用すると
    /// ID属性値が異なるテーブル間でのDirectCastエラーが発生するため、
    /// 以下の使用方法にあるメソッドの呼び出し順番を守ってください。ずれると
    /// Directcastメソッドのエラーが発生します。
    /// 使用方法として、
    /// 
    /// ①基となる添削シートinfoに対応するtypeをstring型のリスト、もしくは配列を作る。
    /// ②作成したフォームでディレクトリを指定した状態を作る。
    /// ③引数にconnStringSheetInfo、customSheetDirectoryPath、②で作ったtypeをもつstring配列、DB種類をとるコンストラクタをnewする→ここですべてのGet系プロパティが使用できるようになる
    /// </summary>
    public class CreateCustomFreeFormatDataSet
    {
        /// <summary>
        /// Name of the subdirectory, under the RootSaveDirectoryPath user setting, where generated
        /// .sssetting files are written, listed and deleted.
        /// </summary>
        public const string FreeFormatDirectoryName = "FreeFormat";

        /// <summary>
        /// Base sheet definition, built in the constructor from SheetTypes. The page lookups, the
        /// adjusters and every copy step in the SheetInfoTable region read from it.
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;
        /// <summary>
        /// Scan data of DataUnitId. It supplies the correct-answer image rows and image adjust
        /// points used by getAdjustPoint, and reSetScannedDataEntity rewrites it in place.
        /// </summary>
        private ScannedDataEntity scannedDataEntity;
        private string ConnStringSheetInfo;
        private BaseDAO.DBType SheetInfoSettingDBType;
        private string ConnStringScannedData;
        private long DataUnitId;
        /// <summary>
        /// Only the first element is read. It drives the page lookups and supplies the base name of
        /// output files.
        /// </summary>
        private string[] SheetTypes;
        /// <summary>
        /// Holds at most one name: the newest .sssetting file without its extension, as chosen by
        /// getCustomFreeFormatFileNames_NewFile. It stays null when the constructor had to create
        /// the directory.
        /// </summary>
        private string[] FreeFormatSheetTypes;
        /// <summary>
        /// Loaded from the newest free-format file in OutputCustomFreeSheetInfo. The parameterless
        /// getIncrementIDFor methods read their maximum IDs from it, so it must be set before
        /// OutputCustomFreeFormatDataSet runs.
        /// </summary>
        private SheetInfoEntity freeFormatSheetInfoEntity;
        private string outputFileDirectoryPath = "";
        /// <summary>
        /// Set to the base name plus the setting name, and only after OutputCustomFreeSheetInfo has
        /// written a file.
        /// </summary>
        private string newSheetType;
        public string NewSheetType { get { return newSheetType; } }
        private DataTable _frameLessDt;
        private DataTable _preInstallDt;
        /// <summary>
        /// Backing field of IsFrameLess. In frameless output, parts are built from FrameLessDt
        /// instead of copied from the base, coordinate adjustment is skipped and identifier rows
        /// are not written.
        /// </summary>
        public bool _isFrameLess = false;
        /// <summary>
        /// When true, frameless output also builds parts from PreInstallDt. It also keeps the
        /// shape-based direction of category score areas instead of forcing that direction to 1.
        /// </summary>
        public bool isPreInstall = false;

        //ID生成のためのフィールド
        private long NewSheetID = 0;
        /// <summary>
        /// These counters, like NewSheetID above, hold the last ID handed out and are incremented
        /// before use. A counter seeded with 200000000 therefore gives 200000001 to its first row,
        /// and numbering runs on across all pages and categories of one output.
        /// </summary>
        private long NewSheetPageID = 0;
        private long NewMarkCategoryID = 0;
        private long NewMarkAreaID = 0;
        private long NewMarkUnitID = 0;
        private long NewPartID = 0;
        /// <summary>
        /// Counts the copied categories and is passed on as the starting order number of the
        /// free-format categories. Those categories ignore it whenever the output MarkCategory
        /// table already has rows, and start after its largest orderNumber instead.
        /// </summary>
        private int orderNumber_category = 1;
        /// <summary>
        /// Old-to-new ID tables built by getIDComboTable. Copied rows store the base ID in oldID
        /// and -1 in settingIndex. Rows made from the question table store -1 in oldID and the
        /// question's row index in settingIndex, which is how a new category finds its new part.
        /// </summary>
        private DataTable partIDComboDt;
        private DataTable categoryIDComboDt;
        private DataTable sheetPageIDComboDt;
        /// <summary>
        /// Column names shared by the three combo tables and by the Select filters in
        /// edit_SheetInfoTable_Map_MarkCategory_Part.
        /// </summary>
        private const string newID_IDComboColumnName = "newID";
        private const string oldID_IDComboColumnName = "oldID";
        private const string settingIndex_IDComboColumnName = "settingIndex";

        //Partの角度を取得します
        private long Part_Angle = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath"></param>
        /// <param name="sheetTypes"></param>
        /// <param name="sheetInfoSettingDBType"></param>
        public CreateCustomFreeFormatDataSet(string connStringSheetInfo, string customSheetDirectoryPath, string[] sheetTypes, BaseDAO.DBType sheetInfoSettingDBType, string connStringScannedData, long dataUnitID, bool isFrameLess)
        {
            // 作成する自由様式ファイルのディレクトリ作成
            IsFrameLess = isFrameLess;
            // The output directory is the FreeFormat subdirectory of the RootSaveDirectoryPath
            // user setting, and it stays fixed for this instance.
            outputFileDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), FreeFormatDirectoryName);

            SheetTypes = sheetTypes;
            ConnStringSheetInfo = connStringSheetInfo;
            SheetInfoSettingDBType = sheetInfoSettingDBType;
            ConnStringScannedData = connStringScannedData;
            DataUnitId = dataUnitID;

            // When the directory exists, the newest setting name is read now. Otherwise the
            // directory is created and FreeFormatSheetTypes stays null.
            if (Directory.Exists(outputFileDirectoryPath))
            {
                FreeFormatSheetTypes = null;
                FreeFormatSheetTypes = getCustomFreeFormatFileNames_NewFile(outputFileDirectoryPath);
            }
            else
            {
                Directory.CreateDirectory(outputFileDirectoryPath);
            }

            // The base definition comes from the caller's customSheetDirectoryPath. Later reloads
            // in this class use the CustomSetting\sheet directory under the save root instead.
            sheetInfoEntity = createSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType);
            // The frameless flag is passed through here, so IsFrameLess must be assigned before
            // this line, as it is above.
            scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitID, sheetInfoSettingDBType, true, IsFrameLess, false);

        }

        /// <summary>
        /// スタートメニューからカスタム自由様式の管理を起動した際に、ローカルのスキャンデータを参照できない場合、
        /// MISのDBから取得したスキャンデータを新規登録する必要があります。
        /// 本メソッドは、その新規登録とベースの添削シートから、画像を表示するために用いられます。
        /// </summary>
        public void reSetScannedDataEntity(string[] newSheetInfoTypes)
        {
            ////////////////////////////////
            // スキャンデータ画像情報の保存 //
            ////////////////////////////////
            DataTable oldSdpDt = scannedDataEntity.copyScannedDataPage();
            // Snapshot taken before the stored scan data is deleted: a copy of the page table, the
            // correct-answer image rows, and the adjust points of each image row. The points are
            // keyed by the row object so they can be re-added to the right image after the
            // rebuild.
            var oldIifDrArray = (scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames();
            Dictionary<DataRow, IEnumerable<DataRow>> oldIifRow_iiapDrArrayDic = new Dictionary<DataRow, IEnumerable<DataRow>>();


            // Adjust points are fetched by each image's imageFileOrderNumber and stored against
            // that image row.
            foreach (DataRow iifRow in oldIifDrArray)
            {
                oldIifRow_iiapDrArrayDic.Add(iifRow, scannedDataEntity.GetImageAdjustPoint(Convert.ToInt32(iifRow["imageFileOrderNumber"])));
            }

            // Deletes the data unit's stored scan data. From here on, only the in-memory
            // scannedDataEntity and the snapshot above carry the old values.
            ScannedDataEntityUseDataUnit.DeleteData(ConnStringScannedData, DataUnitId, SheetInfoSettingDBType);

            /////////////////////////////////////
            // ScannedDataEntityを自由様式で新規生成 //
            /////////////////////////////////////
            //自由様式の設定名ファイルがディレクトリにあることが前提とする
            string customSheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");
            // A definition built from the new sheet types drives SetDefaultValue, which fills
            // scannedDataEntity (passed by ref) with default rows for those types.
            SheetInfoEntity NewSheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(ConnStringSheetInfo, customSheetDirectoryPath, newSheetInfoTypes, SheetInfoSettingDBType);
            CommonSettingBL.ScannedDataDefaultValueSetterBL.SetDefaultValue(newSheetInfoTypes, ref scannedDataEntity, NewSheetInfoEntity);
            // The first write persists the default rows, so the reload below can see the new
            // scannedDataPage IDs.
            scannedDataEntity.UpdateDataBase(); //SheetEntryTableを書き換える
            // Reloaded only to read the new page IDs. Restored rows are added to
            // scannedDataEntity, not to this instance.
            ScannedDataEntity newScannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(ConnStringScannedData, DataUnitId, SheetInfoSettingDBType, true, false, false);

            ////////////////////////////
            // スキャンデータ画像情報の復元 //
            ////////////////////////////
            DataTable newSdpDt = newScannedDataEntity.copyScannedDataPage();
            // Images are restored only when the old and new page counts match, and pages are
            // paired by position. If the old pages had IDs 10 and 11 and the new ones 55 and 56,
            // an image on page 11 comes back on page 56. With unequal counts, no image row or
            // adjust point is restored.
            if (oldSdpDt.Rows.Count == newSdpDt.Rows.Count)
            {
                if (oldIifDrArray != null)
                {
                    foreach (DataRow oldIifRow in oldIifDrArray)
                    {
                        for (int i = 0; i < oldSdpDt.Rows.Count; i++)
                        {
                            // IDs are compared as strings, so the match holds even if the two
                            // columns carry different numeric types.
                            if (oldIifRow["scannedDataPageID"].ToString() == oldSdpDt.Rows[i]["scannedDataPageID"].ToString())
                            {
                                // Every column except scannedDataPageID is copied from the old
                                // image row. The page ID comes from the new page at the same
                                // position.
                                DataRow newImageFileRow = scannedDataEntity.GetNewImageFileRow();
                                newImageFileRow["imageFileOrderNumber"] = oldIifRow.Field<long>("imageFileOrderNumber");
                                newImageFileRow["sheetImageType"] = oldIifRow.Field<long>("sheetImageType");
                                newImageFileRow["scannedDataPageID"] = newSdpDt.Rows[i]["scannedDataPageID"];
                                newImageFileRow["sheetOrderNumber"] = oldIifRow.Field<long>("sheetOrderNumber");
                                newImageFileRow["pageNumber"] = oldIifRow.Field<long>("pageNumber");
                                newImageFileRow["identifierValue"] = oldIifRow.Field<string>("identifierValue");
                                newImageFileRow["readImageMode"] = oldIifRow.Field<long>("readImageMode");
                                newImageFileRow["originalFileName"] = oldIifRow.Field<string>("originalFileName");
                                newImageFileRow["readErrorType"] = oldIifRow.Field<long>("readErrorType");
                                newImageFileRow["fileName"] = oldIifRow.Field<string>("fileName");
                                scannedDataEntity.AddImageFileRow(newImageFileRow);

                                // The old image's adjust points are re-added under the same
                                // imageFileOrderNumber, so they stay attached to the restored
                                // image.
                                IEnumerable<DataRow> oldIifapDrArray = oldIifRow_iiapDrArrayDic[oldIifRow];
                                foreach (DataRow oldIifapDr in oldIifapDrArray)
                                {
                                    DataRow newIifapDr = scannedDataEntity.GetNewAdjustPointRow();

                                    newIifapDr["imageFileOrderNumber"] = newImageFileRow["imageFileOrderNumber"];
                                    newIifapDr["adjustPointID"] = oldIifapDr["adjustPointID"];
                                    newIifapDr["X"] = oldIifapDr["X"];
                                    newIifapDr["Y"] = oldIifapDr["Y"];
                                    scannedDataEntity.AddAdjustPointRow(newIifapDr);
                                }
                                // Stops at the first matching old page, so each image row is
                                // restored at most once.
                                break;
                            }
                        }
                    }
                }
            }

            /////////////////////////////
            // 文字区分け設定情報の保存と上書き //
            /////////////////////////////
            DataTable oldStringConvertSettingDt = CommonSettingBL.StringConvertSettingBL.GetStringConvertSettingTable(scannedDataEntity);
            // String conversion settings are read, copied row by row into a table with the same
            // schema, and saved back. This stores the same values again against the rebuilt
            // entity.
            DataTable newStringConvertSettingDt = oldStringConvertSettingDt.Clone();
            foreach (DataRow oldSscdr in oldStringConvertSettingDt.Rows)
            {
                DataRow newSscdr = newStringConvertSettingDt.NewRow();
                foreach (DataColumn oldSscdc in oldStringConvertSettingDt.Columns)
                {
                    newSscdr[oldSscdc.ColumnName] = oldSscdr[oldSscdc.ColumnName];
                }
                newStringConvertSettingDt.Rows.Add(newSscdr);
            }
            CommonSettingBL.StringConvertSettingBL.SaveStringConvertSettingTable(scannedDataEntity, newStringConvertSettingDt);

            ////////////////////////////////
            // 新規作成したScannedDataEntity修正 //
            ////////////////////////////////
            if (IsFrameLess)
            {
                // For frameless data, the frameless parts are mapped using the categories of the
                // mark group named by the literal. FrameLessDt must be set before this call.
                DataRow[] gradeDr = sheetInfoEntity.getMarkCategoriesSameMarkGroupName("年クラス番号");
                scannedDataEntity.SetMapFrameLessPart(FrameLessDt, gradeDr, DataUnitId);
            }
            // The second write persists the restored image rows, the adjust points and the
            // frameless mapping.
            scannedDataEntity.UpdateDataBase();

        }

        private void updateImageFile(string connStringSheetInfo, BaseDAO.DBType targetDB, long newScannedDataPageID, long oldScannedDataPageID, long pageNumber)
        {
            using (var dao = new ScannedDataDAO(connStringSheetInfo, targetDB, false))
            {
                dao.UpdateImageFile(newScannedDataPageID, oldScannedDataPageID, pageNumber);
            }
        }

        /// <summary>
        /// このメソッドを呼ぶ前にあらかじめConnStringScannedData、DataUnitIdを指定しておく必要があります
        /// </summary>
        /// <returns></returns>
        public int getReadCount()
        {
            // Reads the count directly from the scan database, using the connection and data unit
            // given to the constructor.
            return ScannedDataEntityUseDataUnit.GetReadCount(ConnStringScannedData, DataUnitId, SheetInfoSettingDBType);
        }


        /// <summary>
        /// Finds the ID of the page whose pageNumber matches, searching only the first sheet type's
        /// definition; returns 0 when no page matches. The ID is narrowed from long to int because
        /// the entity lookups take int.
        /// </summary>
        private int getSheetPageID(int pageNumber)
        {
            int sheetPageID = 0;
            DataRow sheetRow_dr = sheetInfoEntity.GetSheet(SheetTypes[0]);
            long sheetID = sheetRow_dr.Field<long>("ID");
            DataRow[] sheetPageRows_drArray = sheetInfoEntity.GetSheetPages((int)sheetID);
            foreach (DataRow sheetPageRows_dr in sheetPageRows_drArray)
            {
                if (sheetPageRows_dr != null && sheetPageRows_dr.Field<long>("pageNumber") == pageNumber)
                {
                    sheetPageID = (int)sheetPageRows_dr.Field<long>("ID");
                    break;
                }
            }
            return sheetPageID;
        }

        /// <summary>
        /// Reads the width from the SheetPage row found for this page number. The height and
        /// sheetAngle getters below use the same lookup.
        /// </summary>
        public double getSheetPage_width(int pageNumber)
        {
            double width = 0;
            int sheetPageID = getSheetPageID(pageNumber);

            DataRow sheetPageRows_dr = sheetInfoEntity.GetSheetPage(sheetPageID);
            width = sheetPageRows_dr.Field<double>("width");
            return width;
        }

        public double getSheetPage_height(int pageNumber)
        {
            double height = 0;
            int sheetPageID = getSheetPageID(pageNumber);

            DataRow sheetPageRows_dr = sheetInfoEntity.GetSheetPage(sheetPageID);
            height = sheetPageRows_dr.Field<double>("height");
            return height;
        }

        public long getSheetPage_sheetAngle(int pageNumber)
        {
            long sheetAngle = 0;
            int sheetPageID = getSheetPageID(pageNumber);

            DataRow sheetPageRows_dr = sheetInfoEntity.GetSheetPage(sheetPageID);
            sheetAngle = sheetPageRows_dr.Field<long>("sheetAngle");
            return sheetAngle;
        }

        /// <summary>
        /// Returns the page's turnSheetPageAngle option parsed as an int, or 90 when the option is
        /// absent.
        /// </summary>
        public int getOptionValue_turnSheetPageAngle(int pageNumber)
        {
            int turnSheetPageAngle = 0;
            int sheetPageID = getSheetPageID(pageNumber);
            var optionValue = sheetInfoEntity.GetOptionValue(Enums.Attribute.SheetPage, sheetPageID, "turnSheetPageAngle");
            // Only the first value is used when several exist. A non-numeric value makes int.Parse
            // throw FormatException.
            turnSheetPageAngle = 90;
            if (optionValue.Length != 0)
            {
                turnSheetPageAngle = int.Parse(optionValue[0]);
            }
            return turnSheetPageAngle;
        }


        /// <summary>
        /// Counts the pages of the first sheet type only.
        /// </summary>
        public long getSheetPageCount()
        {
            DataRow sheet_dr = sheetInfoEntity.GetSheet(SheetTypes[0]);
            DataRow[] sheetPages_drArray = sheetInfoEntity.GetSheetPages((int)sheet_dr.Field<long>("ID"));
            return sheetPages_drArray.Length;
        }


        /// <summary>
        /// Returns every mark category on the page, whatever its group type.
        /// </summary>
        public DataRow[] getFreeFormatCategoryDrArray(int pageNumber)
        {
            int sheetPageID = getSheetPageID(pageNumber);
            return sheetInfoEntity.GetMarkCategories(sheetPageID);
        }

        /// <summary>
        /// Returns only the parts tied to free-descriptive categories on the page.
        /// </summary>
        public IEnumerable<DataRow> getFreeFormatPartDrArray(int pageNumber)
        {
            int sheetPageID = getSheetPageID(pageNumber);
            return sheetInfoEntity.GetPartsToTargetCategoryType(sheetPageID, Enums.MarkGroupType.FreeDescriptive);
        }

        public DataRow getFrameLessgradeClassNumbePartDr(int pageNumber, int partID)
        {
            int sheetPageID = getSheetPageID(pageNumber);
            return sheetInfoEntity.GetFrameLessgradeClassNumbePartDr(pageNumber, partID, sheetPageID);
        }

        public IEnumerable<DataRow> getFrameLessgradeClassNumbePartDr(int pageNumber)
        {
            int sheetPageID = getSheetPageID(pageNumber);
            return sheetInfoEntity.GetFrameLessgradeClassNumbePartDr(pageNumber, sheetPageID);

        }


        /// <summary>
        /// Builds a LocationAdjuster that relates the base sheet's adjust points to the points
        /// found on this page's scanned correct-answer image. The image row is picked by position
        /// (pageNumber - 1), so page 2 uses the second image row and the image list must follow
        /// page order.
        /// </summary>
        public LocationAdjuster getAdjustPoint(int pageNumber, bool reverseFlag)
        {
            int sheetPageID = getSheetPageID(pageNumber);
            IEnumerable<DataRow> partDrArray = sheetInfoEntity.GetPartsToTargetCategoryType(sheetPageID, Enums.MarkGroupType.FreeDescriptive);
            DataRow sheetPage_dr = sheetInfoEntity.GetSheetPage(sheetPageID);
            IEnumerable<DataRow> baseAdjustPoint_drArray = sheetInfoEntity.GetAdjustPoint(sheetPage_dr.Field<object>("identifier").ToString(), sheetPage_dr.Field<long>("SheetID"));
            var iifDrArray = (scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames();
            var iifDr = iifDrArray.ToArray()[pageNumber - 1];
            var iifapDrArray = scannedDataEntity.GetImageAdjustPoint(Convert.ToInt32(iifDr["imageFileOrderNumber"]));

            LocationAdjuster retAdjuster;
            // With reverseFlag, the scanned points are passed first; this is the direction used to
            // carry question areas drawn on the scan onto the base sheet. Only in that case are
            // image points whose imageAdjustPointID is null or empty left out.
            if (reverseFlag)
            {
                var fixedIifapDrArray = iifapDrArray.AsEnumerable().Where(r => r["imageAdjustPointID"].ToString() != "");
                retAdjuster = LocationAdjuster.NewLocationAdjuster(fixedIifapDrArray, baseAdjustPoint_drArray, sheetPage_dr.Field<double>("width"), sheetPage_dr.Field<double>("height"), scannedDataEntity.isFrameLess);
            }
            else
            {
                retAdjuster = LocationAdjuster.NewLocationAdjuster(baseAdjustPoint_drArray, iifapDrArray, sheetPage_dr.Field<double>("width"), sheetPage_dr.Field<double>("height"), scannedDataEntity.isFrameLess);
            }

            return retAdjuster;



        }

        /// <summary>
        /// 遷移先フォームで使用される、作成したオリジナル自由様式のリストを引数から作成しています
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="sheetType"></param>
        /// <returns></returns>
        public string[] getCustomFreeFormatFileNamesSameSheetType(string directoryPath, string sheetType)
        {
            // Returns full paths, not bare names, of the matching files. Returns null when
            // directoryPath does not exist.
            if (Directory.Exists(directoryPath))
            {
                string[] filePathes = Directory.GetFiles(outputFileDirectoryPath);
                List<string> fileNames = new List<string>();

                //現在の添削シートの自由様式部分を除いた正規表現
                string reg_ignoreEditingFileName = sheetType;
                // "_[\w]+" removes everything from the first underscore on, because \w also
                // matches underscores. "ABC_v2_x" becomes "ABC", so the prefix test below accepts
                // "ABC_v2.sssetting", "ABC_other.sssetting" and "ABCD.txt" alike.
                reg_ignoreEditingFileName = Regex.Replace(reg_ignoreEditingFileName, "_[\\w]+", "");


                for (int i = 0; i < filePathes.Length; i++)
                {
                    string currentFileName = Path.GetFileNameWithoutExtension(filePathes[i]);
                    if (Regex.IsMatch(currentFileName, "^" + reg_ignoreEditingFileName))
                    {
                        fileNames.Add(filePathes[i]);
                    }
                }

                // The list is copied into an array of exactly its size.
                string[] retFileNames = new string[fileNames.Count];
                for (int i = 0; i < fileNames.Count; i++)
                {
                    retFileNames[i] = fileNames[i];
                }
                return retFileNames;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 遷移先フォームで使用される、作成したオリジナル自由様式のリストを引数から作成しています
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public string[] getCustomFreeFormatFileNames(string directoryPath)
        {
            // Returns the names, without extension, of every file in the output directory,
            // whatever the extension; null when directoryPath does not exist.
            if (Directory.Exists(directoryPath))
            {
                string[] filePathes = Directory.GetFiles(outputFileDirectoryPath);
                List<string> fileNames = new List<string>();

                for (int i = 0; i < filePathes.Length; i++)
                {
                    string currentFileName = Path.GetFileNameWithoutExtension(filePathes[i]);
                    fileNames.Add(currentFileName);
                }
                string[] retFileNames = new string[fileNames.Count];
                for (int i = 0; i < fileNames.Count; i++)
                {
                    retFileNames[i] = fileNames[i];
                }
                return retFileNames;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 遷移先フォームで使用される、作成したオリジナル自由様式のリスト(最新日付の設定のみ)を引数から作成しています
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public string[] getCustomFreeFormatFileNames_NewFile(string directoryPath)
        {
            // Finds the single newest .sssetting file by comparing the second underscore-separated
            // part of each name as a string. Between "ABC_0002_x" and "ABC_0010_y", "0010" wins,
            // which matches numeric order only when that part has fixed-width digits. In
            // "ABC_v2.sssetting" the part is "v2.sssetting", extension included. Names without an
            // underscore are ignored.
            if (Directory.Exists(directoryPath))
            {
                string newSettingFileName = null;
                string newDateStr = "";

                //選択された取込設定のディレクトリからファイル一覧を取得する
                var files = new DirectoryInfo(directoryPath).EnumerateFiles("*.sssetting");

                // ファイル一覧より、一番新しい日付ファイルを判定する
                foreach (var file in files)
                {
                    if (!(string.IsNullOrEmpty(file.Name)))
                    {
                        string[] splitedFileName = file.Name.Split('_');
                        if (splitedFileName.Length > 1)
                        {
                            // The first candidate is taken as is. A later file replaces it only
                            // when its part sorts strictly after, so on a tie the file seen first
                            // is kept.
                            if (newDateStr == "")
                            {
                                newSettingFileName = file.Name;
                                newDateStr = splitedFileName[1];
                            }
                            else
                            {
                                if (string.Compare(splitedFileName[1], newDateStr) > 0)
                                {
                                    newSettingFileName = file.Name;
                                    newDateStr = splitedFileName[1];
                                }
                            }

                        }
                    }
                }

                //ファイル一覧を作成する
                List<string> fileNames = new List<string>();
                // The extension is stripped so the result can serve as a sheet type. The array
                // holds one name or none.
                if (newSettingFileName != null)
                {
                    string fileName = Path.GetFileNameWithoutExtension(newSettingFileName);
                    fileNames.Add(fileName);
                }


                string[] retFileNames = new string[fileNames.Count];
                for (int i = 0; i < fileNames.Count; i++)
                {
                    retFileNames[i] = fileNames[i];
                }
                return retFileNames;
            }
            else
            {
                return null;
            }
        }

        public string customFreeFormatSheetDirectory()
        {
            return outputFileDirectoryPath;
        }

        public SheetInfoEntity getSheetInfoEntity()
        {
            return sheetInfoEntity;
        }

        public ScannedDataEntity getScannedDataEntity()
        {
            return scannedDataEntity;
        }

        /// <summary>
        /// Frameless area table set by the caller. Parts, score areas and the scan-data mapping
        /// read it, and its partID column is written back while parts are built.
        /// </summary>
        public DataTable FrameLessDt
        {
            get { return _frameLessDt; }
            set { _frameLessDt = value; }
        }

        public bool IsFrameLess
        {
            get { return _isFrameLess; }
            set { _isFrameLess = value; }
        }

        /// <summary>
        /// Read only while frameless parts are being built and isPreInstall is true. Its rows are
        /// assigned to pages by areaIsFaceSide.
        /// </summary>
        public DataTable PreInstallDt
        {
            get { return _preInstallDt; }
            set { _preInstallDt = value; }
        }

        /// <summary>
        /// Checks the setting name and question table, then writes the new definition file and
        /// records newSheetType; on a rename it also removes the previous file.
        /// </summary>
        public void OutputCustomFreeSheetInfo(string settingName, DataTable questionSettingDt, List<string> CategoryDisplayNameList, List<long> sheetPageAngleList, bool isCopy)
        {
            // An empty name, or one with an invalid file-name character, ends the call without
            // writing or reporting anything; checkOutputSetting produces the message instead.
            if (checkFormatForSettingName(settingName))
            {
                // The new sheet type is the first sheet type's base name, "_" and the setting
                // name. "ABC_old" with setting "v2" gives "ABC_v2" and the file
                // "ABC_v2.sssetting".
                string sheetName = SheetTypes[0];
                sheetName = Regex.Replace(sheetName, "_[\\w]+", "");


                string newSuffix = sheetName + "_" + settingName;

                // The newest free-format file is reloaded into freeFormatSheetInfoEntity so the ID
                // counters start above every ID it already uses. If the directory is missing here,
                // the entity from an earlier call, or null, remains.
                if (Directory.Exists(outputFileDirectoryPath))
                {
                    FreeFormatSheetTypes = getCustomFreeFormatFileNames_NewFile(outputFileDirectoryPath);

                    string customSheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");
                    freeFormatSheetInfoEntity = createSheetInfoEntity(ConnStringSheetInfo, customSheetDirectoryPath, FreeFormatSheetTypes, SheetInfoSettingDBType);
                }

                string outputFilePath = "";
                outputFilePath = Path.Combine(outputFileDirectoryPath, newSuffix + ".sssetting");

                string errorStr = "";
                // Only the returned bool gates the write; the messages collected in errorStr are
                // not used here.
                if (checkFormatQuestionSetting(questionSettingDt, CategoryDisplayNameList, ref errorStr))
                {
                    OutputCustomFreeFormatDataSet(settingName, questionSettingDt, ConnStringSheetInfo, SheetInfoSettingDBType, outputFilePath, sheetPageAngleList, isCopy);
                    newSheetType = newSuffix;
                    //ファイル保存時、保存ダイアログで上書き確認すると
                    //「別のプロセスで使用されているため、プロセスはファイルにアクセスできません。」と例外が発生するケースがあってしまったため、以下に退避
                    if (!isCopy)
                    {
                        // On a rename (not a copy), the previous sheet type's file is deleted
                        // after the new file is written, leaving one file. When the name is
                        // unchanged, the file was just overwritten and is kept.
                        if (SheetTypes != null && SheetTypes.Length > 0 && SheetTypes[0] != newSuffix)
                        {
                            string deleteSheetPath = Path.Combine(outputFileDirectoryPath, SheetTypes[0] + ".sssetting");
                            if (File.Exists(deleteSheetPath))
                            {
                                File.Delete(deleteSheetPath);
                            }
                        }
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// 概要：設問名、設問タイプの変更内容を保存するメソッドになります。
        /// </summary>
        /// <param name="questionSettingDt"></param>
        /// <param name="CategoryDisplayNameList"></param>
        /// <param name="sheetPageAngleList"></param>
        /// <param name="sheetTypes"></param>
        public void UpdateCustomFreeSheetInfo(DataTable questionSettingDt, List<string> CategoryDisplayNameList, List<long> sheetPageAngleList, string[] sheetTypes)
        {
            // Rewrites the current sheet type's file in place with the renamed questions. Unlike
            // OutputCustomFreeSheetInfo, it renumbers no IDs and runs no validation. The
            // definition is loaded from the sheetTypes argument, but the target path uses the
            // first element of SheetTypes.
            string sheetName = SheetTypes[0];

            string customSheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");
            SheetInfoEntity tmpFreeFormatSheetInfoEntity = createSheetInfoEntity(ConnStringSheetInfo, customSheetDirectoryPath, sheetTypes, SheetInfoSettingDBType);


            string outputFilePath = "";
            outputFilePath = Path.Combine(outputFileDirectoryPath, sheetName + ".sssetting");

            UpdateMarkCategoryName(questionSettingDt, outputFilePath, tmpFreeFormatSheetInfoEntity);
        }

        public void UpdateMarkCategoryName(DataTable questionSettingDt, string outputFilePath, SheetInfoEntity tmpFreeFormatSheetInfoEntity)
        {
            // Edits a copy of the loaded DataSet. A MarkCategory whose displayName equals some
            // row's oldGroupName takes that row's category_displayCategoryName, and with several
            // matches the first wins. For example, "Q1" with a row of oldGroupName "Q1" and new
            // name "Essay" becomes "Essay"; categories with no match keep their name.
            DataSet dataSet = tmpFreeFormatSheetInfoEntity.CopyDataSet();
            //MarkCategoryは自由様式設問の
            DataTable markCateogryTable = dataSet.Tables["MarkCategory"];
            foreach (DataRow markCateogryDr in markCateogryTable.Rows)
            {
                var queryRows = questionSettingDt.AsEnumerable().Where(r => r.Field<string>("oldGroupName") == markCateogryDr.Field<string>("displayName"));
                if (queryRows.Count() > 0)
                {
                    markCateogryDr.SetField("displayName", queryRows.First().Field<string>("category_displayCategoryName"));
                }
            }

            string tempPath = "";

            // The XML goes to a fresh temp file and is then copied over the target with overwrite,
            // so a failing WriteXml leaves the old file untouched. The finally block removes the
            // temp file whether or not the copy succeeded.
            try
            {
                //Windowsが選択した一時ディレクトリに一時ファイルの名前を返す。
                //ファイル名は一意でファイルのサイズは0になる。
                tempPath = Path.GetTempFileName();

                //出力する
                dataSet.WriteXml(tempPath);

                //これで履歴ファイルは完成なので、インプットファイルを上書きする。
                File.Copy(tempPath, outputFilePath, true);
            }
            finally
            {
                //最後に一時ファイルを削除
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        /// <summary>
        /// Runs the name and question checks without writing and returns the collected text, which
        /// is empty when nothing was found. As side effects it creates the output directory if
        /// missing and refreshes FreeFormatSheetTypes.
        /// </summary>
        public string checkOutputSetting(string settingName, List<string> CategoryDisplayNameList, DataTable questionSettingDt)
        {
            string errorStr = "";


            if (checkFormatForSettingName(settingName))
            {
                string sheetName = SheetTypes[0];
                sheetName = Regex.Replace(sheetName, "_[\\w]+", "");


                string newSuffix = sheetName + "_" + settingName;

                if (!Directory.Exists(outputFileDirectoryPath))
                {
                    // 作成する自由様式ファイルのディレクトリ作成
                    Directory.CreateDirectory(outputFileDirectoryPath);
                }

                FreeFormatSheetTypes = getCustomFreeFormatFileNames_NewFile(outputFileDirectoryPath);


                string outputFilePath = "";
                outputFilePath = Path.Combine(outputFileDirectoryPath, newSuffix + ".sssetting");


                // The bool result is ignored here; only the text appended to errorStr matters.
                checkFormatQuestionSetting(questionSettingDt, CategoryDisplayNameList, ref errorStr);
            }
            else
            {
                // An invalid setting name is reported on its own, and the question checks are not
                // run.
                errorStr += @"設定名に不適切な文言が含まれています。";
                return errorStr;
            }

            return errorStr;
        }





        /// <summary>
        /// 設定名チェック
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        private bool checkFormatForSettingName(string settingName)
        {
            // Returns false for an empty name or one containing any character from
            // Path.GetInvalidFileNameChars, such as '/' or the null character; otherwise true.
            bool retFlag = true;
            if (settingName.Length == 0)
            {
                return false;
            }

            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                if (settingName.Contains(invalidChar))
                {
                    return false;
                }
            }
            return retFlag;
        }

        /// <summary>
        /// 不正な文字を削除
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string replaceImvalidFileNameChars(string fileName)
        {
            string retFileName = fileName;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                retFileName = retFileName.Replace(invalidChar.ToString(), "");
            }
            return retFileName;
        }


        /// <summary>
        /// 設問情報に正しくデータが保存されているか検証する
        /// </summary>
        /// <param name="questionSettingDt"></param>
        /// <returns></returns>
        private bool checkFormatQuestionSetting(DataTable questionSettingDt, List<string> CategoryDisplayNameList, ref string errorStr)
        {
            // Validates the question table and appends one block of messages to errorStr for each
            // kind of problem. Only a blank name or a null or empty table returns false. Special
            // characters, reserved names, duplicates, clashes with mark-sheet names and case-only
            // duplicates are reported only through errorStr, and the result stays true.
            bool retFlag = true;
            List<string> errorDuplicationList = new List<string>();
            List<string> errorMarkTypeUsingName = new List<string>();
            List<string> specialNameList = new List<string>();
            List<string> specialCharacterNameList = new List<string>();

            List<string> questionNameList = new List<string>();



            // Reserved question names, compared exactly as typed, without narrowing.
            questionNameList.Add("氏名");
            questionNameList.Add("得点");

            //全角半角スペースが含まれていた時の対策として、半角スペースで統一します
            DataTable questionSettingDtEncoded = questionSettingDt.Copy();
            // Names in this working copy are narrowed with StrConv Narrow under locale 1041
            // (Japanese), which turns full-width letters, digits and spaces into half-width ones.
            // "Ｑ１" and "Q1" therefore compare equal below.
            foreach (DataRow row in questionSettingDtEncoded.Rows)
            {
                row["category_displayCategoryName"] = Strings.StrConv(row["category_displayCategoryName"].ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
            }

            // Existing category names are narrowed the same way, so the mark-sheet clash test
            // compares like with like.
            var questionSettingDt_encoded = new List<string>();
            foreach (var questionName in CategoryDisplayNameList)
            {
                questionSettingDt_encoded.Add(Strings.StrConv(questionName, Microsoft.VisualBasic.VbStrConv.Narrow, 1041));
            }

            if (questionSettingDt != null && questionSettingDt.Rows.Count > 0)
            {
                for (int i = 0; i < questionSettingDt.Rows.Count; i++)
                {
                    DataRow dr = questionSettingDt.Rows[i];

                    string questionName = dr["category_displayCategoryName"].ToString();
                    // A name that is empty or only whitespace ends the check at once with a single
                    // message, and anything collected for earlier rows is dropped.
                    if (questionName.Trim().Length == 0)
                    {
                        errorStr += "設問名に空白が存在します。";
                        return false;
                    }

                    //特殊文字の一覧
                    if (SpecialCharacterChecker.ExistSpecialCharacter_forQuestionName(questionName))
                    {
                        specialCharacterNameList.Add(questionName);
                    }

                    // Reserved names are listed once and skip the duplicate and mark-sheet tests.
                    if (questionNameList.Contains(questionName))
                    {
                        if (!specialNameList.Contains(questionName))
                        {
                            specialNameList.Add(questionName);
                        }
                    }
                    else
                    {
                        string normalizedQuestionName = Strings.StrConv(questionName, Microsoft.VisualBasic.VbStrConv.Narrow, 1041);


                        // The Select is case-sensitive, so "q1" and "Q1" are not exact duplicates;
                        // they are caught later, ignoring case. Single quotes are doubled to keep
                        // the filter literal valid. More than one hit means the narrowed name
                        // occurs twice: "Q1" and "Ｑ１" both narrow to "Q1" and both are reported.
                        questionSettingDtEncoded.CaseSensitive = true;
                        DataRow[] queryRows = questionSettingDtEncoded.Select("[category_displayCategoryName] = '" + normalizedQuestionName.Replace("'", "''") + "'");
                        if (queryRows.Length > 1 && !errorDuplicationList.Contains(questionName))
                        {
                            errorDuplicationList.Add(questionName);
                        }

                        // A narrowed match with any existing category name blocks the question
                        // name.
                        if (questionSettingDt_encoded.Contains(normalizedQuestionName) && !errorMarkTypeUsingName.Contains(questionName))
                        {
                            errorMarkTypeUsingName.Add(questionName);
                        }

                    }
                }

                // Each non-empty list adds a header message followed by one name per line, in the
                // order the rows were seen.
                if (specialCharacterNameList.Count > 0)
                {
                    errorStr += "\r\n";
                    errorStr += @"設問名に次の特殊文字は使用できません。( ) { } [ ] < > "" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @ タブ";
                    foreach (string errorKey in specialCharacterNameList)
                    {
                        errorStr += "\r\n";
                        errorStr += errorKey;
                    }
                    errorStr += "\r\n";
                }

                //使用できない文字の一覧
                if (specialNameList.Count > 0)
                {
                    errorStr += "\r\n";
                    errorStr += @"設問名に利用できない文字列が存在します。";
                    foreach (string errorKey in specialNameList)
                    {
                        errorStr += "\r\n";
                        errorStr += errorKey;
                    }
                    errorStr += "\r\n";
                }

                //重複対策対象の一覧
                //重複処理を行わない場合でも、大文字と小文字を利用した場合、シートパーサでハンドリング不能で対策ページにアクセスできなくなるため重複対象を集約して対応する。

                if (errorDuplicationList.Count > 0)
                {
                    errorStr += "\r\n";
                    errorStr += @"設問名に重複が存在します。";
                    foreach (string errorKey in errorDuplicationList)
                    {
                        errorStr += "\r\n";
                        errorStr += errorKey;
                    }
                    errorStr += "\r\n";
                }

                if (errorMarkTypeUsingName.Count > 0)
                {
                    errorStr += "\r\n";
                    errorStr += @"以下の設問名はマークシートで使用されているため設定できません。";
                    foreach (string errorKey in errorMarkTypeUsingName)
                    {
                        errorStr += "\r\n";
                        errorStr += errorKey;
                    }
                    errorStr += "\r\n";

                }

                // Case-only duplicates are searched only among names not already reported as exact
                // duplicates.
                var duplicateIgnoreCaseList = CheckAndNotifyDuplicateIgnoreCase(questionSettingDt, errorDuplicationList);
                if (duplicateIgnoreCaseList != null && duplicateIgnoreCaseList.Count > 0)
                {
                    errorStr += "\r\n";
                    errorStr += @"設問名に大文字と小文字は同時に設定できません。";

                    // リスト項目を改行で連結する
                    string joinedString = string.Join("\r\n", duplicateIgnoreCaseList);

                    errorStr += "\r\n" + joinedString + "\r\n" + @"どちらかのみ設定してください。";

                }


            }
            else
            {
                // A null or empty question table is reported as an error on its own.
                errorStr += "添削解答欄が一つも存在しません。";
                return false;
            }


            return retFlag;
        }

        /// <summary>
        /// 渡されたDataTableから大文字・小文字を同視して重複しているスペース除去した値を公文字区別を処理し、重複しているものをリストで返却する。
        /// </summary>
        /// <param name="questionSettingDt"></param>
        /// <param name="duplicationQuestionNameList"></param>
        /// <returns></returns>
        private List<string> CheckAndNotifyDuplicateIgnoreCase(DataTable questionSettingDt, List<string> duplicationQuestionNameList)
        {
            // Groups the raw names with StringComparer.OrdinalIgnoreCase, skipping empty names and
            // those in duplicationQuestionNameList. Each group of two or more comes back joined
            // with ", ": "abc", "ABC" and "x" give the single entry "abc, ABC". Names are not
            // narrowed here, so "ａｂｃ" and "ABC" do not group.
            var duplicateKeys = questionSettingDt.AsEnumerable().Select(row => row.Field<string>("category_displayCategoryName")).Where(value => !string.IsNullOrEmpty(value) && !duplicationQuestionNameList.Contains(value))
                                                                .ToList()
                                                                .GroupBy(value => value, StringComparer.OrdinalIgnoreCase) // 大文字と小文字を無視してグループ化
                                                                .Where(group => group.Count() > 1) // 重複しているグループのみを取得
                                                                .Select(group => string.Join(", ", group)) // 重複しているグループのキーを取得
                                                                .ToList();

            return duplicateKeys;
        }

        /// <summary>
        /// 設定情報を出力する。
        /// </summary>
        /// <param name="questionSettingDt"></param>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="targetDB"></param>
        /// <param name="outputFilePath"></param> 
        public void OutputCustomFreeFormatDataSet(string settingName, DataTable questionSettingDt, string connStringSheetInfo, BaseDAO.DBType targetDB, string outputFilePath, List<long> sheetPageAngleList, bool isCopy)
        {
            // Needs freeFormatSheetInfoEntity loaded, as OutputCustomFreeSheetInfo does, because
            // ID numbering reads its maximum IDs. The DataSet from CloneDataSet goes to
            // CreateCustomSheetInfoDataSet with the frameless flag, and edit_SheetInfoTable_Sheet
            // fills every table before anything is written.
            DataSet baseSheetInfoEntity_ds = sheetInfoEntity.CloneDataSet();

            CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet = new CreateCustomSheetInfoDataSet(baseSheetInfoEntity_ds, this.IsFrameLess);

            edit_SheetInfoTable_Sheet(ref createCustomSheetInfoDataSet, baseSheetInfoEntity_ds, settingName, questionSettingDt, connStringSheetInfo, targetDB, sheetPageAngleList, isCopy);


            string tempPath = "";

            // Uses the same temp-file-then-copy write as UpdateMarkCategoryName: the target is
            // replaced only after WriteXml has finished, and the temp file is removed either way.
            try
            {
                //Windowsが選択した一時ディレクトリに一時ファイルの名前を返す。
                //ファイル名は一意でファイルのサイズは0になる。
                tempPath = Path.GetTempFileName();

                //出力する
                createCustomSheetInfoDataSet.WriteXml(tempPath);

                //これで履歴ファイルは完成なので、インプットファイルを上書きする。
                File.Copy(tempPath, outputFilePath, true);
            }
            finally
            {
                //最後に一時ファイルを削除
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        #region SheetInfoTable

        private void edit_SheetInfoTable_Sheet(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet baseSheetInfoEntity_ds, string settingName, DataTable questionSettingDt, string connStringSheetInfo, BaseDAO.DBType targetDB, List<long> sheetPageAngleList, bool isCopy)
        {
            DataRow[] sheetDrArray = sheetInfoEntity.GetSheets();
            //一時的に対処しています
            NewSheetID = getIncrementIDForSheet();
            // Each counter starts at the larger of 200000000 and that table's largest ID in the
            // newest free-format file, so the new file's IDs follow those already in use. The
            // MarkArea and MarkUnit counters are reseeded only for non-frameless output; frameless
            // output continues from their current values.
            NewSheetPageID = getIncrementIDForSheetPage();
            NewMarkCategoryID = getIncrementIDForMarkCategory();
            if (!this.IsFrameLess)
            {
                NewMarkAreaID = getIncrementIDForMarkArea();
                NewMarkUnitID = getIncrementIDForMarkUnit();
            }
            NewPartID = getIncrementIDForPart();
            // The combo tables are created fresh for each output, so no mapping carries over from
            // an earlier call.
            partIDComboDt = getIDComboTable();
            categoryIDComboDt = getIDComboTable();
            sheetPageIDComboDt = getIDComboTable();

            for (int i = 0; i < sheetDrArray.Length; i++)
            {
                DataRow sheetDr = sheetDrArray[i];
                long tmpSheetID = sheetDr.Field<long>("ID");

                string sheetType = sheetDr.Field<string>("type");

                //文末に_[\w]+が存在すれば除外する。左の正規表現の条件を満たしていた場合はそのまま元の文字列を残す。
                string replaceSheetType = Regex.Replace(sheetType, "_[\\w]+", "");

                // Uses the same base-name rule as the file name: "ABC_old" with setting "v2" gives
                // "ABC_v2", matching newSheetType.
                string sheetTypeWithSettingName = replaceSheetType + "_" + settingName;

                // The sheet row gets the next ID and keeps the base sheet's model, class, page
                // count and side count.
                NewSheetID++;
                createCustomSheetInfoDataSet.AddSheetPageRow(NewSheetID, sheetTypeWithSettingName, sheetDr.Field<string>("model"), sheetDr.Field<string>("class"), sheetDr.Field<long>("sheetPageCount"), sheetDr.Field<long>("sheetSideCount"));

                // Sheet-level options are retargeted to the new sheet ID before the pages are
                // built.
                edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.Sheet, tmpSheetID, NewSheetID);

                edit_SheetInfoTable_SheetPage(ref createCustomSheetInfoDataSet, baseSheetInfoEntity_ds, tmpSheetID, NewSheetID, connStringSheetInfo, targetDB, questionSettingDt, sheetPageAngleList, isCopy);
            }
        }

        private void edit_SheetInfoTable_OptionValue(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, Enums.Attribute att, long baseTargetID, long newTargetID)
        {
            // Copies every option of the base row to the new target ID, keeping optionValueID and
            // attribute. A parentSheetPageID value is translated through sheetPageIDComboDt: with
            // a combo row mapping old 35 to new 200000012, "35" becomes "200000012".
            DataRow[] ovDrArray = sheetInfoEntity.GetOptionValueRows(att, (int)baseTargetID);



            if (ovDrArray != null && ovDrArray.Length != 0)
            {

                foreach (DataRow ovDr in ovDrArray)
                {
                    switch (ovDr.Field<string>("optionName"))
                    {
                        case "parentSheetPageID":
                            //親シートページIDは新しく採番したシートページIDに置き換える
                            long oldSheetPageID = Convert.ToInt64(ovDr.Field<string>("optionValue"));

                            // First throws when the referenced page has not been recorded yet, so
                            // a page must be registered before any option that refers to it is
                            // copied.
                            long parentSheetPageID = sheetPageIDComboDt.AsEnumerable().First(r => r.Field<long>(oldID_IDComboColumnName) == oldSheetPageID).Field<long>(newID_IDComboColumnName);

                            createCustomSheetInfoDataSet.AddOptionValueRow(ovDr.Field<long>("optionValueID"), ovDr.Field<long>("attribute"), newTargetID, ovDr.Field<string>("optionName"), parentSheetPageID.ToString());
                            break;

                        default:
                            createCustomSheetInfoDataSet.AddOptionValueRow(ovDr.Field<long>("optionValueID"), ovDr.Field<long>("attribute"), newTargetID, ovDr.Field<string>("optionName"), ovDr.Field<string>("optionValue"));
                            break;
                    }
                }
            }
        }

        private DataTable getIDComboTable()
        {
            // Returns an empty table with newID (long), oldID (long) and settingIndex (int). The
            // same schema serves pages, categories and parts.
            DataTable ret = new DataTable();
            ret.Columns.Add(newID_IDComboColumnName, typeof(long));
            ret.Columns.Add(oldID_IDComboColumnName, typeof(long));
            ret.Columns.Add(settingIndex_IDComboColumnName, typeof(int));
            return ret;
        }

        private void edit_SheetInfoTable_SheetPage(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetID, long newSheetID, string connStringSheetInfo, BaseDAO.DBType targetDB, DataTable questionSettingDt, List<long> sheetPageAngleList, bool isCopy)
        {
            DataRow[] sheetPageDrArray = sheetInfoEntity.GetSheetPages((int)baseSheetID); //一時的にint変換しています

            List<long> oldSheetPageIDList = new List<long>();
            List<long> newSheetPageIDList = new List<long>();
            List<LocationAdjuster> locAdjusterList = new List<LocationAdjuster>();
            // Running order number for frameless category score areas, shared by every page of the
            // sheet through ref.
            long categoryScoreOrderNumber = 0; //得点（数字)の設問順を設定

            for (int i = 0; i < sheetPageDrArray.Length; i++)
            {
                DataRow sheetPageDr = sheetPageDrArray[i];
                NewSheetPageID++;
                // The page angle is taken from sheetPageAngleList by position, so the list needs
                // one entry per page in the same order; the other columns are copied from the base
                // page.
                createCustomSheetInfoDataSet.AddSheetPageRow(NewSheetPageID, newSheetID, sheetPageDr.Field<string>("isFaceSide"), sheetPageDr.Field<string>("size"), sheetPageDr.Field<double>("width"), sheetPageDr.Field<double>("height"), sheetPageAngleList[i], sheetPageDr.Field<string>("identifier"), sheetPageDr.Field<long>("identifierID"), sheetPageDr.Field<long>("pageNumber"));

                // The old-to-new page pair is recorded before the page's options are copied, which
                // lets parentSheetPageID options on this page resolve.
                DataRow comboRow = sheetPageIDComboDt.NewRow();
                comboRow[newID_IDComboColumnName] = NewSheetPageID;
                comboRow[oldID_IDComboColumnName] = sheetPageDr.Field<long>("ID");
                sheetPageIDComboDt.Rows.Add(comboRow);


                // For each page, the steps run in this order: options, adjust points, copied
                // categories with their parts, the identifier (non-frameless only), then score
                // areas.
                edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.SheetPage, sheetPageDr.Field<long>("ID"), NewSheetPageID);
                edit_SheetInfoTable_Map_SheetPage_AdjustPoint(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, sheetPageDr.Field<long>("ID"), NewSheetPageID);
                edit_SheetInfoTable_MarkCategory(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, sheetPageDr.Field<long>("ID"), NewSheetPageID, connStringSheetInfo, targetDB, questionSettingDt, sheetPageAngleList);

                if (!(this.IsFrameLess))
                {
                    //フリーフォーマットは登録しない
                    edit_SheetInfoTable_identifier(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, sheetPageDr.Field<long>("identifierID"));
                }
                edit_SheetInfoTable_categoryScoreArea(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, sheetPageDr.Field<long>("ID"), NewSheetPageID, ref categoryScoreOrderNumber);


                //oldSheetPageID、newSheetPageIDは順序が変わらないはずなので同じ要素数であることを期待
                oldSheetPageIDList.Add(sheetPageDr.Field<long>("ID"));
                // The two ID lists grow together, so index n of each belongs to the nth page.
                newSheetPageIDList.Add(NewSheetPageID);
                //投映する際のルールで変形
                LocationAdjuster locAdjuster = getAdjustPoint(i + 1, true);
                // The page number is taken as i + 1. The reversed adjuster later moves question
                // rectangles drawn on that page's scan onto base-sheet coordinates.
                locAdjusterList.Add(locAdjuster);
            }

            // Free-format categories are added once for all pages, after every copied category
            // exists, so their order numbers follow the copied ones. A question picks its page
            // from these lists by areaIsFaceSide minus one.
            this.edit_SheetInfoTable_MarkCategory_FreeFormat(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, newSheetPageIDList, newSheetPageIDList, orderNumber_category, questionSettingDt, sheetPageAngleList, locAdjusterList, isCopy);

            //このメソッドの呼び出し位置は変更しない
            edit_SheetInfoTable_Map_MarkCategory_Part(ref createCustomSheetInfoDataSet);
        }


        //MapTableとSheetPage テーブルは、SheetPage_IDでのつながりなので、途中経過として、旧SheetPage_IDと新SheetPageIDのデータを保存しておき、
        //AdjustPointテーブルのSheetPageIDを更新してもらう。
        private void edit_SheetInfoTable_Map_SheetPage_AdjustPoint(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetID, long newSheetID)
        {
            // The parameters named as sheet IDs hold SheetPage IDs. Map rows link the new page ID
            // to the same adjust point IDs, and the adjust point rows keep their original IDs and
            // geometry.
            DataRow[] baseMap_adjDr = sheetInfoEntity.GetMapSheetPageAdjustPoint((int)baseSheetID);
            for (int i = 0; i < baseMap_adjDr.Length; i++)
            {
                DataRow map_adjDr = baseMap_adjDr[i];
                createCustomSheetInfoDataSet.AddMap_SheetPage_AdjustPointRow(newSheetID, map_adjDr.Field<long>("adjustPointID"));
            }

            DataRow[] adjDrArray = sheetInfoEntity.GetAdjustPoint((int)baseSheetID);
            foreach (DataRow adjDr in adjDrArray)
            {
                createCustomSheetInfoDataSet.AddAdjustPointRow(adjDr.Field<long>("ID"), adjDr.Field<double>("x"), adjDr.Field<double>("y"), adjDr.Field<double>("width"), adjDr.Field<double>("height"));
            }
        }

        private void edit_SheetInfoTable_identifier(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long identifierID)
        {
            // The identifier row keeps its original ID, so pages that refer to it through
            // identifierID still match.
            DataRow identifierDr = sheetInfoEntity.GetIdentifierInfo((int)identifierID);//一時
            createCustomSheetInfoDataSet.AddIdentifierRow(identifierDr.Field<long>("ID"), identifierDr.Field<long>("orientation"), identifierDr.Field<double>("x"), identifierDr.Field<double>("y"), identifierDr.Field<double>("width"), identifierDr.Field<double>("height"), identifierDr.Field<long>("barCount"), identifierDr.Field<double>("difference"));
        }

        //Sheet, SheetPage, Caregory<-categoryScoreArea
        private void edit_SheetInfoTable_categoryScoreArea(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetPageID, long newSheetPageID, ref long categoryScoreOrderNumber)
        {
            DataRow[] catSCoreDr = sheetInfoEntity.GetCategoryScoreArea((int)baseSheetPageID);
            #region frameLess専用の処理を追加
            // Frameless score areas come from the FrameLessDt rows carrying the category-score
            // literal whose areaIsFaceSide equals this page's number, and they replace the base
            // areas read above. With no such row, the method returns and the page gets no score
            // areas.
            if (IsFrameLess)
            {
                DataRow baseSheetPageRow = sheetInfoEntity.GetSheetPage((int)baseSheetPageID);
                DataRow[] catSCoreDrChange = FrameLessDt.AsEnumerable().Where(r => r.Field<string>("category_displayCategoryName") == "④分類項目得点欄を設定する" && r.Field<long>("areaIsFaceSide") == baseSheetPageRow.Field<long>("pageNumber")).ToArray();
                //frameless版では座標変換についてあきらめる
                if (catSCoreDrChange.Length > 0)
                {
                    DataTable tb = new DataTable();
                    tb.Columns.Add("sheetPageID", typeof(long));
                    tb.Columns.Add("X", typeof(double));
                    tb.Columns.Add("Y", typeof(double));
                    tb.Columns.Add("width", typeof(double));
                    tb.Columns.Add("height", typeof(double));
                    tb.Columns.Add("direction", typeof(long));
                    tb.Columns.Add("type", typeof(long));
                    tb.Columns.Add("itemWrap", typeof(long));
                    tb.Columns.Add("aligment", typeof(long));
                    tb.Columns.Add("categoryNumber", typeof(long));
                    tb.Columns.Add("orderNumber", typeof(long));
                    foreach (DataRow drChange in catSCoreDrChange)
                    {
                        double width = drChange.Field<double>("part_Width");
                        double height = drChange.Field<double>("part_Height");
                        long direction = 0;
                        // Direction is 1 when an area is wider than tall: a 100 x 30 area gets 1
                        // and a 30 x 100 area gets 0.
                        if (height < width)
                        {
                            direction = 1;
                        }

                        // Frame-lessの認識時

                        // 得点

                        // 問題でも設定されましたが、ひとつの設問が、ほかの設問より、すべて小さい場合は認識時、ほかの設定問と反対の向きになる現象が、
                        // 発生しました。
                        // このようなときは、方向をそろえるよう、処理を入れました。
                        if (IsFrameLess && !isPreInstall)
                        {
                            // Without pre-install areas, every frameless score area ends up with
                            // direction 1 whatever its shape; with isPreInstall the shape rule
                            // above stands.
                            direction = 1;
                        }
                        DataRow dr = tb.NewRow();
                        dr["sheetPageID"] = newSheetPageID;
                        // Columns are written as "X" and "Y" but read below as "x" and "y".
                        // DataRow name lookup falls back to a case-insensitive match, so both
                        // names reach the same columns.
                        dr["X"] = drChange["part_X"];
                        dr["Y"] = drChange["part_Y"];
                        dr["width"] = width;
                        dr["height"] = height;
                        dr["direction"] = direction;
                        //直線
                        dr["type"] = 0;
                        //集約しない
                        dr["itemWrap"] = 0;
                        //指定なし
                        dr["aligment"] = 0;
                        // categoryNumber and orderNumber come from FrameLessDt when it has those
                        // columns. Otherwise categoryNumber is 0 and orderNumber uses the running
                        // counter: three areas on page 1 get 0, 1 and 2, and the first area on
                        // page 2 gets 3.
                        if (FrameLessDt.Columns.Contains("categoryNumber"))
                        {
                            dr["categoryNumber"] = drChange["categoryNumber"];
                        }
                        else
                        {
                            dr["categoryNumber"] = "0";
                        }

                        if (FrameLessDt.Columns.Contains("orderNumber"))
                        {
                            dr["orderNumber"] = drChange["orderNumber"];
                        }
                        else
                        {
                            dr["orderNumber"] = categoryScoreOrderNumber;
                            categoryScoreOrderNumber += 1;
                        }
                        tb.Rows.Add(dr);
                    }

                    // A Select with no filter returns every built row, so the loop below treats
                    // them like base rows.
                    catSCoreDr = tb.Select();
                }
                else
                {
                    return;
                }
            }
            #endregion
            else
            {
                // Non-frameless pages use the base page's score areas unchanged as the input to
                // the loop.
                catSCoreDr = sheetInfoEntity.GetCategoryScoreArea((int)baseSheetPageID);//一時
            }

            for (int i = 0; i < catSCoreDr.Length; i++)
            {
                DataRow categoryScoreDr = catSCoreDr[i];
                #region 得点欄の角度を変換
                // angleRatio is the base page's sheetAngle minus the sheetAngle in the first row
                // of the output's SheetPage table.
                DataRow baseSheetPageRow = sheetInfoEntity.GetSheetPage((int)baseSheetPageID);
                int baseSheetPageAngle = (int)baseSheetPageRow.Field<long>("sheetAngle");
                DataTable createCustomSheetInfoTable = createCustomSheetInfoDataSet.getTargetTable("SheetPage");
                DataRow createCustomSheetInfoRow = createCustomSheetInfoTable.Rows[0];
                int createCustomSheetInfoAngle = (int)createCustomSheetInfoRow.Field<long>("sheetAngle");
                int angleRatio = baseSheetPageAngle - createCustomSheetInfoAngle;

                long direction = categoryScoreDr.Field<long>("direction");
                double width = categoryScoreDr.Field<double>("width");
                double height = categoryScoreDr.Field<double>("height");
                int aligment = (int)categoryScoreDr.Field<long>("aligment");

                long categoryNumber = categoryScoreDr.Field<long>("categoryNumber");
                long orderNumber = categoryScoreDr.Field<long>("orderNumber");
                //frameless版では作業少なめ
                switch (angleRatio)
                {
                    // A difference of 0 or ±360 leaves everything as it is. A quarter turn swaps
                    // direction 0 and 1, swaps width and height (non-frameless only) and remaps
                    // aligment; a half turn remaps aligment only. Any other difference, such as
                    // 45, throws ArgumentException.
                    case 0:
                    case 360:
                    case -360:
                        break;
                    case 90:
                    case -90:
                    case 270:
                    case -270:
                        if (direction == 0)
                        {
                            direction = 1;
                        }
                        else if (direction == 1)
                        {
                            direction = 0;
                        }

                        if (!this.IsFrameLess)
                        {
                            width = categoryScoreDr.Field<double>("height");
                            height = categoryScoreDr.Field<double>("width");
                        }

                        // For example, base 0 and output 90 give -90, so aligment 0 becomes 1, 1
                        // becomes 3, 2 becomes 0 and 3 becomes 2. Base 90 and output 0 give 90,
                        // which uses the inverse table: 0 to 2, 1 to 0, 2 to 3, 3 to 1.
                        if (angleRatio == -90 || angleRatio == 270)
                        {
                            switch (aligment)
                            {
                                case 0: aligment = 1; break;
                                case 1: aligment = 3; break;
                                case 2: aligment = 0; break;
                                case 3: aligment = 2; break;
                            }
                        }
                        else//case 90、-270
                        {
                            switch (aligment)
                            {
                                case 0: aligment = 2; break;
                                case 1: aligment = 0; break;
                                case 2: aligment = 3; break;
                                case 3: aligment = 1; break;
                            }
                        }
                        break;
                    case 180:
                    case -180:
                        // A half turn mirrors aligment: 0 and 3 swap, and 1 and 2 swap.
                        switch (aligment)
                        {
                            case 0: aligment = 3; break;
                            case 1: aligment = 2; break;
                            case 2: aligment = 1; break;
                            case 3: aligment = 0; break;
                        }
                        break;
                    default:
                        throw new ArgumentException();  //エラー処理
                }

                #endregion
                // Position x and y, type and itemWrap are copied unchanged; only direction, size
                // and aligment follow the rotation.
                createCustomSheetInfoDataSet.AddCategoryScoreArea(newSheetPageID, categoryScoreDr.Field<double>("x"), categoryScoreDr.Field<double>("y"), width, height, direction, categoryScoreDr.Field<long>("type"),
                    categoryScoreDr.Field<long>("itemWrap"), aligment, categoryNumber, orderNumber);
            }
        }


        //Sheet, SheetPage, Caregory<-MarkCategory
        private void edit_SheetInfoTable_MarkCategory(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetPageID, long newSheetPageID, string connStringSheetInfo, BaseDAO.DBType targetDB, DataTable questionSettingDt, List<long> sheetPageAngleList)
        {
            DataRow[] markCategory_drArray = sheetInfoEntity.GetMarkCategories((int)baseSheetPageID);

            for (int i = 0; i < markCategory_drArray.Length; i++)
            {
                DataRow markCategory_dr = markCategory_drArray[i];
                //自由様式関係はコピーをしない
                if (markCategory_dr.Field<long>("markGroupType") == (long)Enums.MarkGroupType.FreeDescriptive)
                {
                    // Free-descriptive categories are skipped here and rebuilt from the question
                    // table in edit_SheetInfoTable_MarkCategory_FreeFormat.
                    continue;
                }


                NewMarkCategoryID++;
                // A copied category keeps every column but gets the next ID and the new page ID;
                // its options, areas and units follow.
                createCustomSheetInfoDataSet.AddMarkCategoryRow(NewMarkCategoryID, markCategory_dr.Field<string>("markCategoryname"), markCategory_dr.Field<string>("displayName"), newSheetPageID, markCategory_dr.Field<long>("readType"), markCategory_dr.Field<long>("orderNumber"), markCategory_dr.Field<string>("markFormat"), markCategory_dr.Field<long>("correctType"), markCategory_dr.Field<string>("correctTypeMatrix"), markCategory_dr.Field<string>("insertZero"), markCategory_dr.Field<string>("zero"), markCategory_dr.Field<string>("foreColor"), markCategory_dr.Field<string>("markGroupName"), markCategory_dr.Field<long>("markGroupType"));
                edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.MarkCategory, markCategory_dr.Field<long>("ID"), NewMarkCategoryID);
                edit_SheetInfoTable_MarkArea(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, markCategory_dr.Field<long>("ID"), NewMarkCategoryID, connStringSheetInfo, targetDB);

                // A combo row with oldID set to the base ID and settingIndex -1 lets the mapping
                // step find the base category's parts.
                DataRow mapMarkCategoryCombo_dr = categoryIDComboDt.NewRow();
                mapMarkCategoryCombo_dr[newID_IDComboColumnName] = NewMarkCategoryID;
                mapMarkCategoryCombo_dr[oldID_IDComboColumnName] = markCategory_dr.Field<long>("ID");
                mapMarkCategoryCombo_dr[settingIndex_IDComboColumnName] = -1;
                categoryIDComboDt.Rows.Add(mapMarkCategoryCombo_dr);
                orderNumber_category++;
            }
            // The page's parts are copied after its categories. Linking them waits until every
            // page is done.
            this.edit_SheetInfoTable_Part(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, baseSheetPageID, newSheetPageID, connStringSheetInfo, targetDB, questionSettingDt, sheetPageAngleList);
        }

        private void edit_SheetInfoTable_MarkCategory_FreeFormat(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, List<long> baseSheetPageIDList, List<long> newSheetPageIDList, int orderNumber, DataTable questionSettingDt, List<long> sheetPageAngleList, List<LocationAdjuster> locAdjusterList, bool isCopy)
        {
            DataTable protoMarkCategory_dt = createCustomSheetInfoDataSet.getTargetTable("MarkCategory");
            if (protoMarkCategory_dt.Rows.Count > 0)
            {
                // When the output already has categories, numbering continues after their largest
                // orderNumber: if copied categories go up to 7, the first question gets 8.
                orderNumber = Convert.ToInt32(protoMarkCategory_dt.Compute("MAX( orderNumber)", null)) + 1;
            }


            for (int i = 0; i < questionSettingDt.Rows.Count; i++)
            {
                DataRow row = questionSettingDt.Rows[i];

                NewMarkCategoryID++;
                int questionNum = i + 1;

                // Questions are named question1, question2 and so on by row position, independent
                // of their page.
                string markCategoryName = "question" + questionNum.ToString();
                // areaIsFaceSide is a 1-based page number, so a value of 2 picks the second entry
                // of the page lists.
                long baseSheetPageID = baseSheetPageIDList[(int)(row.Field<long>("areaIsFaceSide") - 1)];
                long newSheetPageID = newSheetPageIDList[(int)(row.Field<long>("areaIsFaceSide") - 1)];
                // Every question category gets the same fixed attributes: mark-area read type, no
                // correction, the group literal and the free-descriptive group type. Only the
                // name, display name, page and order number vary.
                createCustomSheetInfoDataSet.AddMarkCategoryRow(NewMarkCategoryID, markCategoryName, row.Field<string>("category_displayCategoryName"), newSheetPageID, (long)Enums.ReadType.markArea, orderNumber, "", (long)Enums.CorrectType.noCorrect, "", "FALSE", "FALSE", "#65B64E", "回答", (long)Enums.MarkGroupType.FreeDescriptive);
                orderNumber++;

                // oldID -1 and settingIndex i mark the category as new and tie it to the part
                // created for row i in edit_SheetInfoTable_Part_FreeFormat.
                DataRow mapMarkCategoryCombo_dr = categoryIDComboDt.NewRow();
                mapMarkCategoryCombo_dr[newID_IDComboColumnName] = NewMarkCategoryID;
                mapMarkCategoryCombo_dr[oldID_IDComboColumnName] = -1;
                mapMarkCategoryCombo_dr[settingIndex_IDComboColumnName] = i;
                categoryIDComboDt.Rows.Add(mapMarkCategoryCombo_dr);

                // Each question gets exactly one MarkArea, and that area gets exactly one
                // MarkUnit.
                edit_SheetInfoTable_MarkArea_FreeFormat(ref createCustomSheetInfoDataSet, row, NewMarkCategoryID, markCategoryName, locAdjusterList, isCopy);
            }
            // Parts are created after all categories, in the same row order, so their settingIndex
            // values line up with the categories.
            this.edit_SheetInfoTable_Part_FreeFormat(ref createCustomSheetInfoDataSet, questionSettingDt, sheetPageAngleList, locAdjusterList, isCopy);
        }

        //MarkCategory<-MarkArea
        private void edit_SheetInfoTable_MarkArea(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseMarkCategoryID, long newMarkCategoryID, string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            // Each area keeps all its columns but gets the next MarkArea ID and the new category
            // ID; its options and units follow.
            DataRow[] markArea_drArray = sheetInfoEntity.GetMarkAreas((int)baseMarkCategoryID);

            for (int i = 0; i < markArea_drArray.Length; i++)
            {
                DataRow markArea_dr = markArea_drArray[i];
                NewMarkAreaID++;
                createCustomSheetInfoDataSet.AddMarkAreaRow(NewMarkAreaID, newMarkCategoryID, markArea_dr.Field<string>("markAreaName"), markArea_dr.Field<string>("displayName"), markArea_dr.Field<long>("orderNumber"), markArea_dr.Field<string>("hasBackGroundColor"), markArea_dr.Field<long>("valueType"));
                edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.MarkArea, markArea_dr.Field<long>("ID"), NewMarkAreaID);

                edit_SheetInfoTable_MarkUnit(ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, markArea_dr.Field<long>("ID"), NewMarkAreaID, connStringSheetInfo, targetDB);
            }
        }

        //MarkArea<-MarkUnit
        private void edit_SheetInfoTable_MarkUnit(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseMarkAreaID, long newMarkAreaID, string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            // Each unit keeps its geometry, value and type under the next MarkUnit ID, and its
            // options are retargeted.
            DataRow[] markUnit_drArray = sheetInfoEntity.GetMarkUnits((int)baseMarkAreaID);

            for (int i = 0; i < markUnit_drArray.Length; i++)
            {
                DataRow markUnit_dr = markUnit_drArray[i];
                NewMarkUnitID++;
                createCustomSheetInfoDataSet.AddMarkUnitRow(NewMarkUnitID, newMarkAreaID, markUnit_dr.Field<double>("x"), markUnit_dr.Field<double>("y"), markUnit_dr.Field<double>("width"), markUnit_dr.Field<double>("height"), markUnit_dr.Field<string>("markValue"), markUnit_dr.Field<string>("hasBackGroundColor"), markUnit_dr.Field<long>("orderNumber"), markUnit_dr.Field<long>("type"));
                edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.MarkUnit, markUnit_dr.Field<long>("ID"), NewMarkUnitID);

            }
        }


        private void edit_SheetInfoTable_Part(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetPageID, long newSheetPageID, string connStringSheetInfo, BaseDAO.DBType targetDB, DataTable questionSettingDt, List<long> sheetPageAngleList)
        {
            //文字列項目、PartもMarkCategoryとのつながりの変更が必要になるので、afterPartIDに直す
            Enums.MarkGroupType targetGroupType = Enums.MarkGroupType.answer;

            DataRow sheetPageDr = sheetInfoEntity.GetSheetPage((int)baseSheetPageID);
            long sheetPageAngle = sheetPageDr.Field<long>("sheetAngle");
            // The scan angle is chosen by page number, so page 2 uses sheetPageAngleList[1].
            long scannedImageAngle = sheetPageAngleList[(int)sheetPageDr.Field<long>("pageNumber") - 1];

            bool isNecessaryPartReconstruction = false;
            long angleRatio = Math.Abs(scannedImageAngle - Math.Abs(sheetPageAngle));
            List<DataRow> partDrList = new List<DataRow>();
            List<DataRow> frameLessOptionValueDrList = new List<DataRow>();
            if (IsFrameLess)
            {
                // Frameless pages get parts built from FrameLessDt and PreInstallDt, and
                // frameLess_SheetInfoTable_Part writes them itself. The copy loop below is skipped
                // for these pages.
                frameLess_SheetInfoTable_Part(ref frameLessOptionValueDrList, ref partDrList, ref createCustomSheetInfoDataSet, sheetInfoEntity_ds, baseSheetPageID, newSheetPageID, connStringSheetInfo, targetDB, questionSettingDt, scannedImageAngle);
            }
            else
            {

                // Non-frameless pages copy the parts of answer categories plus the normal parts.
                var partDrArray = sheetInfoEntity.GetPartsToTargetCategoryType_convert((int)baseSheetPageID, targetGroupType);
                var partDrArrayOther = sheetInfoEntity.GetParts((int)baseSheetPageID, Enums.PartTypeEnum.Normal);
                partDrList.AddRange(partDrArray);
                partDrList.AddRange(partDrArrayOther);

            }

            if (angleRatio == 90 || angleRatio == 270)
            {
                isNecessaryPartReconstruction = true;
            }

            if (!this.IsFrameLess)
            {
                for (int i = 0; i < partDrList.Count; i++)
                {
                    DataRow partDr = partDrList[i];
                    NewPartID++;

                    long dispwidth = 0;
                    long dispheight = 0;
                    long angle = 0;
                    angle = partDr.Field<long>("angle");

                    dispwidth = partDr.Field<long>("dispwidth");
                    dispheight = partDr.Field<long>("dispheight");

                    // Each copied part keeps its angle, position and display box under the next
                    // Part ID, and its options are retargeted.
                    createCustomSheetInfoDataSet.AddPartRow(NewPartID, angle, partDr.Field<double>("X"), partDr.Field<double>("Y"), partDr.Field<double>("width"), partDr.Field<double>("height"), partDr.Field<long>("dispX"), partDr.Field<long>("dispY"), dispwidth, dispheight);
                    edit_SheetInfoTable_OptionValue(ref createCustomSheetInfoDataSet, Enums.Attribute.Part, partDr.Field<long>("ID"), NewPartID);
                    //PartのAngleを取得します
                    Part_Angle = partDr.Field<long>("angle");

                    // A combo row holding the base part ID lets the mapping step translate the
                    // base category-to-part links.
                    DataRow mapPartCombo_dr = partIDComboDt.NewRow();
                    mapPartCombo_dr[newID_IDComboColumnName] = NewPartID;
                    mapPartCombo_dr[oldID_IDComboColumnName] = partDr.Field<long>("ID");
                    mapPartCombo_dr[settingIndex_IDComboColumnName] = -1;
                    partIDComboDt.Rows.Add(mapPartCombo_dr);
                }
            }

        }

        private void edit_SheetInfoTable_Part_FreeFormat(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataTable questionSettingDt, List<long> sheetPageAngleList, List<LocationAdjuster> locAdjusterList, bool isCopy)
        {
            int settingIndex = 0;
            foreach (DataRow row in questionSettingDt.Rows)
            {
                NewPartID++;

                // The rectangle comes from the question row, narrowed to float for RectangleF.
                RectangleF partRectangle = new RectangleF((float)row.Field<double>("part_X"), (float)row.Field<double>("part_Y"), (float)row.Field<double>("part_Width"), (float)row.Field<double>("part_Height"));


                RectangleF adjustPartRectangle = partRectangle;
                // Unless copying or frameless, the rectangle drawn on the scan is moved onto
                // base-sheet coordinates with its page's reversed adjuster. A copy keeps its
                // coordinates unchanged.
                if (!isCopy && !this.IsFrameLess)
                {
                    //フレームレスは座標補正しない
                    adjustPartRectangle = locAdjusterList[(int)(row.Field<long>("areaIsFaceSide") - 1)].Adjust(partRectangle);
                }
                //Partの角度を取得
                long scannedImageAngle = sheetPageAngleList[Convert.ToInt32(row["areaIsFaceSide"]) - 1];

                long overflowWidth, overflowHeight;

                // The overflow box is four times the raw part size, with sides swapped on quarter
                // turns. A 50 x 20 part at 90 degrees gives overflowWidth 80 and overflowHeight
                // 200; at 0 degrees it gives 200 and 80. The adjusted rectangle is not used for
                // this.
                switch (scannedImageAngle)
                {
                    case 90:
                    case -90:
                    case 270:
                    case -270:
                        overflowWidth = (long)(row.Field<double>("part_Height") * 4);
                        overflowHeight = (long)(row.Field<double>("part_Width") * 4);
                        break;
                    default:
                        overflowWidth = (long)(row.Field<double>("part_Width") * 4);
                        overflowHeight = (long)(row.Field<double>("part_Height") * 4);
                        break;
                }


                // The part angle is the page's scan angle, and the display offset is fixed at 0,
                // 40.
                createCustomSheetInfoDataSet.AddPartRow(NewPartID, scannedImageAngle, (double)adjustPartRectangle.X, (double)adjustPartRectangle.Y, (double)adjustPartRectangle.Width, (double)adjustPartRectangle.Height, 0, 40, overflowWidth, overflowHeight);

                // settingIndex counts rows in the same order as the category loop, so part n pairs
                // with category n.
                DataRow mapPartCombo_dr = partIDComboDt.NewRow();
                mapPartCombo_dr[newID_IDComboColumnName] = NewPartID;
                mapPartCombo_dr[oldID_IDComboColumnName] = -1;
                mapPartCombo_dr[settingIndex_IDComboColumnName] = settingIndex;
                partIDComboDt.Rows.Add(mapPartCombo_dr);

                settingIndex += 1;
            }

        }

        //MarkCategory<-Part
        private void edit_SheetInfoTable_Map_MarkCategory_Part(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet)
        {
            // Copied categories are the combo rows with settingIndex -1.
            DataRow[] categoryIDComboDrArray = categoryIDComboDt.Select("[settingIndex] = '-1'");
            // One order number runs across every mapping row of the sheet, starting at 1.
            int orderNumber = 1;
            if (this.IsFrameLess)
            {
                // Frameless links are read from the output's own Map_MarkCategory_Part table,
                // which frameLess_SheetInfoTable_Part filled with base category IDs and new part
                // IDs. Those part combo rows store the new ID in oldID as well, so the lookup
                // returns the same part.
                DataTable mapMarkCtaegoryParts_dt = createCustomSheetInfoDataSet.getTargetTable("Map_MarkCategory_Part");
                foreach (DataRow categoryIDComboDr in categoryIDComboDrArray)
                {
                    var queryRowArray = mapMarkCtaegoryParts_dt.AsEnumerable().Where(r => r.Field<long>("markCategoryID") == (int)categoryIDComboDr.Field<long>(oldID_IDComboColumnName)).ToArray();
                    foreach (var queryRow in queryRowArray)
                    {
                        DataRow[] partIDComboDrArray = partIDComboDt.Select("[settingIndex] = '-1' AND [oldID] = '" + queryRow.Field<long>("partID").ToString() + "'");
                        foreach (DataRow partIDComboDr in partIDComboDrArray)
                        {
                            createCustomSheetInfoDataSet.AddMap_MarkCategory_PartRow(categoryIDComboDr.Field<long>(newID_IDComboColumnName), partIDComboDr.Field<long>(newID_IDComboColumnName), orderNumber);

                            orderNumber++;
                        }
                    }
                }
            }
            else
            {
                foreach (DataRow categoryIDComboDr in categoryIDComboDrArray)
                {
                    // Non-frameless links come from the base definition, and each base part ID is
                    // translated through partIDComboDt. A base part that was not copied produces
                    // no link.
                    DataRow[] mapPartDrArray = sheetInfoEntity.GetMapMarkCategoryParts((int)categoryIDComboDr.Field<long>(oldID_IDComboColumnName));


                    foreach (DataRow mapPartDr in mapPartDrArray)
                    {
                        DataRow[] partIDComboDrArray = partIDComboDt.Select("[settingIndex] = '-1' AND [oldID] = '" + mapPartDr.Field<long>("partID").ToString() + "'");
                        foreach (DataRow partIDComboDr in partIDComboDrArray)
                        {
                            createCustomSheetInfoDataSet.AddMap_MarkCategory_PartRow(categoryIDComboDr.Field<long>(newID_IDComboColumnName), partIDComboDr.Field<long>(newID_IDComboColumnName), orderNumber);

                            orderNumber++;
                        }
                    }
                }
            }
            // Question categories (oldID -1) link to the question parts with the same
            // settingIndex, so the category of row 2 links to the part of row 2.
            DataRow[] newCategoryIDComboDrArray = categoryIDComboDt.Select("[oldID] = '-1'");
            foreach (DataRow newCategoryIDComboDr in newCategoryIDComboDrArray)
            {
                DataRow[] partIDComboDrArray = partIDComboDt.Select("[oldID] = '-1' AND [settingIndex] = '" + newCategoryIDComboDr.Field<int>(settingIndex_IDComboColumnName).ToString() + "'");

                foreach (DataRow partIDComboDr in partIDComboDrArray)
                {
                    createCustomSheetInfoDataSet.AddMap_MarkCategory_PartRow(newCategoryIDComboDr.Field<long>(newID_IDComboColumnName), partIDComboDr.Field<long>(newID_IDComboColumnName), orderNumber);
                    orderNumber++;
                }
            }
        }

        private void edit_SheetInfoTable_MarkArea_FreeFormat(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataRow questionSettingRow, long markCategoryID, string markCategoryName, List<LocationAdjuster> locAdjusterList, bool isCopy)
        {
            // Each question gets one area. Its orderNumber is its own ID, and both its name and
            // display name are the category name.
            NewMarkAreaID++;
            createCustomSheetInfoDataSet.AddMarkAreaRow(NewMarkAreaID, markCategoryID, markCategoryName, markCategoryName, NewMarkAreaID, false.ToString(), (long)Enums.MarkAreaValueType.freeField);

            edit_SheetInfoTable_MarkUnit_FreeFormat(ref createCustomSheetInfoDataSet, questionSettingRow, NewMarkAreaID, locAdjusterList, isCopy);
        }

        private void edit_SheetInfoTable_MarkUnit_FreeFormat(ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataRow questionSettingRow, long markAreaID, List<LocationAdjuster> locAdjusterList, bool isCopy)
        {
            // Each question gets one unit, placed like its part: moved through the page's reversed
            // adjuster unless copying or frameless. Its orderNumber is its own ID.
            NewMarkUnitID++;
            RectangleF partRectangle = new RectangleF((float)questionSettingRow.Field<double>("part_X"), (float)questionSettingRow.Field<double>("part_Y"), (float)questionSettingRow.Field<double>("part_Width"), (float)questionSettingRow.Field<double>("part_Height"));


            RectangleF adjustPartRectangle = partRectangle;
            if (!isCopy && !this.IsFrameLess)
            {
                //frameless版は修正してない
                adjustPartRectangle = locAdjusterList[(int)(questionSettingRow.Field<long>("areaIsFaceSide") - 1)].Adjust(partRectangle);
            }

            createCustomSheetInfoDataSet.AddMarkUnitRow(NewMarkUnitID, markAreaID, adjustPartRectangle.X, adjustPartRectangle.Y, adjustPartRectangle.Width, adjustPartRectangle.Height, "", false.ToString(), NewMarkUnitID, (long)Enums.MarkUnitType.freeField);
        }
        #endregion SheetInfoTable

        /// <summary>
        /// The constructor and the output methods load definitions through this thin wrapper over
        /// SheetInfoEntity.CreateSheetInfoEntity.
        /// </summary>
        public SheetInfoEntity createSheetInfoEntity(string connStringSheetInfo, string customSheetDirectoryPath, string[] sheetTypes, BaseDAO.DBType sheetInfoSettingDBType)
        {
            SheetInfoEntity retSheetInfoEntity = null;
            retSheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType);
            return retSheetInfoEntity;
        }

        #region ID採番

        private long getIncrementIDForSheet(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForSheet(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        /// <summary>
        /// Seeds the Sheet counter with the larger of 200000000 and the largest Sheet ID in
        /// freeFormatSheetInfoEntity. With a largest ID of 200000045, the first new sheet gets
        /// 200000046; with none above 200000000, it gets 200000001. The page, category, area, unit
        /// and part seeds below follow the same rule.
        /// </summary>
        private long getIncrementIDForSheet()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToSheet();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        private long getIncrementIDForSheetPage(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForSheetPage(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        private long getIncrementIDForSheetPage()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToSheetPage();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        private long getIncrementIDForMarkCategory(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForMarkCategory(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        private long getIncrementIDForMarkCategory()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToMarkCategory();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        private long getIncrementIDForMarkArea(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForMarkArea(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        private long getIncrementIDForMarkArea()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToMarkArea();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        private long getIncrementIDForMarkUnit(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForMarkUnit(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        private long getIncrementIDForMarkUnit()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToMarkUnit();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        private long getIncrementIDForPart(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            long retID = 200000000;
            using (var dao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                long[] idRange = new long[] { 200000000, 300000000 };
                long maxID = dao.GetMaxIDForPart(idRange);
                if (retID < maxID)
                {
                    retID = maxID;
                }
            }
            return retID;
        }

        private long getIncrementIDForPart()
        {
            long retID = 200000000;
            long maxID = freeFormatSheetInfoEntity.getMaxIDToPart();
            if (retID < maxID)
            {
                retID = maxID;
            }
            return retID;
        }

        #endregion ID採番

        /// <summary>
        /// Passes the frameless part mapping straight through from the scan data.
        /// </summary>
        public DataTable GetMapFrameLessPartDt()
        {
            return scannedDataEntity.GetMapFrameLessPartDt();
        }

        /// <summary>
        /// フレームレス用のPartを番号欄・氏名欄・合計得点欄・分類項目得点欄・プリインストール欄から生成する
        /// </summary>
        private void frameLess_SheetInfoTable_Part(ref List<DataRow> frameLessOptionValueDrList, ref List<DataRow> basePartDrList, ref CreateCustomSheetInfoDataSet createCustomSheetInfoDataSet, DataSet sheetInfoEntity_ds, long baseSheetPageID, long newSheetPageID, string connStringSheetInfo, BaseDAO.DBType targetDB, DataTable questionSettingDt, long newSheetPageAngle)
        {
            // The base page's number selects which FrameLessDt and PreInstallDt rows belong to
            // this page, through areaIsFaceSide.
            long pageNumber = sheetInfoEntity.GetSheetPage((int)baseSheetPageID).Field<long>("pageNumber");
            // part_dt and the map table are tables of the output DataSet. Rows added to them here
            // also drive the order numbers below.
            DataTable part_dt = createCustomSheetInfoDataSet.getTargetTable("Part");

            //番号欄、氏名欄
            List<DataRow> numberNameDrList = FrameLessDt.AsEnumerable().Where(r => (r.Field<string>("category_displayCategoryName") == "①番号欄を設定する" && r.Field<long>("areaIsFaceSide") == pageNumber) || (r.Field<string>("category_displayCategoryName") == "②氏名欄を設定する" && r.Field<long>("areaIsFaceSide") == pageNumber)).ToList();
            // Number-field and name-field rows are picked by their two literals on this page.
            // Every number, name and total-score part is linked to the first category of the mark
            // group named by the literal.
            DataRow[] gradeCategoryDrArray = sheetInfoEntity.getMarkCategoriesSameMarkGroupName("年クラス番号");
            DataTable mapMarkCategoryPart_dt = createCustomSheetInfoDataSet.getTargetTable("Map_MarkCategory_Part");

            foreach (DataRow numberNameDr in numberNameDrList)
            {
                NewPartID++;
                DataRow newPartDr = part_dt.NewRow();
                // Each row becomes a part at the page's scan angle, copying position and display
                // box from the row.
                newPartDr["ID"] = NewPartID;
                newPartDr["angle"] = newSheetPageAngle;
                newPartDr["dispwidth"] = numberNameDr["dispwidth"];
                newPartDr["dispheight"] = numberNameDr["dispheight"];
                newPartDr["X"] = numberNameDr["part_X"];
                newPartDr["Y"] = numberNameDr["part_Y"];
                newPartDr["width"] = numberNameDr["part_Width"];
                newPartDr["height"] = numberNameDr["part_Height"];
                newPartDr["dispX"] = numberNameDr["dispX"];
                newPartDr["dispY"] = numberNameDr["dispY"];
                part_dt.Rows.Add(newPartDr);

                // The map row links the first group category's base ID to the new part, and
                // edit_SheetInfoTable_Map_MarkCategory_Part later translates that category through
                // categoryIDComboDt. orderNumber is the Part table's current row count.
                DataRow mapDr = mapMarkCategoryPart_dt.NewRow();
                mapDr["markCategoryID"] = gradeCategoryDrArray[0]["ID"];
                mapDr["partID"] = NewPartID;
                mapDr["orderNumber"] = part_dt.Rows.Count;
                mapMarkCategoryPart_dt.Rows.Add(mapDr);
                // The new part ID is written back into the FrameLessDt row, so the caller's table
                // records which part it produced.
                numberNameDr["partID"] = NewPartID;

                createCustomSheetInfoDataSet.AddPartRow(NewPartID, newSheetPageAngle, newPartDr.Field<double>("X"), newPartDr.Field<double>("Y"), newPartDr.Field<double>("width"), newPartDr.Field<double>("height"), newPartDr.Field<long>("dispX"), newPartDr.Field<long>("dispY"), newPartDr.Field<long>("dispwidth"), newPartDr.Field<long>("dispheight"));
                Part_Angle = newPartDr.Field<long>("angle");

                // oldID equals newID here because the part has no base row; the mapping step looks
                // parts up by this value.
                DataRow mapPartCombo_dr = partIDComboDt.NewRow();
                mapPartCombo_dr[newID_IDComboColumnName] = NewPartID;
                mapPartCombo_dr[oldID_IDComboColumnName] = newPartDr.Field<long>("ID");
                mapPartCombo_dr[settingIndex_IDComboColumnName] = -1;
                partIDComboDt.Rows.Add(mapPartCombo_dr);
            }

            //年クラス番号の他の設問にも同じPartを紐づける
            DataRow gradeDr = sheetInfoEntity.getMarkCategoriesSameMarkGroupName("年クラス番号").FirstOrDefault();
            // Every other category of the same group gets the same part links as the first.
            // Categories are compared by row reference, and order numbers continue from the map
            // table's row count plus one.
            DataRow[] gradeMapDrArray = mapMarkCategoryPart_dt.AsEnumerable().Where(r => r.Field<long>("markCategoryID") == gradeDr.Field<long>("ID")).ToArray();
            foreach (DataRow gradeCategoryDr in gradeCategoryDrArray)
            {
                if (gradeCategoryDr != gradeDr)
                {
                    foreach (DataRow gradeMapDr in gradeMapDrArray)
                    {
                        DataRow mapDr = mapMarkCategoryPart_dt.NewRow();
                        mapDr["markCategoryID"] = gradeCategoryDr["ID"];
                        mapDr["partID"] = gradeMapDr["partID"];
                        mapDr["orderNumber"] = mapMarkCategoryPart_dt.Rows.Count + 1;
                        mapMarkCategoryPart_dt.Rows.Add(mapDr);
                    }
                }
            }

            //合計得点欄
            List<DataRow> totalScoreDrList = FrameLessDt.AsEnumerable().Where(r => r.Field<string>("category_displayCategoryName") == "③合計得点欄を設定する" && r.Field<long>("areaIsFaceSide") == pageNumber).ToList();
            // Option IDs continue after the largest optionValueID already copied into the output:
            // with 120 there, the first new option gets 121.
            long optionValueID = Convert.ToInt32(createCustomSheetInfoDataSet.getTargetTable("OptionValue").Compute("MAX( optionValueID)", null)) + 1;
            // After the loop, targetPartID holds the ID of the last total-score part created, and
            // that part receives the two options below.
            long targetPartID = NewPartID;
            foreach (DataRow totalScoreDr in totalScoreDrList)
            {
                NewPartID++;
                DataRow newPartDr = part_dt.NewRow();
                targetPartID = NewPartID;
                newPartDr["ID"] = NewPartID;
                newPartDr["angle"] = newSheetPageAngle;
                newPartDr["dispwidth"] = totalScoreDr["dispwidth"];
                newPartDr["dispheight"] = totalScoreDr["dispheight"];
                newPartDr["X"] = totalScoreDr["part_X"];
                newPartDr["Y"] = totalScoreDr["part_Y"];
                newPartDr["width"] = totalScoreDr["part_Width"];
                newPartDr["height"] = totalScoreDr["part_Height"];
                // Total-score, category-score and pre-install parts have their display offset
                // fixed at 0, 0.
                newPartDr["dispX"] = 0;
                newPartDr["dispY"] = 0;
                part_dt.Rows.Add(newPartDr);
                totalScoreDr["partID"] = NewPartID;

                createCustomSheetInfoDataSet.AddPartRow(NewPartID, newSheetPageAngle, newPartDr.Field<double>("X"), newPartDr.Field<double>("Y"), newPartDr.Field<double>("width"), newPartDr.Field<double>("height"), newPartDr.Field<long>("dispX"), newPartDr.Field<long>("dispY"), newPartDr.Field<long>("dispwidth"), newPartDr.Field<long>("dispheight"));

                DataRow mapDr = mapMarkCategoryPart_dt.NewRow();
                // Total-score parts are also linked to the first category of the group.
                mapDr["markCategoryID"] = gradeCategoryDrArray[0]["ID"];
                mapDr["partID"] = NewPartID;
                mapDr["orderNumber"] = part_dt.Rows.Count;
                mapMarkCategoryPart_dt.Rows.Add(mapDr);
                Part_Angle = newPartDr.Field<long>("angle");

                DataRow mapPartCombo_dr = partIDComboDt.NewRow();
                mapPartCombo_dr[newID_IDComboColumnName] = NewPartID;
                mapPartCombo_dr[oldID_IDComboColumnName] = newPartDr.Field<long>("ID");
                mapPartCombo_dr[settingIndex_IDComboColumnName] = -1;
                partIDComboDt.Rows.Add(mapPartCombo_dr);
            }

            // With at least one total-score part, two options are attached to targetPartID:
            // parentSheetPageID pointing at the new page, and partType with value 1.
            if (totalScoreDrList.Count > 0)
            {
                for (int i = 0; i < 2; i++)
                {
                    DataRow optionValueDr = createCustomSheetInfoDataSet.getTargetTable("OptionValue").NewRow();
                    optionValueDr["optionValueID"] = optionValueID;
                    optionValueDr["attribute"] = Enums.Attribute.Part;
                    optionValueDr["targetID"] = targetPartID;
                    switch (i)
                    {
                        case 0:
                            optionValueDr["optionName"] = "parentSheetPageID";
                            optionValueDr["optionValue"] = newSheetPageID;
                            break;
                        case 1:
                            optionValueDr["optionName"] = "partType";
                            optionValueDr["optionValue"] = 1;
                            break;
                    }
                    frameLessOptionValueDrList.Add(optionValueDr);
                    optionValueID++;
                }
                foreach (DataRow optionValueDr in frameLessOptionValueDrList)
                {
                    // Writes from the list passed by ref, which the caller created empty for this
                    // page.
                    createCustomSheetInfoDataSet.AddOptionValueRow(optionValueDr.Field<long>("optionValueID"), optionValueDr.Field<long>("attribute"), optionValueDr.Field<long>("targetID"), optionValueDr.Field<string>("optionName"), optionValueDr.Field<string>("optionValue"));
                }
            }

            // The caller's list receives every row in the output Part table at this point, before
            // the category-score and pre-install parts are added.
            basePartDrList.AddRange(part_dt.Select());

            //分類項目得点欄
            List<DataRow> categoryScoreDrList = FrameLessDt.AsEnumerable().Where(r => r.Field<string>("category_displayCategoryName") == "④分類項目得点欄を設定する" && r.Field<long>("areaIsFaceSide") == pageNumber).ToList();
            // Category-score parts get no category link here. Their score areas are built from the
            // same FrameLessDt rows in edit_SheetInfoTable_categoryScoreArea.
            foreach (DataRow categoryScoreDr in categoryScoreDrList)
            {
                NewPartID++;
                DataRow newPartDr = part_dt.NewRow();
                targetPartID = NewPartID;
                newPartDr["ID"] = NewPartID;
                newPartDr["angle"] = newSheetPageAngle;
                newPartDr["dispwidth"] = categoryScoreDr["dispwidth"];
                newPartDr["dispheight"] = categoryScoreDr["dispheight"];
                newPartDr["X"] = categoryScoreDr["part_X"];
                newPartDr["Y"] = categoryScoreDr["part_Y"];
                newPartDr["width"] = categoryScoreDr["part_Width"];
                newPartDr["height"] = categoryScoreDr["part_Height"];
                newPartDr["dispX"] = 0;
                newPartDr["dispY"] = 0;
                part_dt.Rows.Add(newPartDr);
                categoryScoreDr["partID"] = NewPartID;

                createCustomSheetInfoDataSet.AddPartRow(NewPartID, newSheetPageAngle, newPartDr.Field<double>("X"), newPartDr.Field<double>("Y"), newPartDr.Field<double>("width"), newPartDr.Field<double>("height"), newPartDr.Field<long>("dispX"), newPartDr.Field<long>("dispY"), newPartDr.Field<long>("dispwidth"), newPartDr.Field<long>("dispheight"));
                Part_Angle = newPartDr.Field<long>("angle");

                DataRow mapPartCombo_dr = partIDComboDt.NewRow();
                mapPartCombo_dr[newID_IDComboColumnName] = NewPartID;
                mapPartCombo_dr[oldID_IDComboColumnName] = newPartDr.Field<long>("ID");
                mapPartCombo_dr[settingIndex_IDComboColumnName] = -1;
                partIDComboDt.Rows.Add(mapPartCombo_dr);
            }

            //プリインストール欄
            if (isPreInstall)
            {
                // This page's pre-install rows become parts. Each part gets one
                // scoreArea_AbcScoring option with an empty value, numbered from the same running
                // option ID.
                if (PreInstallDt.Rows.Count > 0)
                {
                    List<DataRow> preInstallDrList = PreInstallDt.AsEnumerable().Where(r => r.Field<long>("areaIsFaceSide") == pageNumber).ToList();
                    foreach (DataRow preInstallDr in preInstallDrList)
                    {
                        NewPartID++;
                        DataRow newPartDr = part_dt.NewRow();
                        targetPartID = NewPartID;
                        newPartDr["ID"] = NewPartID;
                        newPartDr["angle"] = newSheetPageAngle;
                        newPartDr["dispwidth"] = preInstallDr["dispwidth"];
                        newPartDr["dispheight"] = preInstallDr["dispheight"];
                        newPartDr["X"] = preInstallDr["part_X"];
                        newPartDr["Y"] = preInstallDr["part_Y"];
                        newPartDr["width"] = preInstallDr["part_Width"];
                        newPartDr["height"] = preInstallDr["part_Height"];
                        newPartDr["dispX"] = 0;
                        newPartDr["dispY"] = 0;
                        part_dt.Rows.Add(newPartDr);

                        createCustomSheetInfoDataSet.AddPartRow(NewPartID, newSheetPageAngle, newPartDr.Field<double>("X"), newPartDr.Field<double>("Y"), newPartDr.Field<double>("width"), newPartDr.Field<double>("height"), newPartDr.Field<long>("dispX"), newPartDr.Field<long>("dispY"), newPartDr.Field<long>("dispwidth"), newPartDr.Field<long>("dispheight"));

                        DataRow optionValueDr = createCustomSheetInfoDataSet.getTargetTable("OptionValue").NewRow();
                        optionValueDr["optionValueID"] = optionValueID;
                        optionValueDr["attribute"] = Enums.Attribute.Part;
                        optionValueDr["targetID"] = NewPartID;
                        optionValueDr["optionName"] = "scoreArea_AbcScoring";
                        optionValueDr["optionValue"] = "";
                        frameLessOptionValueDrList.Add(optionValueDr);
                        optionValueID++;

                        createCustomSheetInfoDataSet.AddOptionValueRow(optionValueDr.Field<long>("optionValueID"), optionValueDr.Field<long>("attribute"), optionValueDr.Field<long>("targetID"), optionValueDr.Field<string>("optionName"), optionValueDr.Field<string>("optionValue"));
                    }
                }
            }
        }
    }
}
