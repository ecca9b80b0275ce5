/*
 * Copies an exam dataunit into a new one and, optionally, each of its child tests, together with
 * their examinee lists, question settings and exam-type records. CopyExam reads the source's key
 * and option tables. CopyKeyDt and CopyOptionDt turn them into copies ready for insert, with IDs
 * reset, a new parent and name, overridden dates and the code options dropped.
 * DataunitManager.AddDataunit stores them and returns the new ID, and that ID keys every later
 * copy step. The second CopyExam overload also copies scanned images and rebuilds free-format
 * sheet settings under a time-stamped name, then copies string-conversion settings to the new exam
 * and its tests. Order matters: the exam is added before its tests so they can use it as parent,
 * and CopyExamType must run before chengeExamType_testId, which looks for rows already moved to
 * the new exam ID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Definition;
using Core;
using System.Linq;
using System.Linq.Expressions;
using QuestionSetting = Definition.QuestionSetting;

namespace DataunitBL
{
    /// <summary>
    /// Stateless helper; every member is static and works only on the entities, connection strings
    /// and paths passed in.
    /// </summary>
    public class DataunitCopier
    {
        /// <summary>
        /// Creates a new exam with the given name and dates under the source's own parent and
        /// returns its ID. Child tests are copied only when at least one of the three test-level
        /// flags is set; with all three false, the new exam has no tests.
        /// </summary>
        public static long CopyExam(ref DataunitEntity dataunitEntity, long sourceExamID,
            string newExamName, DateTime newStartDate, DateTime newEndDate,
            bool copyExamNamelist, bool copyTestNamelist, bool copyTestQuestionSetting_Category,
            bool copyTestQuestionSetting_Question,
            string connectionString_Namelist, BaseDAO.DBType dbType_Namelist,
            string connectionString_QuestionSetting, BaseDAO.DBType dbType_QuestionSetting, bool copyExamType, string rootSaveDirectoryPath,
            bool isFrameLess)
        {
            //Key情報
            DataSet dsBySourceExamID = dataunitEntity.GetDataunitDs(sourceExamID);
            // The fetched DataSet is emptied and refilled so that AddDataunit receives only the
            // rebuilt key and option tables.
            dsBySourceExamID.Tables.Clear();
            // Passing the source's parent ID makes the new exam a sibling of the source exam.
            dsBySourceExamID.Tables.Add(CopyKeyDt(dataunitEntity, sourceExamID, newExamName,
                dataunitEntity.GetParentDataunitID(sourceExamID)));

            //Option情報
            var oldNew_PropertyDict = new Dictionary<string, string>();
            // The dates are stored as DateTime.ToString() text in the current culture's format,
            // and they only replace option rows already named startDate or endDate; no row is
            // added when one is missing.
            oldNew_PropertyDict.Add("startDate", newStartDate.ToString());
            oldNew_PropertyDict.Add("endDate", newEndDate.ToString());
            dsBySourceExamID.Tables.Add(CopyOptionDt(dataunitEntity, sourceExamID, oldNew_PropertyDict));
            //試験の追加
            long newExamID = DataunitManager.AddDataunit(dsBySourceExamID, ref dataunitEntity);
            //試験受験者情報
            if (copyExamNamelist)
            {
                // The examinee list is read under the source exam ID and written under the new
                // one, so it can only run after AddDataunit has returned newExamID.
                CopyNamelist(connectionString_Namelist, sourceExamID, dbType_Namelist, newExamID);
            }
            if (copyExamType)
            {
                // Duplicates the source exam's rows in the exam-type XML under the new exam ID;
                // the per-test rewrite further down depends on those rows existing.
                CopyExamType(rootSaveDirectoryPath, sourceExamID, newExamID);
            }

            //テスト単位での処理
            if (copyTestNamelist || copyTestQuestionSetting_Category || copyTestQuestionSetting_Question)
            {
                // One new test is created per child ID of the source exam, in the order this list
                // gives.
                var testIdList = dataunitEntity.GetAllChildDataunitIdList(sourceExamID);
                foreach (var testID in testIdList)
                {
                    //テスト情報
                    DataSet ds = dataunitEntity.GetDataunitDs(testID);
                    ds.Tables.Clear();
                    string testName = dataunitEntity.GetDataunitName(testID);
                    // Each test keeps its own name, but its parent becomes the new exam.
                    ds.Tables.Add(CopyKeyDt(dataunitEntity, testID, testName, newExamID));
                    // With a null dictionary, the options are copied unchanged except that
                    // qExamCode and qCode are removed.
                    ds.Tables.Add(CopyOptionDt(dataunitEntity, testID, null));
                    // The test is stored first because the namelist and question-setting copies
                    // need its new ID.
                    long newTestID = DataunitManager.AddDataunit(ds, ref dataunitEntity);
                    //テスト受験者情報
                    if (copyTestNamelist)
                    {
                        // Copies the test-level examinee list, again from the old ID to the new
                        // one.
                        CopyNamelist(connectionString_Namelist, testID, dbType_Namelist, newTestID);
                    }

                    //採点サマリ情報
                    CopyQuestionSetting(connectionString_QuestionSetting, testID, dbType_QuestionSetting,
                        newTestID, copyTestQuestionSetting_Category, copyTestQuestionSetting_Question);
                    // Rewrites the source test ID to the new test ID in the exam-type rows
                    // CopyExamType copied for the new exam.
                    if (copyExamType)
                    {
                        chengeExamType_testId(rootSaveDirectoryPath, newExamID, testID, newTestID);
                    }


                }


            }
            return newExamID;
        }
        /// <summary>
        /// Same exam-level steps as the other overload. Per test, it also reads the sheet type,
        /// decides whether the sheet is free-format, copies scanned images and rebuilds the custom
        /// sheet setting. After the loop it copies string-conversion settings when copyExamNamelist
        /// is set. connStringScannedData is used as a folder path whose parent holds one folder per
        /// test ID.
        /// </summary>
        public static long CopyExam(ref DataunitEntity dataunitEntity, long sourceExamID,
            string newExamName, DateTime newStartDate, DateTime newEndDate,
            bool copyExamNamelist, bool copyTestNamelist, bool copyTestQuestionSetting_Category,
            bool copyTestQuestionSetting_Question,
            string connectionString_Namelist, BaseDAO.DBType dbType_Namelist,
            string connectionString_QuestionSetting, BaseDAO.DBType dbType_QuestionSetting, bool copyExamType, string rootSaveDirectoryPath,
            SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connectionString,
            bool isFrameLess)
        {
            //Key情報
            DataSet dsBySourceExamID = dataunitEntity.GetDataunitDs(sourceExamID);
            dsBySourceExamID.Tables.Clear();
            dsBySourceExamID.Tables.Add(CopyKeyDt(dataunitEntity, sourceExamID, newExamName,
                dataunitEntity.GetParentDataunitID(sourceExamID)));

            //Option情報
            var oldNew_PropertyDict = new Dictionary<string, string>();
            oldNew_PropertyDict.Add("startDate", newStartDate.ToString());
            oldNew_PropertyDict.Add("endDate", newEndDate.ToString());
            dsBySourceExamID.Tables.Add(CopyOptionDt(dataunitEntity, sourceExamID, oldNew_PropertyDict));
            //試験の追加
            long newExamID = DataunitManager.AddDataunit(dsBySourceExamID, ref dataunitEntity);
            //試験受験者情報
            if (copyExamNamelist)
            {
                CopyNamelist(connectionString_Namelist, sourceExamID, dbType_Namelist, newExamID);
            }
            if (copyExamType)
            {
                CopyExamType(rootSaveDirectoryPath, sourceExamID, newExamID);
            }
            // Carries the last stamp across loop passes; MinValue lets the first test use the
            // current time unchanged.
            DateTime lastStampTime = DateTime.MinValue;

            //テスト単位での処理
            if (copyTestNamelist || copyTestQuestionSetting_Category || copyTestQuestionSetting_Question)
            {
                var testIdList = dataunitEntity.GetAllChildDataunitIdList(sourceExamID);
                foreach (var testID in testIdList)
                {
                    //テスト情報
                    DataSet ds = dataunitEntity.GetDataunitDs(testID);
                    ds.Tables.Clear();
                    string testName = dataunitEntity.GetDataunitName(testID);
                    ds.Tables.Add(CopyKeyDt(dataunitEntity, testID, testName, newExamID));
                    ds.Tables.Add(CopyOptionDt(dataunitEntity, testID, null));

                    // The base name is the part before the first underscore, so "ABC_X" gives
                    // sheetTypeName[0] = "ABC", and a value without an underscore gives a
                    // one-element array holding the whole value.
                    string sheetType = dataunitEntity.GetOptionValue(testID, "sheetType");

                    string[] sheetTypeSplit = new string[] { sheetType };
                    string[] sheetTypeName = sheetType.Split(new char[] { '_' });

                    // The sheet row is looked up as "SN-0431L" when the option holds "SN-0431";
                    // sheetTypeName was already split from the unchanged value.
                    if (sheetType == "SN-0431")
                    {
                        sheetType = "SN-0431L";
                        sheetTypeSplit = new string[] { sheetType, "SN-0431R" };
                    }

                    DataRow drSheet = sheetInfoEntity.GetSheet(sheetType);
                    long sheetTypeID = (long)drSheet["ID"];
                    // The freeFormat option is read at sheet level first and at sheet-page level
                    // only when the sheet level returns nothing; an empty array in the end means
                    // the test is added without any free-format handling.
                    string[] FreeFormatOptionValue = sheetInfoEntity.GetOptionValue(
                        Enums.Attribute.Sheet, (int)sheetTypeID, "freeFormat");
                    if (FreeFormatOptionValue.Length == 0)
                    {
                        FreeFormatOptionValue = sheetInfoEntity.GetOptionValue(
                        Enums.Attribute.SheetPage, (int)sheetTypeID, "freeFormat");
                    }

                    // isFrameLess is reset for every test from that test's own option: an empty
                    // value gives false, and a value that bool.TryParse rejects also leaves false.
                    string optionValue = dataunitEntity.GetOptionValue(testID, "isUsed_FrameLessSheet");
                    if (optionValue != "")
                    {
                        bool.TryParse(optionValue, out isFrameLess);

                    }
                    else
                    {
                        isFrameLess = false;
                    }

                    // Swaps the last folder for the current test ID, for example ".../data/5" with
                    // testID 7 becomes ".../data/7"; since each pass takes the parent again, the
                    // path stays in the same parent folder.
                    connStringScannedData = System.IO.Path.Combine(System.IO.Directory.GetParent(connStringScannedData).ToString(), testID.ToString());

                    // Custom sheet definitions are looked up under
                    // RootSaveDirectoryPath/CustomSetting/sheet from the user config; an unset
                    // value gives the relative path CustomSetting/sheet.
                    var customSheetDirectoryPath = System.IO.Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");

                    // isSelf stays empty unless the sheet is free-format and the source test has
                    // registered question settings; an empty value skips the image copy and the
                    // free-format rebuild in CopyQuestionSetting.
                    string isSelf = "";
                    long newTestID = 0;
                    // Taken once per test. For example, base "ABC" gives the setting name
                    // "ABC_yyyyMMddHHmmss", with the digits of the current time, moved on by one
                    // second when an earlier test of this copy already used that second.
                    DateTime stampTime = DateTime.Now;
                    if (stampTime < lastStampTime.AddSeconds(1))
                    {
                        stampTime = lastStampTime.AddSeconds(1);
                    }
                    lastStampTime = stampTime;
                    string dateTimeNow = stampTime.ToString("yyyyMMddHHmmss");
                    // The default setting name is base + "_" + stamp; the FALSE branch below
                    // replaces it with the bare base name.
                    string[] settingName = new string[] { sheetTypeName[0] + "_" + dateTimeNow };
                    if (FreeFormatOptionValue.Length != 0)
                    {
                        // Without registered question settings on the source test, the test is
                        // added as is in the else branch.
                        if (QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(
                        connectionString_QuestionSetting, testID, dbType_QuestionSetting))
                        {
                            //フリーフォーマットかつ設定名が解答用紙名ではない場合、フォーマット名を登録
                            if (FreeFormatOptionValue[0] == "TRUE")
                            {
                                // Picks the sheetType row from the copied option table in ds, so
                                // editing it changes what AddDataunit stores for the new test.
                                var dataSetNewTestQ = ds.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + " = " + "'sheetType'");
                                if (dataSetNewTestQ.Length == 1)
                                {
                                    // Gives the new test the stamped name only when questions are
                                    // copied and the source type had an underscore: "ABC_X"
                                    // becomes "ABC_" plus the stamp, while "ABC" stays "ABC".
                                    if (copyTestQuestionSetting_Question && sheetTypeName.Length > 1)
                                    {
                                        dataSetNewTestQ[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = sheetTypeName[0] + "_" + dateTimeNow;
                                    }
                                    else
                                    {
                                        dataSetNewTestQ[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = sheetTypeName[0];
                                    }
                                }
                                // "TRUE" is passed on to CopyQuestionSetting, where it triggers
                                // the free-format rebuild.
                                isSelf = "TRUE";

                            }
                            else if (FreeFormatOptionValue[0] == "FALSE")
                            {

                                // In this branch the sheetType option row of the new test is left
                                // as the source had it.
                                settingName[0] = sheetTypeName[0];
                                isSelf = "FALSE";
                            }
                            // Added only after the sheetType option row has been edited, so the
                            // new name is saved with the test.
                            newTestID = DataunitManager.AddDataunit(ds, ref dataunitEntity);
                            if (copyTestQuestionSetting_Question)
                            {
                                if (isSelf == "TRUE" || isSelf == "FALSE")
                                {
                                    // Image file names are listed by the source test ID; each is
                                    // looked for in the source test's Image folder.
                                    List<String> filenames = QuestionSetting.QuestionSettingEntity.GetImageSourceFileNames(connectionString, testID);
                                    // The destination is a sibling folder named after the new test
                                    // ID, with an Image subfolder created when missing.
                                    string destPath = System.IO.Path.Combine(System.IO.Directory.GetParent(connStringScannedData).ToString(), newTestID.ToString());
                                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(destPath, "Image")))
                                    {
                                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destPath, "Image"));
                                    }
                                    string sourcePathDirect;
                                    string destPathDirect;
                                    foreach (string file in filenames)
                                    {
                                        sourcePathDirect = System.IO.Path.Combine(System.IO.Path.Combine(connStringScannedData, "Image"), file);
                                        destPathDirect = System.IO.Path.Combine(System.IO.Path.Combine(destPath, "Image"), file);
                                        // Source files that are not there are skipped, and files
                                        // already at the destination are left as they are rather
                                        // than overwritten.
                                        if (System.IO.File.Exists(sourcePathDirect))
                                        {
                                            if (!System.IO.File.Exists(destPathDirect))
                                            {
                                                System.IO.File.Copy(sourcePathDirect, destPathDirect);
                                            }
                                        }
                                    }
                                    string[] sheetTypeConvert = new string[] { sheetTypeName[0] };
                                    // Copies the scanned-data image setting from the source test
                                    // to the new test under settingName; both database types are
                                    // fixed to SQLite.
                                    CommonSettingBL.ScannedDataDefaultValueSetterBL.CopyScannedDataImageFile(settingName, sheetTypeConvert, connectionString, newTestID, 
                                        testID, sheetInfoEntity.connectionString, customSheetDirectoryPath,
                            BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite);
                                }
                            }


                        }
                        else
                        {
                            // Registered settings are absent here, so no sheet renaming or image
                            // copying is done.
                            newTestID = DataunitManager.AddDataunit(ds, ref dataunitEntity);
                        }
                    }
                    else
                    {
                        // Not a free-format sheet; the test is added with its options copied as
                        // they were.
                        newTestID = DataunitManager.AddDataunit(ds, ref dataunitEntity);
                    }
                    //テスト受験者情報
                    if (copyTestNamelist)
                    {
                        // Copies the test-level examinee list from the source test to the new
                        // test.
                        CopyNamelist(connectionString_Namelist, testID, dbType_Namelist, newTestID);
                    }

                    //採点サマリ情報
                    CopyQuestionSetting(connectionString_QuestionSetting, testID, dbType_QuestionSetting,
                        newTestID, copyTestQuestionSetting_Category, copyTestQuestionSetting_Question,
                        dataunitEntity, sheetInfoEntity, connStringScannedData, connectionString,
                        isSelf, sheetType, dateTimeNow, customSheetDirectoryPath, isFrameLess);
                    // Must follow CopyExamType above, since it only searches rows whose unitID is
                    // already the new exam ID.
                    if (copyExamType)
                    {
                        chengeExamType_testId(rootSaveDirectoryPath, newExamID, testID, newTestID);
                    }


                }

            }

            // String-conversion settings go with the exam namelist flag and are copied once, after
            // every test exists.
            if (copyExamNamelist)
            {
                // Built for the source exam only to read its string-conversion table.
                ScannedDataEntity sourceScannedDatasourcescannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(
                    connectionString_QuestionSetting,
                    sourceExamID,
                    BaseDAO.DBType.SQLite,
                    true,
                    false,
                    false);

                DataTable sourceDt = CommonSettingBL.StringConvertSettingBL.GetStringConvertSettingTable(sourceScannedDatasourcescannedDataEntity);

                // Clone gives the schema without rows; the column-by-column loop then creates rows
                // that belong to copyDt.
                DataTable copyDt = sourceDt.Clone();
                foreach (DataRow row in sourceDt.Rows)
                {
                    DataRow drDtRow = copyDt.NewRow();

                    foreach (DataColumn col in sourceDt.Columns)
                    {
                        drDtRow[col.ColumnName] = row[col.ColumnName];
                    }

                    copyDt.Rows.Add(drDtRow);
                }
                // Entity for the new exam, whose UpdateDataBase is called after all the saves
                // below.
                ScannedDataEntity newExamScannedDatasourcescannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(
                    connectionString_QuestionSetting,
                    newExamID,
                    BaseDAO.DBType.SQLite,
                    true,
                    false,
                    false);

                CommonSettingBL.StringConvertSettingBL.SaveStringConvertSettingTable(newExamID, connectionString_QuestionSetting,
    copyDt);

                // Lists the children of the new exam, so only tests added above get the table;
                // when the test loop was skipped, no test is added to the new exam.
                List<long> testIdList = dataunitEntity.GetAllChildDataunitIdList(newExamID);

                foreach (long newTestID in testIdList)
                {
                    CommonSettingBL.StringConvertSettingBL.SaveStringConvertSettingTable(newTestID, connectionString_QuestionSetting, copyDt);

                }
                newExamScannedDatasourcescannedDataEntity.UpdateDataBase();
            }
            return newExamID;
        }
        /// <summary>
        /// Returns a detached copy of the source's key table in which the ID is set to 0, and the
        /// parent and name are replaced. Only row 0 is edited, so the key table is expected to hold
        /// a single row.
        /// </summary>
        private static DataTable CopyKeyDt(DataunitEntity dataunitEntity, long sourceExamID, string newExamName, long parentID)
        {
            DataSet dsBySourceExamID = dataunitEntity.GetDataunitDs(sourceExamID);

            // DataTable.Copy copies both schema and rows, so the edits below leave the source
            // DataSet unchanged.
            DataTable keyDt = dsBySourceExamID.Tables[DataunitEntity.GetTableName_KeyTable()].Copy();
            keyDt.Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()] = 0;
            keyDt.Rows[0][DataunitEntity.GetColumnName_KeyTable_ParentID()] = parentID;
            keyDt.Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = newExamName;
            return keyDt;
        }
        /// <summary>
        /// Returns a copy of the source's option table with every option ID and option parent ID
        /// set to 0, selected values overridden and the qExamCode and qCode rows removed.
        /// </summary>
        private static DataTable CopyOptionDt(DataunitEntity dataunitEntity, long sourceExamID,
            Dictionary<string, string> propertyDict)
        {
            DataSet dsBySourceExamID = dataunitEntity.GetDataunitDs(sourceExamID);

            DataTable optionDt = dsBySourceExamID.Tables[DataunitEntity.GetTableName_OptionTable()].Copy();
            //optionIDとoption親IDを0に
            foreach (DataRow drRow in optionDt.Rows)
            {
                drRow[DataunitEntity.GetColumnName_OptionTable_ID()] = 0;
                drRow[DataunitEntity.GetColumnName_OptionTable_ParentID()] = 0;
            }

            // For each key, only the first row with a matching option name is updated, because of
            // the break; keys with no matching row are ignored.
            if (propertyDict != null)
            {
                foreach (string targetProprertyName in propertyDict.Keys)
                {
                    foreach (DataRow drRow in optionDt.Rows)
                    {
                        if (drRow[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == targetProprertyName)
                        {
                            drRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = propertyDict[targetProprertyName];
                            break;
                        }
                    }
                }
            }
            // Walks backwards so that RemoveAt does not shift rows that are still to be checked.
            for (int i = optionDt.Rows.Count - 1; i >= 0; i--)
            {
                if (optionDt.Rows[i][DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "qExamCode" ||
                    optionDt.Rows[i][DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "qCode")
                {
                    optionDt.Rows.RemoveAt(i);
                }
            }

            return optionDt;
        }

        /// <summary>
        /// Copies the examinee list under sourceParentID to destParentID, only when examinees
        /// exist; the using block disposes the entity after the copy.
        /// </summary>
        private static void CopyNamelist(string connectionString_Namelist, long sourceParentID,
            BaseDAO.DBType dbType_Namelist, long destParentID)
        {
            if (NamelistEntity.ExistsExaminee(
                connectionString_Namelist, sourceParentID, dbType_Namelist))
            {
                using (NamelistEntity namelistEntity = new NamelistEntity(connectionString_Namelist,
                    sourceParentID, (DataTable)null, dbType_Namelist))
                {
                    namelistEntity.Copy(destParentID);
                }
            }
        }

        /// <summary>
        /// Copies category and/or question settings to destParentID, only when the source has
        /// registered settings; otherwise it does nothing.
        /// </summary>
        private static void CopyQuestionSetting(string connectionString_QuestionSetting, long sourceParentID,
            BaseDAO.DBType dbType_QuestionSetting, long destParentID,
            bool copyTestQuestionSetting_Category, bool copyTestQuestionSetting_Question)
        {
            if (QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(
                connectionString_QuestionSetting, sourceParentID, dbType_QuestionSetting))
            {

                QuestionSetting.QuestionSettingEntity.Copy(connectionString_QuestionSetting,
                sourceParentID, dbType_QuestionSetting,
                destParentID, copyTestQuestionSetting_Category, copyTestQuestionSetting_Question);
            }
        }
        /// <summary>
        /// Does the same copy, then rebuilds the free-format sheet setting when questions are
        /// copied and FreeFormatOptionValue is "TRUE". CopyExam passes isSelf in that parameter and
        /// the time stamp in settingName. The rebuild runs only when
        /// RootSaveDirectoryPath/FreeFormat holds a file named sheetType + ".sssetting".
        /// </summary>
        private static void CopyQuestionSetting(string connectionString_QuestionSetting, long sourceParentID,
            BaseDAO.DBType dbType_QuestionSetting, long destParentID,
            bool copyTestQuestionSetting_Category, bool copyTestQuestionSetting_Question,
            DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connectionString,
            string FreeFormatOptionValue, string sheetType, string settingName, string customSheetDirectoryPath,
            bool isFrameLess
            )
        {

            if (QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(
                connectionString_QuestionSetting, sourceParentID, dbType_QuestionSetting))
            {

                QuestionSetting.QuestionSettingEntity.Copy(connectionString_QuestionSetting,
                sourceParentID, dbType_QuestionSetting,
                destParentID, copyTestQuestionSetting_Category, copyTestQuestionSetting_Question);

                if (copyTestQuestionSetting_Question && FreeFormatOptionValue == "TRUE")
                {


                    // An unset RootSaveDirectoryPath gives the relative path "FreeFormat".
                    string saveDirectoryPath = System.IO.Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");

                    if (System.IO.Directory.Exists(saveDirectoryPath))
                    {
                        var destPathSource = System.IO.Path.Combine(saveDirectoryPath, sheetType + ".sssetting");

                        if (System.IO.File.Exists(destPathSource))
                        {
                            // For example, sheetType "ABC_X" gives "ABC_" plus the stamp, which
                            // matches the name CopyExam gave the new test's sheetType option.
                            string[] sheetTypeConvert = new string[] { sheetType.Split(new char[] { '_' })[0] + "_" + settingName };

                            var sourcedataunitEntity = sheetInfoEntity;
                            // The interface object is built from the sheet-info connection, the
                            // custom sheet folder, the source sheet type and the destination test
                            // ID.
                            DigiRakuFreeFormatIF.IF objDigiRakuFreeFormatIF = new DigiRakuFreeFormatIF.IF
                                (sourcedataunitEntity.connectionString, customSheetDirectoryPath, new string[] { sheetType }, BaseDAO.DBType.SQLite, connectionString, destParentID, isFrameLess);
                            List<string> questionItemNameList = new List<string>();
                            List<long> sheetAngleList = new List<long>();
                            DataTable questionSettingDt = objDigiRakuFreeFormatIF.createQuestionSettingDt();
                            // Pages are numbered from 1 up to and including the page count.
                            for (int iSheetPageCount = 1; iSheetPageCount <= objDigiRakuFreeFormatIF.getSheetPageCount(); iSheetPageCount++)
                            {
                                DataRow[] selectedCategoryDr = objDigiRakuFreeFormatIF.getFreeFormatCategoryDrArray(iSheetPageCount);

                                List<string> secretCategoryNameList = new List<string>();
                                foreach (DataRow dr in selectedCategoryDr)
                                {
                                    // Rows with markGroupType 26 go to the per-page
                                    // secretCategoryNameList; every other row goes to
                                    // questionItemNameList, which collects across all pages.
                                    if (dr != null && dr.Field<long>("markGroupType") == 26L)
                                    {
                                        secretCategoryNameList.Add(dr.Field<string>("displayName"));
                                    }
                                    else
                                    {
                                        questionItemNameList.Add(dr.Field<string>("displayName"));
                                    }
                                }
                                // The frameless part table is built once, while page 1 is
                                // processed.
                                if (isFrameLess && iSheetPageCount == 1)
                                {
                                    var maxSheetPageCount = (int)objDigiRakuFreeFormatIF.getSheetPageCount();
                                    var examineeDataunitEntity = objDigiRakuFreeFormatIF.getFrameLessgradeClassNumbePartDr(1);
                                    objDigiRakuFreeFormatIF.isFrameLess = true;
                                    // FrameLessDt takes the question-setting schema plus five
                                    // Int64 position columns and the table name
                                    // "MapFrameLessPart".
                                    objDigiRakuFreeFormatIF.FrameLessDt = questionSettingDt.Clone();
                                    objDigiRakuFreeFormatIF.FrameLessDt.Columns.Add("partID", typeof(Int64));
                                    objDigiRakuFreeFormatIF.FrameLessDt.Columns.Add("dispX", typeof(Int64));
                                    objDigiRakuFreeFormatIF.FrameLessDt.Columns.Add("dispY", typeof(Int64));
                                    objDigiRakuFreeFormatIF.FrameLessDt.Columns.Add("dispwidth", typeof(Int64));
                                    objDigiRakuFreeFormatIF.FrameLessDt.Columns.Add("dispheight", typeof(Int64));
                                    objDigiRakuFreeFormatIF.FrameLessDt.TableName = "MapFrameLessPart";
                                    var dtmapFrameLessParts = QuestionSetting.QuestionSettingEntity.getMapFrameLessPart(connectionString, dbType_QuestionSetting, sourceParentID);
                                    var iNo = 1;
                                    // Each source frameless mapping row becomes one row, numbered
                                    // from 1 in the order the rows are read.
                                    foreach (DataRow mapFrameLessPartDr in dtmapFrameLessParts.Rows)
                                    {
                                        var questionSettingListDr = objDigiRakuFreeFormatIF.FrameLessDt.NewRow();
                                        questionSettingListDr["No"] = iNo;
                                        Enums.FreeFormatTabEnum currentFreeFormatTabEnum = (Enums.FreeFormatTabEnum)
                                            Convert.ToInt32(mapFrameLessPartDr["FreeFormatTabEnum"].ToString());
                                        // Tab values other than these four leave
                                        // category_displayCategoryName unset.
                                        switch (currentFreeFormatTabEnum)
                                        {
                                            case Enums.FreeFormatTabEnum.NumberRec:
                                                questionSettingListDr["category_displayCategoryName"] = "①番号欄を設定する"; break;
                                            case Enums.FreeFormatTabEnum.NameRec:
                                                questionSettingListDr["category_displayCategoryName"] = "②氏名欄を設定する"; break;
                                            case Enums.FreeFormatTabEnum.ScoreRec:
                                                questionSettingListDr["category_displayCategoryName"] = "③合計得点欄を設定する"; break;
                                            case Enums.FreeFormatTabEnum.CategoryRec:
                                                questionSettingListDr["category_displayCategoryName"] = "④分類項目得点欄を設定する"; break;
                                        }

                                        DataRow selectedPartDr = null;
                                        // CategoryRec parts come from the sheet info by partID;
                                        // the other tabs are matched by comparing the ID text with
                                        // the page-1 part rows.
                                        if (currentFreeFormatTabEnum == Enums.FreeFormatTabEnum.CategoryRec)
                                        {
                                            selectedPartDr = sheetInfoEntity.GetPart(
                                        int.Parse(mapFrameLessPartDr["partID"].ToString()));
                                        }
                                        else
                                        {
                                            selectedPartDr = (from r in examineeDataunitEntity.AsEnumerable() where r["ID"].ToString() == mapFrameLessPartDr["partID"].ToString() select r).FirstOrDefault();
                                        }
                                        questionSettingListDr["part_X"] = selectedPartDr["X"];
                                        questionSettingListDr["part_Y"] = selectedPartDr["Y"];
                                        questionSettingListDr["part_Width"] = selectedPartDr["width"];
                                        questionSettingListDr["part_Height"] = selectedPartDr["height"];
                                        questionSettingListDr["partID"] = selectedPartDr["ID"];
                                        questionSettingListDr["dispwidth"] = selectedPartDr["dispwidth"];
                                        questionSettingListDr["dispheight"] = selectedPartDr["dispheight"];
                                        questionSettingListDr["dispX"] = selectedPartDr["dispX"];
                                        questionSettingListDr["dispY"] = selectedPartDr["dispY"];
                                        questionSettingListDr["areaIsFaceSide"] = mapFrameLessPartDr["areaIsFaceSide"];
                                        objDigiRakuFreeFormatIF.FrameLessDt.Rows.Add(questionSettingListDr);
                                        iNo++;
                                    }
                                }
                                // j is both the part's index and the index into
                                // secretCategoryNameList, so the j-th part on a page is paired
                                // with that page's j-th secret category name.
                                IEnumerable<DataRow> selectedPartDrs = objDigiRakuFreeFormatIF.getFreeFormatPartDrArray(iSheetPageCount);

                                int j = 0;
                                foreach (DataRow drPart in selectedPartDrs)
                                {
                                    objDigiRakuFreeFormatIF.addRow_QuestionDt(ref questionSettingDt,
                                        (long)j, secretCategoryNameList[j], (float)drPart.Field<double>("X"), (float)drPart.Field<double>("Y"), (float)drPart.Field<double>("width"), (float)drPart.Field<double>("height"), iSheetPageCount, "");
                                    j++;
                                }
                                // One sheet angle per page, added in page order.
                                sheetAngleList.Add(objDigiRakuFreeFormatIF.getSheetPage_sheetAngle
                                    (iSheetPageCount));

                            }

                            // Writes the rebuilt custom sheet under settingName, from the
                            // collected rows, item names and angles.
                            objDigiRakuFreeFormatIF.OutputCustomFreeSheetInfo(settingName, questionSettingDt,
                                questionItemNameList, sheetAngleList, true);
                            // Points the destination's scanned data at the base + "_" + stamp
                            // sheet name.
                            objDigiRakuFreeFormatIF.reSetScannedDataEntity(sheetTypeConvert);



                            // Character recognition settings are read for the source test and
                            // written to the destination test, both on dataunitEntity's SQLite
                            // connection.
                            var characterRecognitionDAO = new CommonXDAO.CharacterRecognitionDAO(dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite);
                            var characterRecognitionSettingList = characterRecognitionDAO.GetCharacterRecognitionSetting(sourceParentID);

                            //文字認識設定SettingIDを変えてコピー
                            characterRecognitionDAO.SetCharacterRecognitionSetting(destParentID, characterRecognitionSettingList);
                        }
                    }

                }

            }
        }
        /// <summary>
        /// Loads outputSettingMrk.xmsl under its .xssd schema from rootSaveDirectoryPath. In every
        /// table it adds a copy of each row whose unitID equals the source exam ID, with unitID set
        /// to the new exam ID, then writes both files back. The schema is read first so the data
        /// loads into its declared tables and columns.
        /// </summary>
        private static void CopyExamType(string rootSaveDirectoryPath, long sourceExamID, long newExamID)
        {

            string filepath = System.IO.Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xmsl");
            string filepathxsd = System.IO.Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xssd");

            DataSet ds = new DataSet();
            ds.ReadXmlSchema(filepathxsd);

            ds.ReadXml(filepath);
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // Select returns an array taken before any additions, so rows added in this loop
                // are not copied again.
                DataRow[] selectedRows = ds.Tables[i].Select("unitID = '" + sourceExamID.ToString() + "'");
                for (int j = 0; j < selectedRows.Length; j++)
                {
                    DataRow newRow = ds.Tables[i].NewRow();
                    for (int dtRow = 0; dtRow < selectedRows[j].ItemArray.Length; dtRow++)
                    {
                        // Values are copied as their ToString() text, so a DBNull becomes an empty
                        // string.
                        newRow[dtRow] = selectedRows[j][dtRow].ToString();

                    }
                    newRow["unitID"] = newExamID.ToString();
                    ds.Tables[i].Rows.Add(newRow);

                }

            }
            // Both files are rewritten whole, including the rows that did not change.
            ds.WriteXmlSchema(filepathxsd);
            ds.WriteXml(filepath);
        }

        /// <summary>
        /// In rows whose unitID is the new exam ID, replaces sourceTestID with newTestID in columns
        /// chosen per table name, then rewrites both files. Tables with other names are left alone.
        /// </summary>
        private static void chengeExamType_testId(string rootSaveDirectoryPath, long newExamID, long sourceTestID, long newTestID)
        {
            string filepath = System.IO.Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xmsl");
            string filepathxsd = System.IO.Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xssd");

            DataSet ds = new DataSet();
            ds.ReadXmlSchema(filepathxsd);

            ds.ReadXml(filepath);
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                DataRow[] selectedRows = ds.Tables[i].Select("unitID = '" + newExamID.ToString() + "'");
                switch (ds.Tables[i].TableName.ToString())
                {
                    // In this table the test ID is held in the ID column.
                    case "tableName_exam":
                        for (int j = 0; j < selectedRows.Length; j++)
                        {
                            if (selectedRows[j]["ID"].ToString() == sourceTestID.ToString())
                            {
                                selectedRows[j]["ID"] = newTestID.ToString();

                            }
                        }
                        break;
                    // The 教科グループID column holds a comma-separated ID list; for example "3,7,9"
                    // with source 7 and new 12 becomes "3,12,9". An empty field is skipped.
                    case "tableName_subjectGroup":
                        for (int j = 0; j < selectedRows.Length; j++)
                        {
                            if (selectedRows[j]["教科グループID"].ToString() != "")
                            {
                                string[] ids = selectedRows[j]["教科グループID"].ToString().Split(new char[] { ',' });
                                for (int k = 0; k < ids.Length; k++)
                                {
                                    if (ids[k] == sourceTestID.ToString())
                                    {
                                        ids[k] = newTestID.ToString();

                                    }
                                }
                                // Rejoins the IDs with commas, keeping their order.
                                string strConvertId = "";
                                for (int k = 0; k < ids.Length; k++)
                                {
                                    if (strConvertId == "")
                                    {
                                        strConvertId = strConvertId + ids[k];
                                    }
                                    else
                                    {
                                        strConvertId = strConvertId + "," + ids[k];

                                    }
                                }

                                selectedRows[j]["教科グループID"] = strConvertId;
                            }
                        }

                        break;
                    // Rewrites both the 教科グループID list, in the same way as above, and the テストID
                    // column.
                    case "tableName_examType":
                        for (int j = 0; j < selectedRows.Length; j++)
                        {
                            if (selectedRows[j]["教科グループID"].ToString() != "")
                            {
                                string[] ids = selectedRows[j]["教科グループID"].ToString().Split(new char[] { ',' });
                                for (int k = 0; k < ids.Length; k++)
                                {
                                    if (ids[k] == sourceTestID.ToString())
                                    {
                                        ids[k] = newTestID.ToString();

                                    }
                                }
                                string strConvertId = "";
                                for (int k = 0; k < ids.Length; k++)
                                {
                                    if (strConvertId == "")
                                    {
                                        strConvertId = strConvertId + ids[k];
                                    }
                                    else
                                    {
                                        strConvertId = strConvertId + "," + ids[k];

                                    }
                                }

                                selectedRows[j]["教科グループID"] = strConvertId;
                            }
                            if (selectedRows[j]["テストID"].ToString() == sourceTestID.ToString())
                            {
                                selectedRows[j]["テストID"] = newTestID.ToString();

                            }
                        }
                        break;
                    // Only the テストID column is rewritten here.
                    case "tableName_outPutPattern":
                        for (int j = 0; j < selectedRows.Length; j++)
                        {
                            if (selectedRows[j]["テストID"].ToString() == sourceTestID.ToString())
                            {
                                selectedRows[j]["テストID"] = newTestID.ToString();

                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // As in CopyExamType, the schema and the data are written back to the same two files.
            ds.WriteXmlSchema(filepathxsd);
            ds.WriteXml(filepath);
        }
    }
}
