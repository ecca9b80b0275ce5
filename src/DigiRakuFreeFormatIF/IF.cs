/*
 * Wraps a CreateCustomFreeFormatDataSet and a QuestionSetting, and forwards almost every call to
 * one of them. The constructor builds both, so sheet-page queries, part rows, file-name lookups
 * and setting output all go through that one data set instance. Frameless and pre-install state
 * lives here and is copied into the data set only when isFrameLess is true, and only just before
 * OutputCustomFreeSheetInfo or reSetScannedDataEntity runs, so callers must set the flags and
 * tables before those calls. updateGroupName renames groups in the scanned data entity from
 * question-setting rows and then writes the entity back in one step.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Core;
using Definition;

using GalviNex;

namespace DigiRakuFreeFormatIF
{
    public class IF
    {
        #region //  字段

        /// <summary>
        /// Created by the constructor and shared by every delegating method; replacing it from
        /// outside changes which sheet info and scanned data all later calls see.
        /// </summary>
        public CreateCustomFreeFormatDataSet createCustomFreeFormatDataSet = null;
        /// <summary>
        /// Used only by createQuestionSettingDt and addRow_QuestionDt, so those two methods build
        /// and fill the question table independently of the data set.
        /// </summary>
        public QuestionSetting questionSetting = null;
        /// <summary>
        /// The constructor passes its isFrameLess argument only to the data set, so this field
        /// stays false until a caller sets it. The copying branches in OutputCustomFreeSheetInfo
        /// and reSetScannedDataEntity depend on this field.
        /// </summary>
        public bool isFrameLess = false;
        /// <summary>
        /// Copied into the data set only inside the isFrameLess branch of
        /// OutputCustomFreeSheetInfo; reSetScannedDataEntity does not copy it.
        /// </summary>
        public bool isPreInstall = false;

        #endregion

        #region //  构造方法

        /// <summary>
        /// Both helpers are ready once this returns, so any method may be called right away;
        /// connection strings, directory, sheet types and dataUnitID are consumed only by the data
        /// set.
        /// </summary>
        public IF(string connStringSheetInfo, string customSheetDirectoryPath, string[] sheetTypes, BaseDAO.DBType sheetInfoSettingDBType, string connStringScannedData, long dataUnitID, bool isFrameLess)
        {
            this.createCustomFreeFormatDataSet = new CreateCustomFreeFormatDataSet(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType, connStringScannedData, dataUnitID, isFrameLess);
            this.questionSetting = new QuestionSetting();
        }

        #endregion

        #region //  取得读取数

        /// <summary>
        /// 取得读取数
        /// </summary>
        /// <returns></returns>
        public int getReadCount()
        {
            return this.createCustomFreeFormatDataSet.getReadCount();
        }

        #endregion

        #region //  Sheet页面信息取得

        /// <summary>
        /// Sheet页面宽度取得
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public double getSheetPage_width(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getSheetPage_width(pageNumber);
        }

        public double getSheetPage_height(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getSheetPage_height(pageNumber);
        }

        public long getSheetPage_sheetAngle(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getSheetPage_sheetAngle(pageNumber);
        }

        public int getOptionValue_turnSheetPageAngle(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getOptionValue_turnSheetPageAngle(pageNumber);
        }

        public long getSheetPageCount()
        {
            return this.createCustomFreeFormatDataSet.getSheetPageCount();
        }

        #endregion

        #region //  Freeformat类别 DataRow 取得（SheetInfoはreadPage方式对应）

        /// <summary>
        /// Freeformat类别 DataRow 取得
        /// （SheetInfoはreadPage方式对应  ）
        /// </summary>
        /// <returns></returns>
        public DataRow[] getFreeFormatCategoryDrArray(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getFreeFormatCategoryDrArray(pageNumber);
        }

        #endregion

        #region //  Freeformat标签 DataRow 取得

        /// <summary>
        /// Freeformat标签 DataRow 取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataRow> getFreeFormatPartDrArray(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getFreeFormatPartDrArray(pageNumber);
        }

        /// <summary>
        /// Unlike the overload below, this one picks one part on the page by partID instead of
        /// returning every frameless part row on that page.
        /// </summary>
        public DataRow getFrameLessgradeClassNumbePartDr(int pageNumber, int partID)
        {
            return this.createCustomFreeFormatDataSet.getFrameLessgradeClassNumbePartDr(pageNumber, partID);
        }

        public IEnumerable<DataRow> getFrameLessgradeClassNumbePartDr(int pageNumber)
        {
            return this.createCustomFreeFormatDataSet.getFrameLessgradeClassNumbePartDr(pageNumber);
        }

        /// <summary>
        /// reverseFlag is passed through unchanged; this class does not interpret it.
        /// </summary>
        public LocationAdjuster getAdjustPoint(int pageNumber, bool reverseFlag)
        {
            return this.createCustomFreeFormatDataSet.getAdjustPoint(pageNumber, reverseFlag);
        }

        #endregion

        #region //  创建质问项目setting数据库

        /// <summary>
        /// 创建质问项目setting数据库
        /// </summary>
        /// <returns></returns>
        public DataTable createQuestionSettingDt ()
        {
            // Returns the table that addRow_QuestionDt later fills and that the output, update and
            // check methods take as questionSettingDt.
            return this.questionSetting.createQuestionSettingDt();
        }

        #endregion

        #region CustomFreeSheetInfo附属方法

        public string[] getCustomFreeFormatFileNames (string directoryPath)
        {
            return this.createCustomFreeFormatDataSet.getCustomFreeFormatFileNames(directoryPath);
        }

        public string[] getCustomFreeFormatFileNamesSameSheetType(string directoryPath, string sheetType)
        {
            return this.createCustomFreeFormatDataSet.getCustomFreeFormatFileNamesSameSheetType(directoryPath, sheetType);
        }

        public string customFreeFormatSheetDirectory()
        {
            return this.createCustomFreeFormatDataSet.customFreeFormatSheetDirectory();
        }

        public SheetInfoEntity getSheetInfoEntity ()
        {
            return this.createCustomFreeFormatDataSet.getSheetInfoEntity();
        }

        public ScannedDataEntity getScannedDataEntity()
        {
            return this.createCustomFreeFormatDataSet.getScannedDataEntity();
        }

        public SheetInfoEntity createSheetInfoEntity(string connStringSheetInfo, string customSheetDirectoryPath, string[] sheetTypes, BaseDAO.DBType sheetInfoSettingDBType)
        {
            return this.createCustomFreeFormatDataSet.createSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType);
        }

        public string newSheetType()
        {
            // Reads the data set's NewSheetType property on each call, so the value can differ
            // after the data set changes its state.
            return this.createCustomFreeFormatDataSet.NewSheetType;
        }

        /// <summary>
        /// Only stored here; the data set receives it during the isFrameLess branches, so assigning
        /// it after an output or reset call has no effect on that call.
        /// </summary>
        public DataTable FrameLessDt
        {
            set { _frameLessDt = value; }
            get { return _frameLessDt; }
        }
        private DataTable _frameLessDt;

        /// <summary>
        /// Handed to the data set only when isFrameLess is true and OutputCustomFreeSheetInfo runs.
        /// </summary>
        public DataTable PreInstallDt
        {
            set { _preInstallDt = value; }
            get { return _preInstallDt; }
        }
        private DataTable _preInstallDt;

        #endregion CustomFreeSheetInfo附属方法 

        #region // Sheet核心部分

        /// <summary>
        /// questionSettingDt ⇒ row 追加
        /// </summary>
        /// <param name="questionSettingDt"></param>
        /// <param name="idx"></param>
        /// <param name="displayName"></param>
        /// <param name="part_X"></param>
        /// <param name="part_Y"></param>
        /// <param name="part_Width"></param>
        /// <param name="part_Height"></param>
        /// <param name="isFaceSide"></param>
        /// <param name="oldCategoryName"></param>
        public void addRow_QuestionDt(ref DataTable questionSettingDt, long idx, string displayName, double part_X, double part_Y, double part_Width, double part_Height, long isFaceSide, string oldCategoryName)
        {
            // Because the table is passed by ref, the callee can replace the caller's variable as
            // well as add rows to it.
            this.questionSetting.addRow_QuestionDt(ref questionSettingDt, idx, displayName, part_X, part_Y, part_Width, part_Height, isFaceSide, oldCategoryName);
        }

        /// <summary>
        /// output setting.db （根据CategoryDisplayNameList进行区域切分）・ 模板画像
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="questionSettingDt"></param>
        /// <param name="CategoryDisplayNameList"></param>
        /// <param name="sheetPageAngleList"></param>
        /// <param name="isCopy"></param>
        public void OutputCustomFreeSheetInfo(string settingName, DataTable questionSettingDt, List<string> CategoryDisplayNameList, List<long> sheetPageAngleList, bool isCopy = false)
        {
            // Copying runs on each call, so the data set always gets the latest flags and tables;
            // when isFrameLess is false, the data set keeps whatever frameless state it already
            // had.
            if (this.isFrameLess)
            {
                createCustomFreeFormatDataSet.IsFrameLess = isFrameLess;
                createCustomFreeFormatDataSet.FrameLessDt = FrameLessDt;
                createCustomFreeFormatDataSet.isPreInstall = isPreInstall;
                createCustomFreeFormatDataSet.PreInstallDt = PreInstallDt;
            }
            // isCopy defaults to false and is forwarded unchanged.
            createCustomFreeFormatDataSet.OutputCustomFreeSheetInfo(settingName, questionSettingDt, CategoryDisplayNameList, sheetPageAngleList, isCopy);
        }

        public void UpdateCustomFreeSheetInfo(DataTable questionSettingDt, List<string> CategoryDisplayNameList, List<long> sheetPageAngleList, string[] sheetTypes)
        {
            // No frameless state is copied here, so the update uses what the data set already
            // holds from the constructor or an earlier output or reset call.
            createCustomFreeFormatDataSet.UpdateCustomFreeSheetInfo(questionSettingDt, CategoryDisplayNameList, sheetPageAngleList, sheetTypes);
        }

        public void reSetScannedDataEntity(string[] newSheetInfoTypes)
        {
            if (this.isFrameLess)
            {
                // Only IsFrameLess and FrameLessDt are pushed before the reset; pre-install state
                // is left as it was.
                createCustomFreeFormatDataSet.IsFrameLess = isFrameLess;
                createCustomFreeFormatDataSet.FrameLessDt = FrameLessDt;
            }
            createCustomFreeFormatDataSet.reSetScannedDataEntity(newSheetInfoTypes);
        }

        /// <summary>
        /// 检查输出设定
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="CategoryDisplayNameList"></param>
        /// <param name="questionSettingDt"></param>
        public string checkOutputSetting(string settingName, List<string> CategoryDisplayNameList, DataTable questionSettingDt)
        {
            // The returned string comes straight from the data set; this method adds no checks of
            // its own.
            return createCustomFreeFormatDataSet.checkOutputSetting(settingName, CategoryDisplayNameList, questionSettingDt);
        }

        public void updateGroupName(DataTable questionSettingDt)
        {
            // The entity is fetched once and reused, so the renames and the final UpdateDataBase
            // act on the same object.
            ScannedDataEntity sde = getScannedDataEntity();
            DataRow[] grpDrs = sde.GetGroups();

            foreach (DataRow grpDr in grpDrs)
            {
                // questionSettingDt must have string columns oldGroupName and
                // category_displayCategoryName. Matching compares a group's displayName with
                // oldGroupName using ordinary string equality.
                EnumerableRowCollection<DataRow> coll = from r in questionSettingDt.AsEnumerable()
                                                        where r.Field<string>("oldGroupName") == grpDr.Field<string>("displayName")
                                                        select r;

                // Groups with no matching row keep their name. Only the first match is used: if
                // group "A" matches rows renamed "B" then "C", the group becomes "B".
                if (coll.Count() > 0)
                {
                    sde.SetGroupName(grpDr.Field<long>("groupID"), coll.First().Field<string>("category_displayCategoryName"));
                }
            }
            // One write after the loop saves all renames together, and it runs even when no group
            // matched.
            sde.UpdateDataBase();
        }

        public DataTable getMapFrameLessDt()
        {
            // Reads the frameless part table from the data set instead of returning the locally
            // stored FrameLessDt.
            return createCustomFreeFormatDataSet.GetMapFrameLessPartDt();
        }



        #endregion Sheet核心部分
    }
}
