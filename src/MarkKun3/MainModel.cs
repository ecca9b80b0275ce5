/*
 * Turns a data unit's key and option tables into TestData trees, sets the info text and button
 * states for the selected tree item (test, exam, questionnaire, attendance year, subject or work),
 * and runs start-up and attendance-import chores. The tree builders scan DataunitEntity.KeyDt
 * recursively. The status methods query the namelist, question-setting and scanned-data stores by
 * item ID and then enable, disable, show or hide controls passed in by the caller. Attendance
 * subjects imported from a file are checked for duplicates, written as batched INSERT text, and
 * then given their year's number-conversion settings. Shared state lives outside the class in
 * ConfigControler user and app settings and the License singleton.
 * SetRootSaveDirectoryOnWindowLoaded must run before SetPatternSetting, because the latter reads
 * the path the former stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using CommonConfirmerUI;
using CommonXDAO;
using Core;
using DataFolderIF;
using DataFolderUI;
using DataunitIF;
using Definition;
using Definition.License;
using Definition.QuestionSetting;
using Definition.License.Enums;
using static Definition.Enums;

using NamelistIF;
using ReportCreatorIF;
using Core.Forms;
using CommonWpfUI;
using CustomSettingIF;
using CommonSettingIF;
using ImporterUI;
using LicenseUI;


using DBType = Core.BaseDAO.DBType;

namespace MarkKun3
{
    /// <summary>
    /// MainModel has no fields. The four tree entry points are instance methods and everything else
    /// is static, so the status, start-up and attendance helpers can be called without an instance.
    /// </summary>
    public class MainModel
    {
        /// <summary>
        /// Builds the whole forest. Rows whose parent ID is 0 become the roots, and no parent
        /// object is passed, so the root-level rule that turns a subject into a test applies to
        /// them.
        /// </summary>
        public ObservableCollection<TestData> GetTestDataTreeView(DataunitEntity dataunitEntity)
        {
            return GetTestData(dataunitEntity, 0, null);
        }
        /// <summary>
        /// Starts the tree at the given parent ID without a parent object. With parentTestData
        /// null, the exam and questionnaire retyping rules, which need a parent, never fire for the
        /// first level.
        /// </summary>
        public ObservableCollection<TestData> GetTestDataTreeView(DataunitEntity dataunitEntity, int parentID)
        {
            return GetTestData(dataunitEntity, parentID, null);
        }
        
        /// <summary>
        /// Passes the supplied item as parent of the first level. With the default parentID of 0,
        /// the two parent-based retyping rules are skipped because they require parentID above 0,
        /// while the root rule for subjects still applies.
        /// </summary>
        public ObservableCollection<TestData> GetTestDataTreeView(DataunitEntity dataunitEntity, TestData testData, int parentID = 0)
        {
            return GetTestData(dataunitEntity, parentID, testData);
        }

        /// <summary>
        /// Returns one single-item collection per top-level row, each holding that row's node with
        /// its subtree, as built by GetTestDataList.
        /// </summary>
        public List<ObservableCollection<TestData>> GetTestDataListTreeView(DataunitEntity dataunitEntity)
        {
            return GetTestDataList(dataunitEntity, 0, null);
        }

        /// <summary>
        /// Recursively turns KeyDt rows into TestData nodes. Each call scans every key row, keeps
        /// the ones whose parent ID equals parentID, builds a node, adjusts its type and name, and
        /// recurses with the node's own ID to fill its children. Children keep the row order of
        /// KeyDt, and every level rescans the whole table.
        /// </summary>
        private ObservableCollection<TestData> GetTestData(DataunitEntity dataunitEntity, long parentID, TestData parentTestData)
        {
            ObservableCollection<TestData> oTestDataList = new ObservableCollection<TestData>();
            foreach (DataRow dr in dataunitEntity.KeyDt.Rows)
            {
                // Unboxing to long needs the parent ID column to hold Int64 values; a boxed value
                // of any other type makes this cast throw InvalidCastException.
                if ((long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()] == parentID)
                {
                    long id = (long)dr[DataunitEntity.GetColumnName_KeyTable_ID()];
                    // The type column is read through ToString and int.Parse, so it works whether
                    // it stores an integer of any width or digit text; the number is cast to
                    // EnumTestType without any range check.
                    TestData td = new TestData(id, (long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()], (string)dr[DataunitEntity.GetColumnName_keyTable_DataunitName()], (TestData.EnumTestType)int.Parse(dr[DataunitEntity.GetColumnName_KeyTable_DataunitType()].ToString()), parentTestData, dataunitEntity);
                    // parentID and parent are assigned again after construction, so these values
                    // hold whatever the constructor did with the same arguments.
                    td.parentID = parentID;
                    td.parent = parentTestData;

                    // Only visible and hide are handled; any other result from
                    // GetDataunitVisiblity throws ArgumentOutOfRangeException and stops the whole
                    // tree build.
                    switch (dataunitEntity.GetDataunitVisiblity(id))
                    {
                        case DataunitVisiblity.visible:
                            td.Visibility = Visibility.Visible;
                            break;
                        case DataunitVisiblity.hide:
                            td.Visibility = Visibility.Collapsed;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // The retyping rules are checked in order and at most one applies: a test
                    // directly under an exam becomes a subject, a subject directly under a
                    // questionnaire or top folder becomes a test, and a subject at the root
                    // becomes a test. The parent type seen here is the parent's already adjusted
                    // type, because children are built after the parent's own retyping.
                    if (parentID > 0 && parentTestData != null && parentTestData.testType == TestData.EnumTestType.exam && td.testType == TestData.EnumTestType.test)
                    {
                        td.testType = TestData.EnumTestType.subject;
                    }
                    else if (parentID > 0 && parentTestData != null && (parentTestData.testType == TestData.EnumTestType.questionnaire || parentTestData.testType == TestData.EnumTestType.topFolder) && td.testType == TestData.EnumTestType.subject)
                    {
                        td.testType = TestData.EnumTestType.test;
                    }
                    else if (parentID == 0 && td.testType == TestData.EnumTestType.subject)
                    {
                        td.testType = TestData.EnumTestType.test;
                    }
                    else if (td.testType == TestData.EnumTestType.att_subject)
                    {
                        string days = "";
                        string hour = "";
                        string teacherName = "";
                        // Field<long> on the option parent ID column means the query expects Int64
                        // values there.
                        IEnumerable<DataRow> propertyQuery = from r in dataunitEntity.OptionDt.AsEnumerable()
                                                             where r.Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID()) == td.id
                                                             select r;
                        foreach (DataRow dr2 in propertyQuery)
                        {
                            switch ((string)dr2[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                            {
                                case "att_Days":
                                    // ToString of a DBNull value is an empty string, so null
                                    // option values are skipped the same way as empty ones.
                                    if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                    {
                                        days = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    }
                                    break;
                                case "att_Hour":
                                    if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                    {
                                        hour = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString() + "時限";
                                    }                                   
                                    break;
                                case "att_TeacherName":
                                    if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                    {
                                        teacherName = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    }
                                    break;
                            }
                        }
                        // The parts are always joined in the order days, hour, teacher, whatever
                        // order the option rows come in.
                        td.name = td.name + days + hour + teacherName;
                    }
                    // Recursion stops at a node that no key row names as its parent; that node
                    // gets an empty children collection rather than null.
                    td.children = GetTestData(dataunitEntity, td.id, td);
                    oTestDataList.Add(td);
                }
            }
            return oTestDataList;
        }
        /// <summary>
        /// Works like GetTestDataTreeView, but among rows of type dType it keeps only the one whose
        /// ID is selectYearID; see GetTestData_SetTop.
        /// </summary>
        public ObservableCollection<TestData> GetTestDataTreeView_Top(DataunitEntity dataunitEntity, int parentID, TestData parentTestData, long selectYearID, TestData.EnumTestType dType)
        {
            return GetTestData_SetTop(dataunitEntity, parentID, parentTestData, selectYearID, dType);
        }
        /// <summary>
        /// A variant of GetTestData that filters rows of type dType. Such a row is kept only when
        /// its ID equals selectYearID, while rows of any other type are kept as usual. The same
        /// filter goes down the recursion, so it applies at every depth. Example: with two dType
        /// nodes of IDs 5 and 7 under the root and selectYearID 7, node 5 and its whole subtree are
        /// left out and node 7 stays.
        /// </summary>
        private ObservableCollection<TestData> GetTestData_SetTop(DataunitEntity dataunitEntity, long parentID, TestData parentTestData,long selectYearID, TestData.EnumTestType dType)
        {
            ObservableCollection<TestData> oTestDataList = new ObservableCollection<TestData>();
            foreach (DataRow dr in dataunitEntity.KeyDt.Rows)
            {
                if ((long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()] == parentID)
                {
                    // && binds tighter than ||, so this reads as "the type differs from dType, or
                    // the type equals dType and the ID equals selectYearID".
                    if (int.Parse(dr[DataunitEntity.GetColumnName_KeyTable_DataunitType()].ToString()) != (int)dType ||
                        int.Parse(dr[DataunitEntity.GetColumnName_KeyTable_DataunitType()].ToString()) == (int)dType && (long)dr[DataunitEntity.GetColumnName_KeyTable_ID()] == selectYearID
                        )
                    { 
                        long id = (long)dr[DataunitEntity.GetColumnName_KeyTable_ID()];
                        TestData td = new TestData(id, (long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()], (string)dr[DataunitEntity.GetColumnName_keyTable_DataunitName()], (TestData.EnumTestType)int.Parse(dr[DataunitEntity.GetColumnName_KeyTable_DataunitType()].ToString()), parentTestData, dataunitEntity);
                        td.parentID = parentID;
                        td.parent = parentTestData;

                        // Visibility, retyping and att_subject naming below follow the same rules
                        // as in GetTestData.
                        switch (dataunitEntity.GetDataunitVisiblity(id))
                        {
                            case DataunitVisiblity.visible:
                                td.Visibility = Visibility.Visible;
                                break;
                            case DataunitVisiblity.hide:
                                td.Visibility = Visibility.Collapsed;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        if (parentID > 0 && parentTestData != null && parentTestData.testType == TestData.EnumTestType.exam && td.testType == TestData.EnumTestType.test)
                        {
                            td.testType = TestData.EnumTestType.subject;
                        }
                        else if (parentID > 0 && parentTestData != null && (parentTestData.testType == TestData.EnumTestType.questionnaire || parentTestData.testType == TestData.EnumTestType.topFolder) && td.testType == TestData.EnumTestType.subject)
                        {
                            td.testType = TestData.EnumTestType.test;
                        }
                        else if (parentID == 0 && td.testType == TestData.EnumTestType.subject)
                        {
                            td.testType = TestData.EnumTestType.test;
                        }
                        else if (td.testType == TestData.EnumTestType.att_subject)
                        {
                            string days = "";
                            string hour = "";
                            string teacherName = "";
                            IEnumerable<DataRow> propertyQuery = from r in dataunitEntity.OptionDt.AsEnumerable()
                                                                 where r.Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID()) == td.id
                                                                 select r;
                            foreach (DataRow dr2 in propertyQuery)
                            {
                                switch ((string)dr2[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                                {
                                    case "att_Days":
                                        if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                        {
                                            days = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                        }
                                        break;
                                    case "att_Hour":
                                        if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                        {
                                            hour = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString() + "時限";
                                        }
                                        break;
                                    case "att_TeacherName":
                                        if (dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                                        {
                                            teacherName = "_" + dr2[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                        }
                                        break;
                                }
                            }
                            td.name = td.name + days + hour + teacherName;
                        }

                        // Recursing into GetTestData_SetTop rather than GetTestData keeps the
                        // dType filter for the deeper levels.
                        td.children = GetTestData_SetTop(dataunitEntity, td.id, td, selectYearID, dType);
                        oTestDataList.Add(td);
                    }
                }
            }
            return oTestDataList;
        }

        //TreeViewで階層ごとのデータを配列で返す
        private List<ObservableCollection<TestData>> GetTestDataList(DataunitEntity dataunitEntity, long parentID, TestData parentTestData)
        {
            // Each direct child of parentID becomes its own single-item collection in the returned
            // list, in KeyDt row order. That child node gets the retyping rules but not the
            // visibility switch or the att_subject name suffix. Its subtree is built by
            // GetTestData, so the nodes below it do get both. When no row matches, the result is
            // an empty list.
            List<ObservableCollection<TestData>> forCountTestDataList = new List<ObservableCollection<TestData>>();
            ObservableCollection<TestData> oTestDataList = new ObservableCollection<TestData>();
            TestData td = null;

            foreach (DataRow dr in dataunitEntity.KeyDt.Rows)
            {
                // td is reset for every row, so the check below wraps only a node built from the
                // current row and never one left over from an earlier match.
                td = null;
                if ((long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()] == parentID)
                {
                    td = new TestData((long)dr[DataunitEntity.GetColumnName_KeyTable_ID()], (long)dr[DataunitEntity.GetColumnName_KeyTable_ParentID()], (string)dr[DataunitEntity.GetColumnName_keyTable_DataunitName()], (TestData.EnumTestType)int.Parse(dr[DataunitEntity.GetColumnName_KeyTable_DataunitType()].ToString()), parentTestData, dataunitEntity);
                    td.parentID = parentID;
                    td.parent = parentTestData;

                    if (parentID > 0 && parentTestData != null && parentTestData.testType == TestData.EnumTestType.exam && td.testType == TestData.EnumTestType.test)
                    {
                        td.testType = TestData.EnumTestType.subject;
                    }
                    else if (parentID > 0 && parentTestData != null && (parentTestData.testType == TestData.EnumTestType.questionnaire || parentTestData.testType == TestData.EnumTestType.topFolder) && td.testType == TestData.EnumTestType.subject)
                    {
                        td.testType = TestData.EnumTestType.test;
                    }
                    else if (parentID == 0 && td.testType == TestData.EnumTestType.subject)
                    {
                        td.testType = TestData.EnumTestType.test;
                    }
                    // The children come from GetTestData with this node as parent, so their
                    // parent-based retyping sees this node's adjusted type.
                    td.children = GetTestData(dataunitEntity, td.id, td);
                    oTestDataList.Add(td);
                }
                if (td != null)
                {
                    ObservableCollection<TestData> parentTestDataTreeView = new ObservableCollection<TestData>();
                    parentTestDataTreeView.Add(td);
                    forCountTestDataList.Add(parentTestDataTreeView);
                 }
            }
            return forCountTestDataList;
        }

        //データ集計
        public static void SetDatataTable(ref DataSet dataunitDs, long parentID, TestData.EnumTestType dataunitType, string dataunitName, Hashtable propertyHt = null)
        {
            //DATAUNITTABLE
            DataRow keyDr = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].NewRow();
            // Appends one key row to the passed data set and, when properties are given, one
            // option row per entry. The key row gets ID 0 and stores the type as long. The option
            // rows put parentID in their parent ID column, the same value the key row holds as its
            // parent. startDate and endDate are normalized first by ChangeDateTime, which changes
            // the caller's Hashtable in place. Entries come out in Hashtable order, which is
            // unspecified.
            keyDr[DataunitEntity.GetColumnName_KeyTable_ID()] = 0;
            keyDr[DataunitEntity.GetColumnName_KeyTable_ParentID()] = parentID;
            keyDr[DataunitEntity.GetColumnName_keyTable_DataunitName()] = dataunitName;
            keyDr[DataunitEntity.GetColumnName_KeyTable_DataunitType()] = (long)dataunitType;
            dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Add(keyDr);

            //DATAUNITOPTIONTABLE
            if (propertyHt != null)
            {
                ChangeDateTime(propertyHt);
                foreach (DictionaryEntry DE in propertyHt)
                {
                    DataRow OptionDr = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
                    OptionDr[DataunitEntity.GetColumnName_OptionTable_ParentID()] = parentID;
                    OptionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()] = DE.Key.ToString();
                    // Each value goes through ToString, so a DateTime not already replaced by
                    // ChangeDateTime becomes text in the current culture's format, and a null
                    // value makes this call throw NullReferenceException.
                    OptionDr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = DE.Value.ToString();
                    dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(OptionDr);
                }
            }
        }

        //「-年-月-日」⇒「：/onlyDate：00：00」
        public static void ChangeDateTime(Hashtable propertyHt)
        {
            // Only the keys startDate and endDate are touched. Each value is turned into text and
            // replaced by ChangeDate with isTime true, which gives the "yyyy/MM/dd HH:mm:ss" form.
            // Other keys stay as they are, and a missing key is skipped.
            if (propertyHt.ContainsKey("startDate"))
            {
                string startDate = propertyHt["startDate"].ToString();
                propertyHt["startDate"] = ChangeDate(startDate, true);
            }
            if (propertyHt.ContainsKey("endDate"))
            {
                string endDate = propertyHt["endDate"].ToString();
                propertyHt["endDate"] = ChangeDate(endDate, true);
            }
        }
        
        /////////////////////////////////////////////////////////////////////////
        //集計過程
        ////////////////////////////////////////////////////////////////////////
        #region ①setNamelistSettingPropertyDt_Exam
        //試験集計時名簿を基本情報以外のプロパティ系
        public static DataTable GetNamelistbaseProperties(DataunitEntity dataunitEntity, long selectId, long parentID, string settingXmlFilePath, string connectionString, DBType dbType)
        {
            // 名簿プロパティの基本テーブルを初期化
            DataTable basePropertiesDt = NamelistManager.GetEmptyPropertyDt(connectionString, dbType);

            // 入力フォームから生徒番号箇所の設定を取得
            string _numberDigit = dataunitEntity.GetOptionValue(parentID, "number_digit");
            // Builds the property rows for an exam namelist: one key row per used part of the
            // student number, then a final "氏名" row. number_digit holds one digit count per part,
            // separated by "|", and a "0" entry marks a part as unused. Position i in this array
            // matches row i of numberInfoDt, so the XML setting must list at least as many parts
            // as the option has entries.
            string[] numberDigitArray = _numberDigit.Split('|');

            // Enum.Parse accepts either a member name or its numeric text, and throws
            // ArgumentException on anything else. When isUsed_FrameLessSheet reads exactly "True",
            // the frameless grade-class layout replaces whatever numberType says.
            numberType numType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(parentID, "numberType"));
            if(dataunitEntity.GetOptionValue2(parentID,"isUsed_FrameLessSheet") == "True")
            {
                numType = numberType.framelessgradeClassNumber;
            }

            DataTable numberInfoDt = GetNumberInfoDt(settingXmlFilePath, numType);

            // The converter is loaded with the settings stored for parentID. When its regex table
            // has rows for a part's name, those rows decide that part's format and digit count
            // instead of the XML format.
            NumberConverter numConverter = new NumberConverter();
            numConverter.SetStringSettingDataTable(parentID, connectionString);

            // 生徒番号の各桁設定からプロパティを設定
            for (int i = 0; i < numberDigitArray.Length; i++)
            {
                // Example: "1|2|3" against three XML rows gives three key rows named after rows 0,
                // 1 and 2. "0|2|3" gives two rows, named after rows 1 and 2, because the index
                // still follows the array position.
                if (numberDigitArray[i] != "0")
                {
                    DataRow dr = basePropertiesDt.NewRow();
                    dr[NamelistEntity.GetColumnName_property_PARENTID()] = selectId;
                    dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = numberInfoDt.Rows[i]["name"];
                    dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
                    dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
                    dr[NamelistEntity.GetColumnName_property_checkDigit()] = true.ToString();
                    dr[NamelistEntity.GetColumnName_property_checkFormat()] = true.ToString();

                    // 正規表現テーブルを取得
                    var getRegTable = numConverter.GetRegexTable(numberInfoDt.Rows[i]["name"].ToString());
                    // With regex rows, minimum and maximum digits both take useDigit from
                    // GetRegexOfNumber, so imports must match exactly that length. Without regex
                    // rows, both take the configured digit count, and the format comes from the
                    // XML.
                    if (getRegTable.Rows.Count > 0)
                    {
                        int useDigit = 0;
                        dr[NamelistEntity.GetColumnName_property_format()] =
                            GetRegexOfNumber(int.Parse(numberDigitArray[i]), getRegTable, ref useDigit);
                        dr[NamelistEntity.GetColumnName_property_minimumDigit()] = useDigit;
                        dr[NamelistEntity.GetColumnName_property_maximumDigit()] = useDigit;
                    }
                    else
                    {
                        dr[NamelistEntity.GetColumnName_property_format()] = numberInfoDt.Rows[i]["format"];
                        dr[NamelistEntity.GetColumnName_property_minimumDigit()] = int.Parse(numberDigitArray[i]);
                        dr[NamelistEntity.GetColumnName_property_maximumDigit()] = int.Parse(numberDigitArray[i]);
                    }
                    basePropertiesDt.Rows.Add(dr);
                }
            }

            // 氏名を最終行に追加
            DataRow dr2 = basePropertiesDt.NewRow();
            // The name row always comes last. It is not a key, allows 0 to 100 characters and has
            // no format check.
            dr2[NamelistEntity.GetColumnName_property_PARENTID()] = selectId;
            dr2[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "氏名";
            dr2[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr2[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
            dr2[NamelistEntity.GetColumnName_property_checkDigit()] = true.ToString();
            dr2[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr2[NamelistEntity.GetColumnName_property_maximumDigit()] = 100;
            dr2[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
            dr2[NamelistEntity.GetColumnName_property_format()] = "";

            basePropertiesDt.Rows.Add(dr2);

            return basePropertiesDt;
        }


        /// <summary>
        /// Builds year-level namelist properties: one key row per XML row for the option's
        /// numberType, then a non-key "氏名" row. Unlike GetNamelistbaseProperties, it ignores
        /// number_digit, the frameless flag and the converter. It leaves the digit-check and format
        /// columns of the number rows as the empty table supplies them. dbType defaults to SQLite.
        /// </summary>
        public static DataTable GetNamelistbaseProperties_Year(DataunitEntity dataunitEntity, long selectId, long parentID, 
            string settingXmlFilePath, string connectionString, DBType dbType = DBType.SQLite)
        {
            //フォームが「試験集計時」 または 「テスト集計時」の場合   
            DataTable basePropertiesDt = NamelistManager.GetEmptyPropertyDt(connectionString, dbType);

            numberType numType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(parentID, "numberType"));
            DataTable numberInfoDt = GetNumberInfoDt(settingXmlFilePath, numType);
            
            for (int i = 0; i < numberInfoDt.Rows.Count; i++)
            {
                DataRow dr = basePropertiesDt.NewRow();
                dr[NamelistEntity.GetColumnName_property_PARENTID()] = selectId;
                dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = numberInfoDt.Rows[i]["name"];
                dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
                dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
                basePropertiesDt.Rows.Add(dr);
            }
            //入力フォームから氏名
            DataRow dr2 = basePropertiesDt.NewRow();
            dr2[NamelistEntity.GetColumnName_property_PARENTID()] = selectId;
            dr2[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "氏名";
            dr2[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr2[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
            dr2[NamelistEntity.GetColumnName_property_format()] = "";
            basePropertiesDt.Rows.Add(dr2);
            return basePropertiesDt;
        }

        /// <summary>
        /// Enables the namelist button on the control that matches the item's type. An empty or
        /// null isUsedNamelist option counts as true; any other text goes through bool.Parse, which
        /// throws FormatException on text other than true or false in any casing. The control is
        /// cast by type: exam to UcMainExamButton, test and subject to UcMainTestButton,
        /// questionnaire to UcMainQuestionnaireButton. A mismatched control throws
        /// InvalidCastException, and any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private static void setEnableBtnNamelist(TestData testData,UserControl uc, DataunitEntity dataunitEntity)
        {
            string optionValue = dataunitEntity.GetOptionValue2(testData.id, "isUsedNamelist");
            bool isUsedNamelist;

            // オプション値が空か判定し、空であれば true を設定
            if (string.IsNullOrEmpty(optionValue))
            {
                isUsedNamelist = true;
            }
            else
            {
                // 空でなければ bool に変換して設定
                isUsedNamelist = bool.Parse(optionValue);
            }

            switch(testData.testType)
            {
                case TestData.EnumTestType.exam:
                    ((UcMainExamButton)uc).btnNameList.IsEnabled = isUsedNamelist;
                    break;
                case TestData.EnumTestType.test:
                    ((UcMainTestButton)uc).btnNameList.IsEnabled = isUsedNamelist;
                    break;
                case TestData.EnumTestType.subject:
                    ((UcMainTestButton)uc).btnNameList.IsEnabled = isUsedNamelist;
                    break;
                case TestData.EnumTestType.questionnaire:
                    ((UcMainQuestionnaireButton)uc).btnNameList.IsEnabled = isUsedNamelist;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region ②SetStatusOfTest

        /// <summary>
        /// Fills the info text box for a test and sets its buttons. setEnableBtnNamelist sets the
        /// namelist button first. While the text is built, three facts are gathered: namelist
        /// registered, answer settings registered, sheets read. Finally every button is enabled and
        /// then switched off layer by layer. The later check on btnNameList.IsEnabled relies on
        /// that button having been set earlier in this call, so the order of steps matters.
        /// isUsedAnswerSetting false treats answer settings as present and hides the answer-setting
        /// and output buttons.
        /// </summary>
        public static void SetStatusOfTest(TestData test, string settingConnectionString, DataunitEntity dataunitEntity, ref TextBox tbxTestInfo, ref UcMainTestButton ucTest, MarkKunSetting markKunSetting, bool isUsedAnswerSetting = true)
        {
            //名簿登録ボタン有効化
            setEnableBtnNamelist(test, ucTest, dataunitEntity);

            bool isRegistedNameList = false;
            bool isRegistedAnswerSetting = false;
            bool isReadValid = false;
            
            #region ①現在のステータスを表示
            StringBuilder sbTestInfo = new StringBuilder();

            bool isUsedCorrect = true;

            // ChangeDate with isTime false renders "yyyy年MM月dd日". A stored value that neither of
            // ChangeDate's parsers accepts makes it throw.
            string startDateStr = dataunitEntity.GetOptionValue2(test.id, "startDate");
            string startDate = ChangeDate(startDateStr, false);
            sbTestInfo.Append("開始日：");
            sbTestInfo.Append(startDate);
            // Any non-empty isUsed_FrameLessSheet value, not only "True", selects the frameless
            // branch and marks the test IsFrameLess.
            if(string.IsNullOrEmpty(dataunitEntity.GetOptionValue2(test.id, "isUsed_FrameLessSheet")))
            {
                sbTestInfo.Append("　シート型番：");
                sbTestInfo.AppendLine(dataunitEntity.GetOptionValue2(test.id, "sheetType"));
                test.IsFrameLess = false;
            }
            else
            {
                sbTestInfo.Append("　シート型番：なし（");
                sbTestInfo.Append(dataunitEntity.GetOptionValue2(test.id, "FrameLessSheetSize"));
                // On failure, TryParse leaves the enum's default value. Only SingleSide and
                // DoubleSide add a side label, so any other value adds nothing after the size.
                Enum.TryParse<FrameLessSheetSide>(dataunitEntity.GetOptionValue2(test.id,"FrameLessSheetSide"), out var eFrameLessSheetSide);
                switch (eFrameLessSheetSide)
                {
                    case FrameLessSheetSide.SingleSide:
                        sbTestInfo.Append("片面）");
                        break;
                    case FrameLessSheetSide.DoubleSide:
                        sbTestInfo.Append("両面）");
                        break;
                }
                sbTestInfo.AppendLine("　" + dataunitEntity.GetOptionValue2(test.id, "sheetType"));
                // The frameless sort button is enabled here and is switched off later only when no
                // sheets have been read.
                ucTest.btnFrameLessSheetSort.IsEnabled = true;
                test.IsFrameLess = true;
            }

            // When isUsedNamelist_GoogleClassroom parses as true, the local namelist count is
            // skipped, the namelist counts as registered and the namelist button is disabled.
            // Empty or unparsable text leaves the flag false.
            string tmpisUsedNamelist_GoogleClassroom = dataunitEntity.GetOptionValue2(test.id, "isUsedNamelist_GoogleClassroom");
            bool isUsedNamelist_GoogleClassroom = false;

            if (!string.IsNullOrEmpty(tmpisUsedNamelist_GoogleClassroom))
            {
                bool.TryParse(tmpisUsedNamelist_GoogleClassroom, out isUsedNamelist_GoogleClassroom);
            }

            if (!isUsedNamelist_GoogleClassroom)
            {
                //名簿設定人数----------------------------------------------------------↓
                int examineeCount = NamelistEntity.GetExamineeCount(settingConnectionString, test.id, DBType.SQLite);
                // A test with no examinees of its own still counts as registered if its parent has
                // any. The text always shows this test's own count: 0 here and 30 on the parent
                // shows "名簿登録：0人" while output stays allowed.
                if (examineeCount > 0)
                {
                    isRegistedNameList = true;
                }
                else if (test.parent != null && test.parent.id > 0)
                {
                    if (NamelistEntity.GetExamineeCount(settingConnectionString, test.parent.id, DBType.SQLite) > 0)
                    {
                        isRegistedNameList = true;
                    }
                }
                sbTestInfo.Append("名簿登録：");
                sbTestInfo.Append(examineeCount);
                sbTestInfo.Append("人　");
            }
            else
            {
                isRegistedNameList = true;
                ucTest.btnNameList.IsEnabled = false;
            }
            //名簿設定----------------------------------------------------------↑



            if (isUsedAnswerSetting)
            {
                //正解設定---------------------------------------------------------↓
                sbTestInfo.Append("正解配点：");
                // A test whose 科目 option equals "自己採点シート" counts as having answer settings even
                // without stored question settings.
                if (QuestionSettingEntity.CheckRegistedQuestionSetting(settingConnectionString, test.id, DBType.SQLite)
                    || "自己採点シート" == dataunitEntity.GetOptionValue2(test.id, "科目")
                )
                {
                    isRegistedAnswerSetting = true;
                    sbTestInfo.Append("登録済み　");
                }
                else
                {
                    sbTestInfo.Append("なし　");
                }
                //正解設定---------------------------------------------------------↑
            }
            else
            {
                isRegistedAnswerSetting = true;
                isUsedCorrect = false;
            }
            //読取シート数-----------------------------------------------------------↓
            int readCount = ScannedDataEntityUseDataUnit.GetReadCount(settingConnectionString, test.id, DBType.SQLite);
            // One read sheet is enough to make the result-related buttons usable below.
            if (readCount > 0)
            {
                isReadValid = true;
            }
            sbTestInfo.Append("　読み取り枚数：");
            sbTestInfo.Append(readCount);
            sbTestInfo.Append("枚");
            //読取シート数-----------------------------------------------------------↑

            tbxTestInfo.Text = sbTestInfo.ToString();
            #endregion


            #region ②現在のステータスから利用できるボタンを選択
            bool existReport = false;
            // Output button visibility: hidden when the setting turns it off. For the free edition
            // under either of the two display names checked here, it shows only if
            // GetFiles_Customs finds report files for this item's type name and report folder. In
            // every other case it shows. existReport keeps the outcome for the final visibility
            // step.
            if (markKunSetting.isVisibleBtnOutputT)
            {
                if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                    License.GetLicense().AppEdition == AppEdition.free)
                {
                    string dataunitName = dataunitEntity.GetDataunitTypeName(test.id);
                    string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, test.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                    string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                    if (tmpFiles != null && tmpFiles.Length > 0)
                    {
                        ucTest.btnOutput.Visibility = Visibility.Visible;
                        existReport = true;
                    }
                    else
                    {
                        ucTest.btnOutput.Visibility = Visibility.Collapsed;
                        existReport = false;
                    }

                }
                else
                {
                    ucTest.btnOutput.Visibility = Visibility.Visible;
                    existReport = true;
                }
            }
            else
            {
                ucTest.btnOutput.Visibility = Visibility.Collapsed;
                existReport = false;
            }
            

            // The frameless sort button is shown only for frameless tests.
            if (!test.IsFrameLess)
            {
                ucTest.btnFrameLessSheetSort.Visibility = Visibility.Collapsed;
            }
            else
            {
                ucTest.btnFrameLessSheetSort.Visibility = Visibility.Visible;
            }

            // Every action button starts enabled and the checks below only disable, so a button
            // stays enabled only when it passes every check. Example: sheets read but no answer
            // settings leaves correct, score result, output, read, CSV read and combine import all
            // disabled.
            ucTest.btnCorrect.IsEnabled = true;
            ucTest.btnScoreResult.IsEnabled = true;
            ucTest.btnOutput.IsEnabled = true;
            ucTest.btnScoreResult.IsEnabled = true;
            ucTest.btnRead.IsEnabled = true;
            ucTest.btnScoreResult.IsEnabled = true;
            ucTest.btnReadCsv.IsEnabled = true;
            ucTest.btnImportCombimeFile.IsEnabled = true;

            // Without read sheets, correcting, results and output are disabled, and so is
            // frameless sorting, but reading stays possible.
            if (!isReadValid)
            {
                ucTest.btnCorrect.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;
                ucTest.btnOutput.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;

                if(test.IsFrameLess)
                {
                    ucTest.btnFrameLessSheetSort.IsEnabled = false;
                }
            }
            // Without answer settings, reading is blocked as well, together with CSV reading and
            // the combine-file import.
            if (!isRegistedAnswerSetting)
            {
                ucTest.btnCorrect.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;
                ucTest.btnOutput.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;
                ucTest.btnRead.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;
                ucTest.btnReadCsv.IsEnabled = false;
                ucTest.btnImportCombimeFile.IsEnabled = false;
            }
            // This blocks output only while the namelist button is usable. If setEnableBtnNamelist
            // or the classroom option disabled that button, a missing namelist does not block
            // output or the combine import.
            if (ucTest.btnNameList.IsEnabled && !isRegistedNameList)
            {
                ucTest.btnOutput.IsEnabled = false;
                ucTest.btnImportCombimeFile.IsEnabled = false;
            }
            // For the self-scoring subject, the answer-setting and score-result buttons end up
            // disabled whatever the checks above decided.
            if ("自己採点シート" == dataunitEntity.GetOptionValue2(test.id, "科目"))
            {
                ucTest.btnAnswerSetting.IsEnabled = false;
                ucTest.btnScoreResult.IsEnabled = false;
            }
            else
            {
                ucTest.btnAnswerSetting.IsEnabled = true;
            }
            // When answer settings are not used, answer setting and output are hidden even if a
            // report exists. Otherwise output visibility is set again from existReport.
            if (!isUsedCorrect)
            {
                ucTest.btnAnswerSetting.Visibility = Visibility.Collapsed;
                ucTest.btnOutput.Visibility = Visibility.Collapsed;
            }
            else
            {
                ucTest.btnAnswerSetting.Visibility = Visibility.Visible;

                if(existReport)
                {
                    ucTest.btnOutput.Visibility = Visibility.Visible;
                }
                else
                {
                    ucTest.btnOutput.Visibility = Visibility.Collapsed;
                }
            }
            #endregion

            // An empty isCombineTest option means false; any other text goes through bool.Parse.
            string isCombine = dataunitEntity.GetOptionValue2(test.id, "isCombineTest");
            test.IsCombineTest = isCombine.Length > 0 ? bool.Parse(isCombine) : false;
        }


        #endregion
        #region ③SetStatusOfExam
        /// <summary>
        /// Sets the exam's buttons and info text. Multi-sheet reading and read-data sorting start
        /// hidden. They appear only when CheckMarkColumn finds a subject column setting and a child
        /// with a 科目 option, and only if the matching settings flags allow them. Output visibility
        /// follows the same free-edition rule as for tests. Whether output is enabled comes from
        /// checkExamReportable, which also supplies the exam's examinee count shown in the text.
        /// </summary>
        public static void SetStatusOfExam(TestData exam, string settingConnectionString, DataunitEntity dataunitEntity, 
            ref TextBox tbxTestInfo, ref UcMainExamButton ucExam, string[] kamokuTypes, MarkKunSetting markkunSetting)
        {
            setEnableBtnNamelist(exam, ucExam, dataunitEntity);

            ucExam.btnReadDataSort.Visibility = Visibility.Collapsed;
            ucExam.btnReadMultiSheet.Visibility = Visibility.Collapsed;

            if (CheckMarkColumn(exam, dataunitEntity, kamokuTypes))
            {
                if (markkunSetting.isVisibleBtnReadMultiSheetE)
                {
                    ucExam.btnReadMultiSheet.Visibility = Visibility.Visible;
                    ucExam.btnReadMultiSheet.IsEnabled = true;
                }
                if(markkunSetting.isVisibleBtnReadDataSortE)
                {
                    ucExam.btnReadDataSort.Visibility = Visibility.Visible;
                    // Sorting starts disabled and is enabled only when CheckSortData finds read
                    // sheets. If the sort button was not made visible, CheckSortData can still
                    // enable it while it stays collapsed.
                    ucExam.btnReadDataSort.IsEnabled = false;
                }

                if (CheckSortData(exam, dataunitEntity, settingConnectionString))
                {
                    ucExam.btnReadDataSort.IsEnabled = true;
                }
            }
            if (markkunSetting.isVisibleBtnOutputE)
            {
                if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                    License.GetLicense().AppEdition == AppEdition.free)
                {
                    string dataunitName = dataunitEntity.GetDataunitTypeName(exam.id);
                    string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, exam.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                    string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                    if (tmpFiles != null && tmpFiles.Length > 0)
                    {
                        ucExam.btnOutput.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ucExam.btnOutput.Visibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    ucExam.btnOutput.Visibility = Visibility.Visible;
                }
            }
            else
            {
                ucExam.btnOutput.Visibility = Visibility.Collapsed;
            }


            // checkExamReportable fills examineeCount through the ref parameter, and the text
            // below reuses it.
            int examineeCount = 0;
            if (checkExamReportable(exam, settingConnectionString, ref examineeCount))
            {
                ucExam.btnOutput.IsEnabled = true;
            }
            else
            {
                ucExam.btnOutput.IsEnabled = false;
            }

            //レポート
            StringBuilder sbExamInfo = new StringBuilder();
            // Start and end dates both go through ChangeDate in date-only form.
            sbExamInfo.Append("開始日：");
            string startDateStr = dataunitEntity.GetOptionValue2(exam.id, "startDate");
            string startDate = ChangeDate(startDateStr, false);
            sbExamInfo.Append(startDate);
            sbExamInfo.Append("　終了日：");
            string endDateStr = dataunitEntity.GetOptionValue2(exam.id, "endDate");
            string endDate = ChangeDate(endDateStr, false);
            sbExamInfo.AppendLine(endDate);
            sbExamInfo.Append("試験名簿登録：");
            sbExamInfo.Append(examineeCount);
            sbExamInfo.Append("人");
            tbxTestInfo.Text = sbExamInfo.ToString();
        }

        #endregion

        #region ④SetStatusOfQuestionnaire

        /// <summary>
        /// The questionnaire counterpart of SetStatusOfTest, without frameless handling; the text
        /// labels the answer part "設問設定". setEnableBtnNamelist decides the namelist button, and it
        /// is turned off when isUsedNamelist_GoogleClassroom is true. The buttons are enabled first
        /// and then disabled by the read and settings checks.
        /// </summary>
        public static void SetStatusOfQuestionnaire(TestData test, string settingConnectionString, DataunitEntity dataunitEntity, ref TextBox tbxTestInfo, ref UcMainQuestionnaireButton ucQuestionnaire, MarkKunSetting markKunSetting, bool isUsedAnswerSetting = true)
        {
            //名簿登録ボタン有効化
            setEnableBtnNamelist(test, ucQuestionnaire, dataunitEntity);

            bool isRegistedNameList = false;
            bool isRegistedAnswerSetting = false;
            bool isReadValid = false;

            StringBuilder sbTestInfo = new StringBuilder();
            
            bool isUsedCorrect = true;

            string startDateStr = dataunitEntity.GetOptionValue2(test.id, "startDate");
            string startDate = ChangeDate(startDateStr,false);
            sbTestInfo.Append("開始日：");
            sbTestInfo.Append(startDate);
            sbTestInfo.Append("　シート型番：");
            sbTestInfo.AppendLine(dataunitEntity.GetOptionValue2(test.id, "sheetType"));

            string tmpisUsedNamelist_GoogleClassroom = dataunitEntity.GetOptionValue2(test.id, "isUsedNamelist_GoogleClassroom");
            bool isUsedNamelist_GoogleClassroom = false;

            if(!string.IsNullOrEmpty(tmpisUsedNamelist_GoogleClassroom))
            {
                bool.TryParse(tmpisUsedNamelist_GoogleClassroom, out isUsedNamelist_GoogleClassroom);

            }

            if (!isUsedNamelist_GoogleClassroom)
            {
                //名簿設定人数----------------------------------------------------------↓
                int examineeCount = NamelistEntity.GetExamineeCount(settingConnectionString, test.id, DBType.SQLite);
                if (examineeCount > 0)
                {
                    isRegistedNameList = true;
                }
                else if (test.parent != null && test.parent.id > 0)
                {
                    if (NamelistEntity.GetExamineeCount(settingConnectionString, test.parent.id, DBType.SQLite) > 0)
                    {
                        isRegistedNameList = true;
                    }
                }
                sbTestInfo.Append("名簿登録：");
                sbTestInfo.Append(examineeCount);
                sbTestInfo.Append("人　");
            }
            else
            {
                isRegistedNameList = true;
                ucQuestionnaire.btnNameList.IsEnabled = false;
            }
            //名簿設定----------------------------------------------------------↑



            if (isUsedAnswerSetting)
            {
                //正解設定---------------------------------------------------------↓
                sbTestInfo.Append("設問設定：");
                if (QuestionSettingEntity.CheckRegistedQuestionSetting(settingConnectionString, test.id, DBType.SQLite)
                    || "自己採点シート" == dataunitEntity.GetOptionValue2(test.id, "科目")
                )
                {
                    isRegistedAnswerSetting = true;
                    sbTestInfo.Append("登録済み　");
                }
                else
                {
                    sbTestInfo.Append("なし　");
                }
                //正解設定---------------------------------------------------------↑
            }
            else
            {
                isRegistedAnswerSetting = true;
                isUsedCorrect = false;
            }
            //読取シート数-----------------------------------------------------------↓
            int readCount = ScannedDataEntityUseDataUnit.GetReadCount(settingConnectionString, test.id, DBType.SQLite);
            if (readCount > 0)
            {
                isReadValid = true;
            }
            sbTestInfo.Append("　読み取り枚数：");
            sbTestInfo.Append(readCount);
            sbTestInfo.Append("枚");
            //読取シート数-----------------------------------------------------------↑

            tbxTestInfo.Text = sbTestInfo.ToString();




            //利用できるボタン----------------------------------------------------------↓//
            bool existReport = false;

            if (markKunSetting.isVisibleBtnOutputT)
            {
                if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                    License.GetLicense().AppEdition == AppEdition.free)
                {
                    string dataunitName = dataunitEntity.GetDataunitTypeName(test.id);
                    string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, test.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                    string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                    if (tmpFiles != null && tmpFiles.Length > 0)
                    {
                        existReport = true;
                    }
                    else
                    {
                        existReport = false;
                    }

                }
                else
                {
                    existReport = true;
                }
            }
            else
            {
                existReport = false;
            }


            // Questionnaire buttons start enabled. Missing reads disable correcting and results;
            // missing question settings also disable reading and CSV reading.
            ucQuestionnaire.btnCorrect.IsEnabled = true;
            ucQuestionnaire.btnScoreResult.IsEnabled = true;
            ucQuestionnaire.btnScoreResult.IsEnabled = true;
            ucQuestionnaire.btnRead.IsEnabled = true;
            ucQuestionnaire.btnScoreResult.IsEnabled = true;
            ucQuestionnaire.btnReadCsv.IsEnabled = true;

            if (!isReadValid)
            {
                ucQuestionnaire.btnCorrect.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
            }
            if (!isRegistedAnswerSetting)
            {
                ucQuestionnaire.btnCorrect.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
                ucQuestionnaire.btnRead.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
                ucQuestionnaire.btnReadCsv.IsEnabled = false;
            }
            // As for tests, the self-scoring subject disables the answer-setting and score-result
            // buttons after the other checks.
            if ("自己採点シート" == dataunitEntity.GetOptionValue2(test.id, "科目"))
            {
                ucQuestionnaire.btnAnswerSetting.IsEnabled = false;
                ucQuestionnaire.btnScoreResult.IsEnabled = false;
            }
            else
            {
                ucQuestionnaire.btnAnswerSetting.IsEnabled = true;
            }
            // When answer settings are not in use, the answer-setting button is hidden.
            if (!isUsedCorrect)
            {
                ucQuestionnaire.btnAnswerSetting.Visibility = Visibility.Collapsed;
            }
            else
            {
                ucQuestionnaire.btnAnswerSetting.Visibility = Visibility.Visible;
            }
            //利用できるボタン----------------------------------------------------------↑//

        }

        #endregion

        #region 日付ステータス設定系共通
        /// <summary>
        /// Normalizes a date string. It first tries DateTime.TryParse with the current culture and
        /// falls back to RegexAndChangeDate. isTime true gives "yyyy/MM/dd HH:mm:ss"; false gives
        /// "yyyy年MM月dd日". In .NET custom formats, "/" and ":" are replaced by the current culture's
        /// date and time separators.
        /// </summary>
        public static string ChangeDate(string date, bool isTime)
        {
            System.DateTime dateTime;
            if (!DateTime.TryParse(date, out dateTime))
            {
                dateTime = RegexAndChangeDate(date, isTime);
            }
            if (isTime)
            {
                return dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                return dateTime.ToString("yyyy年MM月dd日");
            }
        }
        /// <summary>
        /// Pulls the first date out of free text in one of two forms: a four-digit year, then
        /// two-digit month and day separated by "/", optionally followed by "/" and one weekday
        /// character; or two digits, two digits and a four-digit year. The weekday part is removed.
        /// With isTime, the first h:mm:ss or hh:mm:ss found anywhere in the text is appended after
        /// a space.
        /// </summary>
        public static DateTime RegexAndChangeDate(string date, bool isTime)
        {
            var match = Regex.Match(date, @"\b(?:(\d{4})/(\d{2})/(\d{2})(?:/[日月火水木金土])?|(\d{2})/(\d{2})/(\d{4}))\b");
            string matchedDate = match.Value;
            // 正規表現を使って "/曜日" を削除
            string cleanedDateText = Regex.Replace(matchedDate, @"/[日月火水木金土]", "");

            string returnTime = cleanedDateText;
            if (isTime)
            {
                var matchForTime = System.Text.RegularExpressions.Regex.Match(date, @"\d{1,2}:\d{2}:\d{2}");
                string matchedTime = matchForTime.Value;
                if (!string.IsNullOrEmpty(matchedTime))
                {
                    returnTime = returnTime + " " + matchedTime;
                }
            }

            // The invariant culture reads the second form as month/day/year. With no date and no
            // time, the text is empty and Parse throws FormatException. A time alone parses as
            // that time on the current date.
            return DateTime.Parse(returnTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
        }



        #endregion

        #region ⑤SetStatusOfYear
        /// <summary>
        /// Shows the year panel and puts ucNumValuePanel into it. Removing the child at index 0
        /// first keeps a second control from stacking up each time a year is selected; any children
        /// after index 0 stay.
        /// </summary>
        public static void SetStatusOfYear(TestData year, string settingConnectionString, DataunitEntity dataunitEntity, ref StackPanel pnlYearInfo, MainWindow w, UcNumberValuePanel ucNumValuePanel)
        {
             
            long subjectID = -1;
            bool isExiststatus = checkAttYearStatus(year, settingConnectionString, out subjectID);

            pnlYearInfo.Visibility = Visibility.Visible;
            if(pnlYearInfo.Children.Count>0) 
            {
                pnlYearInfo.Children.RemoveAt(0);
            }
            pnlYearInfo.Children.Add(ucNumValuePanel);
        }

        #endregion

        #region ⑥SetStatusOfSubject
        /// <summary>
        /// Sets the subject buttons from the selection in the subject grid. Two or more selected
        /// rows disable every listed button and return early. Otherwise namelist, work creation and
        /// attendance setting are enabled. Subject detail depends on checkAttSubjectStatus, and
        /// detail, rate and alert depend on the licence having the "出欠管理" option.
        /// </summary>
        public static void SetStatusOfSubject(TestData subject, string settingConnectionString, DataunitEntity dataunitEntity, 
            ref UcMainSubjectButton ucSubject, ref StackPanel pnlYearInfo, ucSubjectFillterPanel ucNumValuePanel, UcMainSubjectTable ucMainSbjTable)
        {
            int examineeCount = 0;

            if (ucMainSbjTable.dgSubject.SelectedItems.Count >= 2)
            {
                ucSubject.btnNameList.IsEnabled = false;
                ucSubject.btnWorkCreate.IsEnabled = false;
                ucSubject.btnAttendanceSetting.IsEnabled = false;
                ucSubject.btnDetail.IsEnabled = false;
                ucSubject.btnAttendanceRate.IsEnabled = false;
                ucSubject.btnAttendaneAlart.IsEnabled = false;
                ucSubject.btnSubjectDetail.IsEnabled = false;
                return;
            }
            else
            {
                ucSubject.btnNameList.IsEnabled = true;
                ucSubject.btnWorkCreate.IsEnabled = true;
                ucSubject.btnAttendanceSetting.IsEnabled = true;
            }

            // Subject detail needs both examinees and read data, as checked by
            // checkAttSubjectStatus.
            bool isExiststatus = checkAttSubjectStatus(subject, settingConnectionString, ref examineeCount);
            if (isExiststatus)
            {
                ucSubject.btnSubjectDetail.IsEnabled = true;
            }
            else
            {
                ucSubject.btnSubjectDetail.IsEnabled = false;
            }
            

            if (License.GetLicense().CheckExistOption("出欠管理"))
            {
                ucSubject.btnDetail.IsEnabled = true;
                ucSubject.btnAttendanceRate.IsEnabled = true;
                ucSubject.btnAttendaneAlart.IsEnabled = true;
            }
            else
            {
                ucSubject.btnDetail.IsEnabled = false;
                ucSubject.btnAttendanceRate.IsEnabled = false;
                ucSubject.btnAttendaneAlart.IsEnabled = false;
            }
        }

        #endregion

        #region ⑦SetStatusOfWork
        /// <summary>
        /// Sets the work button panel. The namelist counts only through the parent's examinees.
        /// Answer settings are checked unless isUsedAnswerSetting is false, which counts them as
        /// present and turns off answer setting and output. With exactly one selected item, the
        /// buttons are enabled and then disabled layer by layer as in SetStatusOfTest; with any
        /// other count, they are all disabled and output is hidden.
        /// </summary>
        public static void SetStatusOfWork(TestData test, string settingConnectionString, DataunitEntity dataunitEntity,
            ref UcMainWorkButton ucWork, bool isUsedAnswerSetting, MainWindow w, int selectionItems)
        {
            bool isRegistedNameList = false;
            bool isRegistedAnswerSetting = false;
            bool isReadValid = false;
            bool isUsedCorrect = true;

            #region ①現在のステータスを表示
            StringBuilder sbTestInfo = new StringBuilder();

            string tmpStr = "";
            tmpStr += "開始日：";
            string startDate = DateTime.Parse(dataunitEntity.GetOptionValue(test.id, "startDate")).ToString("yyyy年MM月dd日");
            tmpStr += startDate;
            tmpStr += "　シート型番：";
            tmpStr += dataunitEntity.GetOptionValue(test.id, "sheetType");

            // For a work, only the parent's examinee count is consulted, never the work's own.
            if (test.parent != null && test.parent.id > 0)
            {
                if (NamelistEntity.GetExamineeCount(settingConnectionString, test.parent.id, DBType.SQLite) > 0)
                {
                    isRegistedNameList = true;
                }
            }

            if (isUsedAnswerSetting)
            {
                if (test.testType == TestData.EnumTestType.questionnaire)
                {
                    tmpStr += "　設問設定：";
                }
                else
                {
                    tmpStr += "　正解配点：";
                }
                // Unlike tests, the self-scoring subject does not count as having answer settings
                // here.
                if (QuestionSettingEntity.CheckRegistedQuestionSetting(settingConnectionString, test.id, DBType.SQLite))
                {
                    isRegistedAnswerSetting = true;
                    tmpStr += "登録済み　";
                }
                else
                {
                    tmpStr += "なし　";
                }
                
            }
            else
            {
                isRegistedAnswerSetting = true;
                isUsedCorrect = false;
            }

            tmpStr += Environment.NewLine;
            tmpStr += "読み取り枚数：";
            int readCount = ScannedDataEntityUseDataUnit.GetReadCount(settingConnectionString, test.id, DBType.SQLite);
            tmpStr = tmpStr + readCount.ToString() + "枚";

            if (readCount > 0)
            {
                isReadValid = true;
            }
            #endregion

            bool existReport = false;
            // Output visibility follows the free-edition rule, and existReport keeps the outcome
            // for the single-item branch.
            if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                License.GetLicense().AppEdition == AppEdition.free)
            {
                string dataunitName = dataunitEntity.GetDataunitTypeName(test.id);
                string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, test.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                if (tmpFiles != null && tmpFiles.Length > 0)
                {
                    ucWork.btnOutput.Visibility = Visibility.Visible;
                    existReport = true;
                }
                else
                {
                    ucWork.btnOutput.Visibility = Visibility.Collapsed;
                    existReport = false;
                }

            }
            else
            {
                ucWork.btnOutput.Visibility = Visibility.Visible;
                // Outside the restricted free case a report is always available.
                existReport = true;
            }
            // A selectionItems value other than 1, including 0, disables every action button and
            // hides output, without touching the answer-setting button.
            if (selectionItems == 1)
            {
                #region ②現在のステータスから利用できるボタンを選択


                ucWork.btnCorrect.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnOutput.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnRead.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnReadCsv.IsEnabled = true;

                if (!isReadValid)
                {
                    ucWork.btnCorrect.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnOutput.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                }
                if (!isRegistedAnswerSetting)
                {
                    ucWork.btnCorrect.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnOutput.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnRead.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnReadCsv.IsEnabled = false;
                }
                // Without a parent namelist, output stays disabled even when reads and answer
                // settings exist.
                if (!isRegistedNameList)
                {
                    ucWork.btnOutput.IsEnabled = false;
                }
                if (!isUsedCorrect)
                {
                    ucWork.btnAnswerSetting.IsEnabled = false;
                    ucWork.btnOutput.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ucWork.btnAnswerSetting.IsEnabled = true;
                    if(existReport)
                    {
                        ucWork.btnOutput.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ucWork.btnOutput.Visibility = Visibility.Collapsed;
                    }
                }
                #endregion
            }
            else
            {
                ucWork.btnCorrect.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnOutput.Visibility = Visibility.Collapsed;
                ucWork.btnOutput.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnRead.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnReadCsv.IsEnabled = false;
            }
        }


        #endregion

        #region ⑦SetStatusOfWork_attManagemet(出欠管理用)
        /// <summary>
        /// The attendance variant of SetStatusOfWork: same checks and button rules, but it builds
        /// no info text and does not read the startDate or sheetType options.
        /// </summary>
        public static void SetStatusOfWork_attManagemet(TestData test, string settingConnectionString, DataunitEntity dataunitEntity,
            ref UcMainWorkButton ucWork, bool isUsedAnswerSetting, MainWindow w, int selectionItems)
        {
            bool isRegistedNameList = false;
            bool isRegistedAnswerSetting = false;
            bool isReadValid = false;
            bool isUsedCorrect = true;

            if (test.parent != null && test.parent.id > 0)
            {
                if (NamelistEntity.GetExamineeCount(settingConnectionString, test.parent.id, DBType.SQLite) > 0)
                {
                    isRegistedNameList = true;
                }
            }

            if (isUsedAnswerSetting)
            {
                if (QuestionSettingEntity.CheckRegistedQuestionSetting(settingConnectionString, test.id, DBType.SQLite))
                {
                    isRegistedAnswerSetting = true;
                }                
            }
            else
            {
                isRegistedAnswerSetting = true;
                isUsedCorrect = false;
            }

            int readCount = ScannedDataEntityUseDataUnit.GetReadCount(settingConnectionString, test.id, DBType.SQLite);

            if (readCount > 0)
            {
                isReadValid = true;
            }

            bool existReport = false;
            if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                License.GetLicense().AppEdition == AppEdition.free)
            {
                string dataunitName = dataunitEntity.GetDataunitTypeName(test.id);
                string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, test.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                if (tmpFiles != null && tmpFiles.Length > 0)
                {
                    ucWork.btnOutput.Visibility = Visibility.Visible;
                    existReport = true;
                }
                else
                {
                    ucWork.btnOutput.Visibility = Visibility.Collapsed;
                    existReport = false;
                }

            }
            else
            {
                ucWork.btnOutput.Visibility = Visibility.Visible;
                existReport = true;
            }
            //利用できるボタン----------------------------------------------------------↓//


            if (selectionItems == 1)
            {
                #region ②現在のステータスから利用できるボタンを選択

                ucWork.btnCorrect.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnOutput.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnRead.IsEnabled = true;
                ucWork.btnScoreResult.IsEnabled = true;
                ucWork.btnReadCsv.IsEnabled = true;

                if (!isReadValid)
                {
                    ucWork.btnCorrect.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnOutput.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                }
                if (!isRegistedAnswerSetting)
                {
                    ucWork.btnCorrect.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnOutput.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnRead.IsEnabled = false;
                    ucWork.btnScoreResult.IsEnabled = false;
                    ucWork.btnReadCsv.IsEnabled = false;
                }
                if (!isRegistedNameList)
                {
                    ucWork.btnOutput.IsEnabled = false;
                }
                if (!isUsedCorrect)
                {
                    ucWork.btnAnswerSetting.IsEnabled = false;
                    ucWork.btnOutput.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ucWork.btnAnswerSetting.IsEnabled = true;
                    if(existReport)
                    {
                        ucWork.btnOutput.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ucWork.btnOutput.Visibility = Visibility.Collapsed;
                    }
                }
                #endregion
            }
            else
            {
                ucWork.btnCorrect.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnOutput.Visibility = Visibility.Collapsed;
                ucWork.btnOutput.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnRead.IsEnabled = false;
                ucWork.btnScoreResult.IsEnabled = false;
                ucWork.btnReadCsv.IsEnabled = false;
            }
        }
        #endregion


        #region 機能に関わらず利用できるのか・・・
        /// <summary>
        /// Returns false only in the free edition under either of the two checked display names,
        /// and only when GetFiles_Customs finds no report files for the item. Every other case
        /// returns true.
        /// </summary>
        public static bool checkFreeLicenceForMarkkun3(TestData test, string settingConnectionString, DataunitEntity dataunitEntity)
        {
            bool existReport = true;
            if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                License.GetLicense().AppEdition == AppEdition.free)
            {
                string dataunitName = dataunitEntity.GetDataunitTypeName(test.id);
                string reportFolderPath = ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, test.id, CustomSettingDirectory.GetCustomSettingDirectoryPath());
                string[] tmpFiles = OutputFilesGetterIF.GetFiles_Customs(dataunitName, reportFolderPath);
                if (tmpFiles != null && tmpFiles.Length > 0)
                {
                    existReport = true;
                }
                else
                {
                    existReport = false;
                }

            }
            else
            {
                existReport = true;
            }
            return existReport;
        }
        #endregion

        #region ⑧checkExamStatus
        /// <summary>
        /// Returns true as soon as one child test has registered question settings and at least one
        /// read sheet, plus either examinees of its own or an exam with examinees. The three DAOs
        /// are opened once, shared by every query in the loop, and disposed when the method
        /// returns. examineeCount receives the exam's own count. An exam with no children returns
        /// false.
        /// </summary>
        public static bool checkExamStatus(TestData exam, string settingConnectionString, ref int examineeCount)
        {
            bool isRegistedNameList;
            bool isRegistedAnswerSetting;
            bool isReadValid;
            bool existCombineTest = false;


            using (NameList namelistDao = new NameList(settingConnectionString, DBType.SQLite))
            using (Question questionDao = new Question(settingConnectionString, DBType.SQLite))
            using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(settingConnectionString, DBType.SQLite))
            {

                //試験名簿設定人数----------------------------------------------------------↓
                examineeCount = NamelistEntity.GetExamineeCount(exam.id, namelistDao);
                // An exam-level namelist counts for every child, so children without examinees of
                // their own can still qualify.
                if (examineeCount > 0)
                {
                    existCombineTest = true;
                }
                //名簿設定人数----------------------------------------------------------↑
                foreach (TestData test in exam.children)
                {
                    //対象テストが名簿登録されていない場合、集計結果ボタンが効かないので、１テストでも登録されていれば集計結果ボタンは使用可に------↓
                    isRegistedNameList = false;
                    // The flags are reset for each child, so one child's results do not carry over
                    // to the next.
                    isRegistedAnswerSetting = false;
                    isReadValid = false;
                    //名簿設定人数----------------------------------------------------------↓
                    int testExamineeCount = NamelistEntity.GetExamineeCount(test.id, namelistDao);
                    if (testExamineeCount > 0)
                    {
                        isRegistedNameList = true;
                    }
                    //名簿設定人数----------------------------------------------------------↑

                    //正解設定---------------------------------------------------------↓
                    if (QuestionSettingEntity.CheckRegistedQuestionSetting(test.id, questionDao))
                    {
                        isRegistedAnswerSetting = true;
                    }
                    //正解設定---------------------------------------------------------↑

                    //読取データ数-----------------------------------------------------------↓
                    int readCount = ScannedDataEntityUseDataUnit.GetReadCount(test.id, scannedDataDao);
                    if (readCount > 0)
                    {
                        isReadValid = true;
                    }
                    //読取データ数-----------------------------------------------------------↑
                    //1テストでも登録されていれば集計結果ボタンは使用可----------------------------------↑

                    //名簿情報、読取、情報が存在する場合にボタンを有効にする
                    if ((isRegistedNameList || existCombineTest) && isRegistedAnswerSetting && isReadValid)
                    {
                        return true;
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Gives the same answer as checkExamStatus, arranged so queries stop early. When the exam
        /// has examinees, a child only needs question settings and reads; when it has none, each
        /// child also needs examinees of its own. The &amp;&amp; chain skips a child's later
        /// queries as soon as one condition fails. examineeCount is the exam's own count either
        /// way.
        /// </summary>
        private static bool checkExamReportable(TestData exam, string settingConnectionString, ref int examineeCount)
        {
            using (NameList namelistDao = new NameList(settingConnectionString, DBType.SQLite))
            using (Question questionDao = new Question(settingConnectionString, DBType.SQLite))
            using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(settingConnectionString, DBType.SQLite))
            {

                examineeCount = NamelistEntity.GetExamineeCount(exam.id, namelistDao);
                if (examineeCount > 0)
                {
                    foreach (TestData test in exam.children)
                    {
                        if (QuestionSettingEntity.CheckRegistedQuestionSetting(test.id, questionDao)
                            && ScannedDataEntityUseDataUnit.GetReadCount(test.id, scannedDataDao) > 0
                        )
                        {
                            //名簿情報、読取、情報が存在する場合にボタンを有効にする
                            return true;
                        }
                    }
                }
                else
                {
                    foreach(TestData test in exam.children)
                    {
                        if (NamelistEntity.GetExamineeCount(test.id, namelistDao) > 0
                            && QuestionSettingEntity.CheckRegistedQuestionSetting(test.id, questionDao)
                            && ScannedDataEntityUseDataUnit.GetReadCount(test.id, scannedDataDao) > 0
                        )
                        {
                            //名簿情報、読取、情報が存在する場合にボタンを有効にする
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion
        #region ⑧checkAttYearStatus
        /// <summary>
        /// True when any child subject passes checkAttSubjectStatus. subjectID is set to each
        /// child's ID before its check. On success it holds the first passing subject; on failure
        /// it holds the last child's ID, or 0 when there are no children.
        /// </summary>
        public static bool checkAttYearStatus(TestData year, string settingConnectionString, out long subjectID)
        {
            subjectID = 0;
            int _examineeCount = 0;
            foreach (TestData test in year.children)
            {
                //対象テストが名簿登録されていない場合、集計結果ボタンが効かないので、１テストでも登録されていれば集計結果ボタンは使用可に------↓
                bool isStatus = checkAttSubjectStatus(test, settingConnectionString, ref _examineeCount);
                subjectID = test.id;

                //名簿情報、読取、情報が存在する場合にボタンを有効にする
                if (isStatus)
                { 
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region ⑨checkAttSubjectStatus
        /// <summary>
        /// True only when the subject has examinees and GetReadCount_Exam reports reads for it.
        /// examineeCount receives the examinee count even when the result is false.
        /// </summary>
        public static bool checkAttSubjectStatus(TestData subject, string settingConnectionString, ref int examineeCount)
        {
            bool isRegistedNameList = false;
            bool isReadValid = false;
            
            //名簿設定人数----------------------------------------------------------↓
            examineeCount = NamelistEntity.GetExamineeCount(settingConnectionString, subject.id, DBType.SQLite);
            if (examineeCount > 0)
            {
                isRegistedNameList = true;
            }
            //名簿設定人数----------------------------------------------------------↑

            //読取データ数-----------------------------------------------------------↓
            int readCount = ScannedDataEntityUseDataUnit.GetReadCount_Exam(settingConnectionString, subject.id, DBType.SQLite);
            if (readCount > 0)
            {
                isReadValid = true;
            }
            //読取データ数-----------------------------------------------------------↑

            //名簿情報、読取、情報が存在する場合にボタンを有効にする
            if (isRegistedNameList && isReadValid)
            {
                return true;
            }
            return false;
        }

        #endregion



        #region メインウィンドウ初期設定系
        /// <summary>
        /// True only when kamokuTypes has at least one entry that is neither null nor empty, and
        /// some child of the exam has a non-empty 科目 option. An array with no such entry returns
        /// false without looking at the children.
        /// </summary>
        private static bool CheckMarkColumn(TestData exam, DataunitEntity dataunitEntity, string[] kamokuTypes)
        {
            bool isSetKamoku = false;
            foreach (string tmpKamokuType in kamokuTypes)
            {
                if (tmpKamokuType != "" && tmpKamokuType != null)
                {
                    isSetKamoku = true;
                    break;
                }
            }
            if (isSetKamoku)
            {
                foreach (TestData test in exam.children)
                {
                    string kamoku = dataunitEntity.GetOptionValue(test.id, "科目");
                    if (kamoku.Length > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when a child with a 科目 option has read sheets. The 科目 test comes first in the
        /// &amp;&amp;, so children without it skip the read-sheet query.
        /// </summary>
        private static bool CheckSortData(TestData exam, DataunitEntity dataunitEntity, string settingConnectionString)
        {
            foreach (TestData test in exam.children)
            {
                string kamoku = dataunitEntity.GetOptionValue(test.id, "科目");
                if (kamoku.Length > 0 && ScannedDataEntityUseDataUnit.GetExistReadSheet(settingConnectionString, test.id, DBType.SQLite))
                {
                    return true;
                }
            }
            // The exam itself is checked last, so sheets read at exam level enable sorting even
            // when no child has any.
            if (ScannedDataEntityUseDataUnit.GetExistReadSheet(settingConnectionString, exam.id, DBType.SQLite))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 汎用メソッド系
        //基本情報数取得
        public static DataTable GetNumberInfoDt(string settingXmlFilePath, numberType numtype)
        {
            // Reads the number layout for numtype from the settings XML into a table of six string
            // columns, one row per number part. number gives one row and returns at the first
            // matching node. gradeClassNumber and customize split each attribute on ",", give one
            // row per name, and return at the first matching node. framelessgradeClassNumber does
            // the same but keeps scanning, so every matching node adds its rows. With no match,
            // the empty table is returned.
            DataTable numberInfoDt = new DataTable();

            numberInfoDt.Columns.Add("name", typeof(string));
            numberInfoDt.Columns.Add("defaultDigit", typeof(string));
            numberInfoDt.Columns.Add("minDigit", typeof(string));
            numberInfoDt.Columns.Add("maxDigit", typeof(string));
            numberInfoDt.Columns.Add("format", typeof(string));
            numberInfoDt.Columns.Add("visible", typeof(string));

            using (XControler xc = new XControler(settingXmlFilePath))
            {
                string strXPath = "//numberInfo/numberType"; //ルートのドキュメントからのXPathを記述
                // The XPath finds every numberType element under any numberInfo element in the
                // document.
                XmlNodeList nodeList = xc.getSelectNodes(strXPath);
                foreach (XmlNode node in nodeList)
                {
                    // All seven attributes are read before the type is compared, so every
                    // numberType node must carry all of them, matching or not; a missing one makes
                    // Attributes return null and this access throw.
                    string type = node.Attributes["type"].Value;
                    string name = node.Attributes["name"].Value;
                    string defaultDigit = node.Attributes["defaultDigit"].Value;
                    string minDigit = node.Attributes["minDigit"].Value;
                    string maxDigit = node.Attributes["maxDigit"].Value;
                    string format = node.Attributes["format"].Value;
                    string visible = node.Attributes["visible"].Value;
                    // TableName is overwritten for each node visited, so it holds the type text of
                    // the last node read before the method returns.
                    numberInfoDt.TableName = type;
                    // The type attribute goes through Enum.Parse, so it may be a member name or
                    // its number; any other text throws ArgumentException.
                    numberType xmlnumType = (numberType)Enum.Parse(typeof(numberType), type);
                    if (xmlnumType == numtype)
                    {
                        DataRow newNumberRow = numberInfoDt.NewRow();
                        switch(numtype)
                        {
                            case numberType.number:
                                        {
                                            newNumberRow["name"] = node.Attributes["name"].Value;
                                            newNumberRow["defaultDigit"] = node.Attributes["defaultDigit"].Value;
                                            newNumberRow["minDigit"] = node.Attributes["minDigit"].Value;
                                            newNumberRow["maxDigit"] = node.Attributes["maxDigit"].Value;
                                            newNumberRow["format"] = node.Attributes["format"].Value;
                                            newNumberRow["visible"] = node.Attributes["visible"].Value;

                                            numberInfoDt.Rows.Add(newNumberRow);

                                            return numberInfoDt;
                                        }
                            case numberType.gradeClassNumber:
                            case numberType.customize:
                                        {
                                            // The comma lists are indexed by position in the name
                                            // list, so each must have at least as many entries as
                                            // there are names. Names "A,B,C" with digits "1,2"
                                            // throw IndexOutOfRangeException at C. The visible
                                            // attribute is not split and goes to every row.
                                            string[] namelist = name.Split(',');
                                            string[] defaultDigits = defaultDigit.Split(',');
                                            string[] minDigits = minDigit.Split(',');
                                            string[] maxDigits = maxDigit.Split(',');
                                            string[] formats = format.Split(',');

                                            for (int i = 0; i < namelist.Length; i++)
                                            {
                                                newNumberRow = numberInfoDt.NewRow();

                                                newNumberRow["name"] = namelist[i];
                                                newNumberRow["defaultDigit"] = defaultDigits[i];
                                                newNumberRow["minDigit"] = minDigits[i];
                                                newNumberRow["maxDigit"] = maxDigits[i];
                                                newNumberRow["format"] = formats[i];
                                                newNumberRow["visible"] = visible;

                                                numberInfoDt.Rows.Add(newNumberRow);
                                            }
                                            return numberInfoDt;
                                        }
                            case numberType.framelessgradeClassNumber:
                                {
                                    string[] namelist = name.Split(',');
                                    string[] defaultDigits = defaultDigit.Split(',');
                                    string[] minDigits = minDigit.Split(',');
                                    string[] maxDigits = maxDigit.Split(',');
                                    string[] formats = format.Split(',');

                                    for (int i = 0; i < namelist.Length; i++)
                                    {
                                        newNumberRow = numberInfoDt.NewRow();

                                        newNumberRow["name"] = namelist[i];
                                        newNumberRow["defaultDigit"] = defaultDigits[i];
                                        newNumberRow["minDigit"] = minDigits[i];
                                        newNumberRow["maxDigit"] = maxDigits[i];
                                        newNumberRow["format"] = formats[i];
                                        newNumberRow["visible"] = visible;

                                        numberInfoDt.Rows.Add(newNumberRow);
                                    }
                                    break;
                                }
                            default:
                                continue;
                        }
                    }
                }

            }
            return numberInfoDt;
        }

        //数字+業務
        //西暦、年度＋3桁＋4桁であれば（{"^(20\d{2})$"||"^(1\d|20|19\d{2})$"},{"^[1-9][0-9]{3}$"})
        //grepの場合{"[0-9]|2[0-9]|19[0-9]{2}|20[0-9]{2}"},{"[1-9][0-9]{3}"})
        public static string GetRegexOfNumber(int digit, DataTable regexDt, ref int useDigit)
        {
            // Builds an anchored regex with one character class per digit of a number part. Rows
            // of regexDt, sorted by StartDigit, each cover BeforeValueLength positions of the raw
            // input and emit one class made from their regex text. Every other position emits
            // "[0-9０-９]", which accepts ASCII and full-width digits. addDigit widens the loop to
            // the raw length: digit plus each row's extra positions.
            string regex = "";
            DataRow[] regigits = (from row in regexDt.AsEnumerable() select new { row, StartDigit = row.Field<int>("StartDigit") })
                                    .OrderBy(c => c.StartDigit)
                                    .Select(c => c.row).ToArray();
            int addDigit = digit;
            // Example: digit 4 and one row with StartDigit 1, BeforeValueLength 2 and regex "1-9"
            // give addDigit 5. Position 1 emits "[1-9]" and skips position 2, and positions 3 to 5
            // emit digit classes. The result is "^[1-9][0-9０-９][0-9０-９][0-9０-９]$", and useDigit
            // grows by 4.
            foreach (DataRow row in regigits)
            {
                addDigit += row.Field<int>("BeforeValueLength") - 1;
            }
            for (int i = 1; i <= addDigit; i++)
            {
                // Each position looks up a row by StartDigit, and only the first row with that
                // start is used.
                DataRow[] formatRow = (from row in regexDt.AsEnumerable() select new { row, StartDigit = row.Field<int>("StartDigit") }).Where(c => c.StartDigit == i).Select(c => c.row).ToArray();
                if (formatRow.Length > 0)
                {
                    regex += "[" + formatRow[0].Field<string>("regex") + "]";
                    // Adding BeforeValueLength minus one here, plus the loop's own increment,
                    // moves past every raw position the row covers.
                    i += formatRow[0].Field<int>("BeforeValueLength") - 1;
                }
                else
                {
                    regex += "[0-9０-９]";
                }
                // useDigit is added to, never reset, so callers pass 0. When every row's
                // StartDigit falls inside the range and no two ranges overlap, it grows by exactly
                // digit.
                useDigit++;
            }
            regex = "^" + regex + "$";
            return regex;
        }

        /// <summary>
        /// Shows the licence dialog modally over owner and returns its result.
        /// </summary>
        public static bool ShowLicense(System.Windows.Window owner, string scannedDataFilePath)
        {
            return LicenseWindow.ShowDialog(owner, scannedDataFilePath);
        }

        ////採点者判定
        public static bool CheckUserCorrectableTest(string connectionString, long testID)
        {
            // Decides whether the current user may score the test. Without a registered licence,
            // and for administrators, the answer is true. Any other user must be set as scorer for
            // testID; otherwise a message box explains the refusal before false is returned.
            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(connectionString, DBType.SQLite);
                if (dataFolderUserEntity.CheckUserIsAdministrator(License.GetLicense()))
                {
                    return true;
                }
                else
                {
                    long userID = dataFolderUserEntity.GetUserID(License.GetLicense());
                    bool isUserCorectableTest = QuestionSettingEntity.CheckUserIsScorer(connectionString, userID, testID, DBType.SQLite);
                    if (!isUserCorectableTest)
                    {
                        MessageBox.Show("対象のテストの採点者として設定されていないため、採点、または確認修正作業を行えません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    return isUserCorectableTest;
                }
            }
            return true;
        }
        /// <summary>
        /// Takes the same steps and shows the same message as CheckUserCorrectableTest.
        /// </summary>
        public static bool CheckUserCorrectableTest_PreScorer_to_ScorerSetting(string connectionString, long testID)
        {
            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(connectionString, DBType.SQLite);
                if (dataFolderUserEntity.CheckUserIsAdministrator(License.GetLicense()))
                {
                    return true;
                }
                else
                {
                    long userID = dataFolderUserEntity.GetUserID(License.GetLicense());
                    bool isUserCorectableTest = QuestionSettingEntity.CheckUserIsScorer(connectionString, userID, testID, DBType.SQLite);
                    if (!isUserCorectableTest)
                    {
                        MessageBox.Show("対象のテストの採点者として設定されていないため、採点、または確認修正作業を行えません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    return isUserCorectableTest;
                }
            }
            return true;
        }
        #endregion


        /******************************************************************
         * 
         * アプリケーションロード時に呼ばれる（アプリ名アクセス系メソッド群呼び出しメソッド群）
         * 
         * 
         ******************************************************************/
        #region アプリケーションロード時に呼ばれる

        public static string SetRootSaveDirectoryOnWindowLoaded()
        {
            // Returns the root save folder from user config. When that folder does not exist, an
            // empty setting included, it builds one under the user's Personal folder from a fixed
            // subfolder and the app display name, creates it, and stores it back in config.
            string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            if (!System.IO.Directory.Exists(rootSaveDirectoryPath))
            {
                rootSaveDirectoryPath = System.IO.Path.Combine(
                                        System.IO.Path.Combine
                                         (Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DrasanorData"),
                                         ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                         );
                if (!System.IO.Directory.Exists(rootSaveDirectoryPath))
                {
                    System.IO.Directory.CreateDirectory(rootSaveDirectoryPath);
                }
                ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", rootSaveDirectoryPath);
            }
            return rootSaveDirectoryPath;
        }

        /// <summary>
        /// Copies the bundled SHEETINFO.SSDATA from the Components folder next to the executing
        /// assembly into the user config folder, and returns a connection string to the copy.
        /// </summary>
        public static string SetSheetInfoConnectionStringOnWindowLoaded()
        {
            //SHEETINFO
            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string sheetInfoSourcePath = System.IO.Path.Combine
                                (currentDirectory,
                                 "Components",
                                 "SHEETINFO.SSDATA");
            string sheetInfoPath = System.IO.Path.Combine
                                (ConfigControler.GetUserConfigDirectoryPath(),
                                 System.IO.Path.GetFileName(sheetInfoSourcePath));

            // The overwrite flag is true, so the copy is replaced on every call and changes made
            // to it do not survive the next start.
            System.IO.File.Copy(sheetInfoSourcePath, sheetInfoPath, true);
            // 接続文字列
            return "Data Source=" + sheetInfoPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
        }
        /// <summary>
        /// Returns the connection string for READSETTING.SSDATA in the root save folder. The
        /// bundled template is copied there only when no file exists yet, so existing settings are
        /// kept; a missing template makes File.Copy throw.
        /// </summary>
        public static string SetReadSettingConnectionString(string rootSaveDirectoryPath)
        {
            //READSETTING

            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            string readSettingPath = System.IO.Path.Combine
                                (rootSaveDirectoryPath,
                                 "READSETTING.SSDATA");

            // 接続文字列
            string readSettingConnectionString
                = "Data Source=" + readSettingPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";

            if (!System.IO.File.Exists(readSettingPath))
            {
                string sourceReadSettingPath = System.IO.Path.Combine
                                (System.IO.Path.Combine(
                                     currentDirectory,
                                     "Components"),
                                     "READSETTING.SSDATA");
                System.IO.File.Copy(sourceReadSettingPath, readSettingPath);
            }

            return readSettingConnectionString;
        }
        /// <summary>
        /// Same pattern for SCANNEDDATABOOK.SSDATA: it is copied from Components only when absent
        /// from the root save folder.
        /// </summary>
        public static string SetScannedDataConnectionString(string rootSaveDirectoryPath)
        {
            //SCANNEDDATABOOK
            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string scannedDataPath = System.IO.Path.Combine
                                (rootSaveDirectoryPath,
                                 "SCANNEDDATABOOK.SSDATA");

            // 接続文字列
            string scannedDataConnectionString
                = "Data Source=" + scannedDataPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";

            if (!System.IO.File.Exists(scannedDataPath))
            {
                string sourceScannedDataPath = System.IO.Path.Combine
                                (System.IO.Path.Combine(
                                     currentDirectory,
                                     "Components"),
                                     "SCANNEDDATABOOK.SSDATA");
                System.IO.File.Copy(sourceScannedDataPath, scannedDataPath);
            }

            return scannedDataConnectionString;
        }

        /// <summary>
        /// Makes sure the pattern folder exists under the stored root save folder, and copies into
        /// it each bundled file that FileControler.GetFiles returns for "sssetting". With no stored
        /// root path, Path.Combine yields a path relative to the current directory.
        /// </summary>
        public static void SetPatternSetting()
        {
            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string patternPath = System.IO.Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),
                                    ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            if (!System.IO.Directory.Exists(patternPath))
            {
                System.IO.Directory.CreateDirectory(patternPath);
            }
            string sourceSettingDir = System.IO.Path.Combine
                            (System.IO.Path.Combine(
                                 currentDirectory,
                                 "Components"),
                                 ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            string[] patternSheetList = FileControler.GetFiles(sourceSettingDir, "sssetting", System.IO.SearchOption.TopDirectoryOnly);
            foreach (string tmpSheet in patternSheetList)
            {
                string copySheetPath = System.IO.Path.Combine(
                                                     patternPath,
                                                     System.IO.Path.GetFileName(tmpSheet));
                // Files already present are skipped, so user changes to them survive.
                if (!System.IO.File.Exists(copySheetPath))
                {
                    System.IO.File.Copy(tmpSheet, copySheetPath);
                }
            }

        }

        //起動可能判定
        public static bool CheckStartable(System.Windows.Window owner)
        {
            //ライセンス登録済みか
            if (License.GetLicense().IsRegistedLicense)
            {
                //ライセンスの有効期限内か
                if (!License.GetLicense().IsExpiredLimitDate)
                {
                    //データ保存先ファルダの親フォルダーが紐づいているか
                    return checkDataFolderOnStartup(owner);
                }
                else
                {
                    // With an expired licence, the expired dialog must return true before the data
                    // folder check runs. One display name passes Collapsed here, another is
                    // switched to Collapsed below, and all others pass Visible.
                    if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3Lite")
                    {
                        return ExpiredWindow.ShowDialog(owner, Visibility.Collapsed) && checkDataFolderOnStartup(owner);
                    }
                    else
                    {
                        
                        Visibility Vvalue = Visibility.Visible;
                        if(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
                        {
                            Vvalue = Visibility.Collapsed;
                        }

                        return ExpiredWindow.ShowDialog(owner, Vvalue) && checkDataFolderOnStartup(owner);
                    }
                }
            }
            else
            {
                //永久無料のアプケーションだった場合
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
                {
                    // The free display names skip both the expired and the welcome dialogs and go
                    // straight to the data folder check.
                    return checkDataFolderOnStartup(owner);
                }
                else if (bool.Parse(ConfigControler.GetUserConfigValue("showsWelcomeWindowOnStartup", "false")))
                {
                    // The welcome dialog shows only when the user setting reads true; bool.Parse
                    // throws on text other than true or false. A false result from the dialog
                    // stops start-up before the folder check.
                    return WelcomeWindow.ShowDialog(owner, Visibility.Collapsed) && checkDataFolderOnStartup(owner);
                }
                //データ保存先フォルダの中にデータが存在するか確認し、なければフォルダ選択画面へ
                return checkDataFolderOnStartup(owner);
            }
        }

        //データ保存先フォルダが存在するか確認
        private static bool checkDataFolderOnStartup(System.Windows.Window owner)
        {
            // Start-up continues only when the configured data folder holds
            // SCANNEDDATABOOK.SSDATA. Otherwise, or when no folder is configured, a message asks
            // the user to pick one and the folder selection dialog's result decides.
            string dataFolderPath = DataFolder.GetDataFolderPath();
            if (!string.IsNullOrEmpty(dataFolderPath))
            {
                string scannedDataPath = System.IO.Path.Combine
                                (dataFolderPath,
                                 "SCANNEDDATABOOK.SSDATA");
                // 接続文字列
                string scannedDataConnectionString
                    = "Data Source=" + scannedDataPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";

                //データ保存先フォルダにファイルが存在するか確認
                if (System.IO.File.Exists(scannedDataPath))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("データが見つかりません。" + System.Environment.NewLine + "データの保存先を指定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return showSelectDataFolderWindow(owner);
                }
            }
            else
            {
                MessageBox.Show("データの保存先を指定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return showSelectDataFolderWindow(owner);
            }
        }

        /// <summary>
        /// データ保存先フォルダ選択画面を表示する
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private static bool showSelectDataFolderWindow(System.Windows.Window owner)
        {
            // The dialog's nullable result is unwrapped with .Value, so it must come back as true
            // or false.
            return SelectDataFolderParentWindow.ShowDialog(ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), owner).Value;
        }

        /// <summary>
        /// With a registered licence only, records the PC account name for the licence code in the
        /// data folder's user store.
        /// </summary>
        public static void SetPcAccountName(string scannedDataConnectionString)
        {
            if (License.GetLicense().IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(scannedDataConnectionString, DBType.SQLite, false);
                dataFolderUserEntity.SetPcAccountName(License.GetLicense().LicenseCode);
            }
        }

        /// <summary>
        /// Restores the main window from user config. Non-positive X and Y together center the
        /// window on the primary screen at its current size; otherwise the position is clamped to
        /// at least 0 and the stored size applied. Finally, if a point 30 units inside the top-left
        /// corner lies off its screen, the window moves to 15,15.
        /// </summary>
        public static void SetLocation(MainWindow mainWindow)
        {
            System.Windows.Point point = new System.Windows.Point();
            double Width = 0, Height = 0;
            try
            {
                // If any of the four stored values fails to parse, position 0,0 and the window's
                // current size are used. X and Y go through int.Parse, so a stored fractional
                // value such as "12.5" falls back the same way.
                point.X = int.Parse(ConfigControler.GetUserConfigValue("MainFormLocationX", "0"));
                point.Y = int.Parse(ConfigControler.GetUserConfigValue("MainFormLocationY", "0"));
                Width = double.Parse(ConfigControler.GetUserConfigValue("MainFormWidth", "0"));
                Height = double.Parse(ConfigControler.GetUserConfigValue("MainFormHeight", "0"));
            }
            catch (System.FormatException)
            {
                point.X = 0;
                point.Y = 0;
                Width = mainWindow.Width;
                Height = mainWindow.Height;
            }
            //ウィンドウの位置
            if (point.X <= 0 && point.Y <= 0)
            {
                //画面サイズ
                double SWidth = SystemParameters.PrimaryScreenWidth;
                double SHeight = SystemParameters.PrimaryScreenHeight;

                //フォーム表示位置
                double hMargin = (SHeight - mainWindow.Height) / 2;
                // Example: on a 1920 by 1080 screen, a 1000 by 600 window gets a top margin of 240
                // and a left margin of 460.
                double wMargin = (SWidth - mainWindow.Width) / 2;

                // Max with 0 keeps a window larger than the screen from getting a negative offset.
                mainWindow.Top = System.Math.Max(hMargin, 0);
                mainWindow.Left = System.Math.Max(wMargin, 0);
            }
            else
            {
                mainWindow.Top = System.Math.Max(point.Y, 0);
                mainWindow.Left = System.Math.Max(point.X, 0);

                mainWindow.Width = Width;
                mainWindow.Height = Height;
            }

            if (isLocateOut((int)mainWindow.Left + 30, (int)mainWindow.Top + 30) == true)
            {
                //左上に表示する
                mainWindow.Top = 15;
                mainWindow.Left = 15;
                return;
            }
        }

        //指定したLocationが画面外に出ないか(出力先が画面外になっていたら初期値に戻す用)
        private static bool isLocateOut(int locateX, int locateY)
        {
            //System.Windows.FormのLocationからPointクラスを作成する。
            System.Drawing.Point targetLocation = new System.Drawing.Point(locateX, locateY);
            //Pointクラスのウインドウ位置座標を持っているスクリーンを取得する。
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromPoint(targetLocation);

            //Screenクラスが持つサイズと左右、TOP座標から左、右、Top、Bottomの画面座標を得る
            if (currentScreen.Bounds.X > targetLocation.X || currentScreen.Bounds.X + currentScreen.Bounds.Width < targetLocation.X)
            {
                //X軸のウインドウ位置が、画面の左右の外だったらTrueを返す。
                return true;
            }

            // The point is checked against the bounds of the screen that Screen.FromPoint returns
            // for it. Edges count as inside: an x equal to Bounds.X plus Width is not out.
            if (currentScreen.Bounds.Y > targetLocation.Y || currentScreen.Bounds.Y + currentScreen.Bounds.Height < targetLocation.Y)
            {
                //Y軸のウインドウ位置が、画面の上下の外だったらTrueを返す。
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the app display name and owner window to CommonSettingIF, built on the
        /// read-setting connection, for its load-time step.
        /// </summary>
        public static void SetAutoScanOnAppLoading(string connStringReadSetting, System.Windows.Forms.IWin32Window iWin32Window)
        {
            CommonSettingIF.CommonSettingIF commonSetting = new CommonSettingIF.CommonSettingIF(connStringReadSetting, DBType.SQLite);
            commonSetting.SetScanSnapHomeOnAppLoading(ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), iWin32Window);
        }
        #endregion

        #region 名簿コピー
        /// <summary>
        /// For an exam, calls Copy on this test's namelist entity once for each sibling exam whose
        /// number_digit text is identical and whose per-part number settings match by
        /// isEqualNumberSetting. Subjects and tests throw an Exception, folders do nothing, and
        /// other types throw ArgumentOutOfRangeException.
        /// </summary>
        public static void CopyNamelist_Other(string connStringReadSetting, TestData test, DataTable basePropertiesDt, DataunitEntity dataunitEntity, string settingXmlFilePath)
        {
            string numberDigit = dataunitEntity.GetOptionValue(test.id, "number_digit");
            string[] numberDigitArray = numberDigit.Split('|');
            numberType numType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(test.id, "numberType"));
            DataTable numberInfoDt = GetNumberInfoDt(settingXmlFilePath, numType);
            NumberConverter numConverter = new NumberConverter();
            numConverter.SetStringSettingDataTable(test.id, connStringReadSetting);
            NamelistEntity namelistEntity = new NamelistEntity(connStringReadSetting, test.id, basePropertiesDt, DBType.SQLite);

            //同じ階層の他のデータ集計
            List<long> siblingIdList = dataunitEntity.GetChildDataunitIdList(test.parentID);
            // Removing the test's own ID keeps it from being compared with itself.
            siblingIdList.Remove(test.id);

            switch (test.testType)
            {
                case TestData.EnumTestType.exam:
                    foreach (long siblingId in siblingIdList)
                    {
                        TestData.EnumTestType siblingType = (TestData.EnumTestType)(int)dataunitEntity.GetDataunitType(siblingId);
                        if (siblingType == TestData.EnumTestType.exam)
                        {
                            string siblingNumberDigit = dataunitEntity.GetOptionValue(siblingId, "number_digit");
                            // The cheap string comparison runs first, so the XML and converter
                            // settings are loaded only for siblings that pass it.
                            if (numberDigit == siblingNumberDigit)
                            {
                                string[] siblingNumberDigitArray = siblingNumberDigit.Split('|');
                                numberType siblingNumType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(siblingId, "numberType"));
                                DataTable siblingNumberInfoDt = GetNumberInfoDt(settingXmlFilePath, siblingNumType);
                                NumberConverter siblingNumConverter = new NumberConverter();
                                siblingNumConverter.SetStringSettingDataTable(siblingId, connStringReadSetting);
                                bool isEqual = isEqualNumberSetting(siblingNumberDigitArray, siblingNumConverter, siblingNumberInfoDt, numberDigitArray, numConverter, numberInfoDt);
                                if (isEqual)
                                {
                                    namelistEntity.Copy(siblingId);
                                }
                            }
                        }
                    }
                    break;
                case TestData.EnumTestType.subject:
                case TestData.EnumTestType.test:
                    throw new Exception("未テスト");
                case TestData.EnumTestType.topFolder:
                case TestData.EnumTestType.folder:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //番号の設定（桁数・書式）が一致するか
        private static bool isEqualNumberSetting(string[] numberDigitList, NumberConverter numConverter, DataTable numberTypeDt, string[] testNumberDigitList, NumberConverter testNumConverter, DataTable testNumberTypeDt)
        {
            // Compares two number setups part by part, skipping parts marked "0" in the first
            // list. A used part matches only when both converters have the same number of regex
            // rows for it and the resulting format and digit count agree, taken from
            // GetRegexOfNumber or from the XML format and configured digits. The second list is
            // indexed with the first list's positions, and callers make that safe by comparing the
            // digit strings first.
            for (int i = 0; i < numberDigitList.Length; i++)
            {
                string numberDigit = numberDigitList[i];
                string testNumberDigit = testNumberDigitList[i];
                if (numberDigit != "0")
                {
                    DataTable regexDt = numConverter.GetRegexTable(numberTypeDt.Rows[i]["name"].ToString());
                    DataTable testRegexDt = testNumConverter.GetRegexTable(testNumberTypeDt.Rows[i]["name"].ToString());
                    if (regexDt.Rows.Count == testRegexDt.Rows.Count)
                    {
                        int useDigit = 0;
                        string format;
                        int testUseDigit = 0;
                        string testFormat;
                        if (regexDt.Rows.Count > 0)
                        {
                            format = GetRegexOfNumber(int.Parse(numberDigit), regexDt, ref useDigit);
                            testFormat = GetRegexOfNumber(int.Parse(testNumberDigit), testRegexDt, ref testUseDigit);
                        }
                        else
                        {
                            format = numberTypeDt.Rows[i]["format"].ToString();
                            useDigit = int.Parse(numberDigit);
                            testFormat = testNumberTypeDt.Rows[i]["format"].ToString();
                            testUseDigit = int.Parse(testNumberDigit);
                        }
                        if (useDigit != testUseDigit || format != testFormat)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirror of CopyNamelist_Other. For the first matching sibling exam, it builds that
        /// sibling's namelist entity, calls Copy with this test's ID, and returns, so at most one
        /// sibling is used.
        /// </summary>
        public static void CopyNamelist_Me(string connStringReadSetting, TestData test, DataTable basePropertiesDt, DataunitEntity dataunitEntity, string settingXmlFilePath)
        {
            string numberDigit = dataunitEntity.GetOptionValue(test.id, "number_digit");
            string[] numberDigitArray = numberDigit.Split('|');
            numberType numType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(test.id, "numberType"));
            DataTable numberInfoDt = GetNumberInfoDt(settingXmlFilePath, numType);
            NumberConverter numConverter = new NumberConverter();
            numConverter.SetStringSettingDataTable(test.id, connStringReadSetting);

            //同じ階層の他のデータ集計
            List<long> siblingIdList = dataunitEntity.GetChildDataunitIdList(test.parentID);
            siblingIdList.Remove(test.id);

            switch (test.testType)
            {
                case TestData.EnumTestType.exam:
                    foreach (long siblingId in siblingIdList)
                    {
                        TestData.EnumTestType siblingType = (TestData.EnumTestType)(int)dataunitEntity.GetDataunitType(siblingId);
                        if (siblingType == TestData.EnumTestType.exam)
                        {
                            string siblingNumberDigit = dataunitEntity.GetOptionValue(siblingId, "number_digit");
                            if (numberDigit == siblingNumberDigit)
                            {
                                string[] siblingNumberDigitArray = siblingNumberDigit.Split('|');
                                numberType siblingNumType = (numberType)Enum.Parse(typeof(numberType), dataunitEntity.GetOptionValue(siblingId, "numberType"));
                                DataTable siblingNumberInfoDt = GetNumberInfoDt(settingXmlFilePath, siblingNumType);
                                NumberConverter siblingNumConverter = new NumberConverter();
                                siblingNumConverter.SetStringSettingDataTable(siblingId, connStringReadSetting);
                                bool isEqual = isEqualNumberSetting(siblingNumberDigitArray, siblingNumConverter, siblingNumberInfoDt, numberDigitArray, numConverter, numberInfoDt);
                                if (isEqual)
                                {
                                    NamelistEntity siblingNamelistEntity = new NamelistEntity(connStringReadSetting, siblingId, basePropertiesDt, DBType.SQLite);
                                    siblingNamelistEntity.Copy(test.id);
                                    return;
                                }
                            }
                        }
                    }
                    break;
                case TestData.EnumTestType.subject:
                case TestData.EnumTestType.test:
                    throw new Exception("未テスト");
                case TestData.EnumTestType.topFolder:
                case TestData.EnumTestType.folder:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion


        /******************************************************************
         * 
         * 出席管理（学年 \ 科目作成メソッド師等）
         * 
         * 
         ******************************************************************/
        #region 管理メインウィンドウ　ボタン係り

        public static bool ImportAttSubject(long yearID, MainWindow _w, DataSet dataunitDs, DataunitEntity dataunitEntity, AttendanceEntity _attendanceEntity, List<long> newCreateSubjectIdList)
        {
            // Imports attendance subjects for a year from a file. It builds the import items from
            // GetAttSubjectbaseProperties and shows the import window. It then merges the imported
            // rows into the existing subjects to look for duplicates. Only when none are found
            // does it write the subjects behind a loading ring. It returns true after the write;
            // cancelling or finding duplicates returns false with nothing written.
            bool ret = false;

            DataTable propertyDt = MainModel.GetAttSubjectbaseProperties(_w.SettingConnectionString, DBType.SQLite, yearID);

            System.Collections.Generic.List<ImportEntity.ImportItem> ImportList = MainModel.GetImportList(propertyDt);

            DataTable SubjectDt;
            ImportFileWindow _importFileWindow = new ImportFileWindow(ImportList, false, true, false, false, ImportFileWindow.ImportFileType.excel, _w.isFrameLess);
            _importFileWindow.Owner = _w;
            _importFileWindow.Icon = _w.Icon;
            bool? dialogResult = _importFileWindow.ShowDialog();
            // Both a true dialog result and a non-null importEntity are needed, while the rows
            // themselves are read from importDt.
            if (dialogResult == true && _importFileWindow.importEntity != null)

            {
                SubjectDt = _importFileWindow.importDt;

                string noteMessage = "";

                // The imported rows are added in memory to the existing subject table, so
                // duplicates are caught between file and stored data as well as within the file.
                var beforeSubject = _attendanceEntity.getSubjectDt(yearID.ToString());

               
                foreach (DataRow dr in SubjectDt.Rows)
                {
                    DataRow newDr = beforeSubject.NewRow();
                    newDr["科目名"] = dr.Field<string>("科目名");
                    newDr["曜日"] = dr.Field<string>("曜日");
                    newDr["時限"] = dr.Field<string>("時限");
                    newDr["教員名"] = dr.Field<string>("教員名");

                    newDr["科目コード"] = "";
                    // 科目コード and 備考 are optional in the file and become "" when their column is
                    // absent; the other four columns must exist, or Field throws.
                    if (SubjectDt.Columns.Contains("科目コード"))
                    {
                        newDr["科目コード"] = dr.Field<string>("科目コード");
                    }
                    else
                    {
                        newDr["科目コード"] = "";
                    }
                    newDr["備考"] = "";
                    if (SubjectDt.Columns.Contains("備考"))
                    {
                        newDr["備考"] = dr.Field<string>("備考");
                    }
                    else
                    {
                        newDr["備考"] = "";
                    }

                    beforeSubject.Rows.Add(newDr);
                }

                // Rows count as duplicates only when all six fields are equal, so two rows that
                // differ only in 備考 pass. Deleted rows are left out.
                var duplicateRows = from row in beforeSubject.AsEnumerable()
                                    where row.RowState != DataRowState.Deleted  // 削除されていない行を対象
                                    group row by new
                                    {
                                        SubjectName = row.Field<string>("科目名"),
                                        Days = row.Field<string>("曜日"),
                                        Period = row.Field<string>("時限"),
                                        TeacherName = row.Field<string>("教員名"),
                                        SubjectCode = row.Field<string>("科目コード"),
                                        Remark = row.Field<string>("備考")
                                    }

                    into g
                                    where g.Count() > 1
                                    select new { g.Key.SubjectName, g.Key.Days, g.Key.Period, g.Key.TeacherName, g.Key.SubjectCode, g.Key.Remark };

                foreach (var duplicateGroup in duplicateRows)
                {
                    noteMessage += " 曜日　 　　: " + duplicateGroup.Days + Environment.NewLine +
                                    " 時限　 　　: " + duplicateGroup.Period + Environment.NewLine +
                                    " 科目名 　　: " + duplicateGroup.SubjectName + Environment.NewLine +
                                    " 教員名 　　: " + duplicateGroup.TeacherName + Environment.NewLine +
                                    " 科目コード  : " + duplicateGroup.SubjectCode + Environment.NewLine +
                                    " 備考 　　　: " + duplicateGroup.Remark + Environment.NewLine + Environment.NewLine;
                }

                // Any duplicate stops the import before anything is written.
                if (noteMessage.Length > 0)
                {

                    string messageTemp = "1つの集計データに、同じ科目名、曜日、時限のデータを作成することはできません。" + Environment.NewLine + Environment.NewLine;
                    var dateWindow = DisplayMessageWindow.ShowDialog(messageTemp + noteMessage, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, _w.Icon, _w, MessageBoxResult.OK, null, Visibility.Collapsed);
                    return ret;
                }

                //画面へ
               using (FormLoadingRing fLoadRing = new Core.FormLoadingRing(
                (object sender2, System.ComponentModel.DoWorkEventArgs e2) =>
                {
                    // The write is passed as the DoWork handler of FormLoadingRing, which is shown
                    // modally below; newCreateSubjectIdList collects the new IDs.
                    MainModel.createSubject_query(SubjectDt, yearID, dataunitEntity, _attendanceEntity, newCreateSubjectIdList);
                }))
                {
                    // The ring is centered on the main window: the window's screen origin plus
                    // half its size, minus half the ring's size.
                    System.Windows.Point windowPoint = _w.PointToScreen(new System.Windows.Point(0, 0));
                    fLoadRing.Location = new System.Drawing.Point(
                    (int)(windowPoint.X + _w.Width / 2 - fLoadRing.Width / 2),
                    (int)(windowPoint.Y + _w.Height / 2 - fLoadRing.Height / 2)
                    );

                    fLoadRing.ShowDialog();
                }

                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// 出欠管理科目作成SQLite-Query書き込み
        /// </summary>
        /// <param name="SubjectDt"></param>
        /// <param name="yearId"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="attendanceEntity"></param>
        /// <param name="newCreateSubjectIdList"></param>
        public static void createSubject_query(DataTable SubjectDt, long yearId, DataunitEntity dataunitEntity, AttendanceEntity attendanceEntity, List<long> newCreateSubjectIdList)
        {
            // Writes one att_subject data unit per imported row directly as SQL text. IDs start
            // one above getMaxID_DATAUNIT and rise by one per row, and each is appended to
            // newCreateSubjectIdList: a maximum of 120 gives 121, 122 and so on. Every subject
            // gets nine option rows: start and end date set to now, day, period, teacher, code,
            // remarks, and the year's numberType and number_digit. When the year has no key row,
            // nothing is inserted.
            string numType = "";
            string numDigit = "";

            DataSet parentdataunitDs = dataunitEntity.GetDataunitDs(yearId);

            if (parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                // First throws InvalidOperationException when the year lacks the numberType or
                // number_digit option.
                numType = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "numberType").Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();
                numDigit = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "number_digit").Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();
                DateTime Dtoday = System.DateTime.Now;
                NumberConverter numConverter = new NumberConverter();

                System.Text.StringBuilder queryBuilder = new System.Text.StringBuilder(); // 文字列を逐次的に構築するためのStringBuilder
                System.Text.StringBuilder queryOptionBuilder = new System.Text.StringBuilder(); // 文字列を逐次的に構築するためのStringBuilder

                // DataUnit用の処理
                long dataunitID = attendanceEntity.getMaxID_DATAUNIT() + 1;

                // interVal counts rows since the last send. When it reaches 500, the accumulated
                // statements go to InsertDataUnit and fresh builders start, which caps how many
                // statements a single call carries.
                int interVal = 1;

                foreach (DataRow dr in SubjectDt.Rows)
                {
                    queryBuilder.Append("INSERT INTO "); // テーブルDATAUNITにデータを追加
                    queryBuilder.Append("[DATAUNIT] ");
                    queryBuilder.Append("( ");

                    queryBuilder.Append("DATAUNITID "); // idはインデックス番号orユニーク番号
                    queryBuilder.Append(",PARENTID ");
                    queryBuilder.Append(",DATAUNITTYPE ");
                    queryBuilder.Append(",DATAUNITNAME ");

                    queryBuilder.Append(") VALUES (");

                    queryBuilder.Append(dataunitID.ToString()); // 一意のID値は1つ大きい数値に
                    queryBuilder.Append(" , ");
                    queryBuilder.Append(yearId.ToString());
                    queryBuilder.Append(" , ");
                    queryBuilder.Append((int)TestData.EnumTestType.att_subject);
                    // Text values are wrapped in double quotes with inner quotes doubled by
                    // escapeSqlText; the numbers are written as plain digits.
                    queryBuilder.Append(" , \"");
                    queryBuilder.Append(escapeSqlText(dr.Field<string>("科目名")));
                    queryBuilder.Append("\") ;");


                    // Dtoday.ToString() uses the current culture's default date and time format.
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "startDate", Dtoday.ToString()));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "endDate", Dtoday.ToString()));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "att_Days", dr.Field<string>("曜日")));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "att_Hour", dr.Field<string>("時限")));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "att_TeacherName", dr.Field<string>("教員名")));


                    string subjCode = "";
                    if (SubjectDt.Columns.Contains("科目コード"))
                    {
                        subjCode = dr.Field<string>("科目コード");
                    }
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "att_SubjectCode", subjCode));


                    string remark = "";
                    if (SubjectDt.Columns.Contains("備考"))
                    {
                        remark = dr.Field<string>("備考");
                    }
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "att_remarks", remark));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "numberType", numType));
                    queryOptionBuilder.Append(createQuery_DataUnitOption(dataunitID, "number_digit", numDigit));

                    if (interVal == 500)
                    {
                        attendanceEntity.InsertDataUnit(queryBuilder.ToString(), queryOptionBuilder.ToString());
                        queryBuilder = new System.Text.StringBuilder(); // 文字列を逐次的に構築するためのStringBuilder
                        queryOptionBuilder = new System.Text.StringBuilder(); // 文字列を逐次的に構築するためのStringBuilder
                        interVal = 0;
                    }
                    else
                    {
                        interVal = interVal + 1;
                    }
                    newCreateSubjectIdList.Add(dataunitID);
                    dataunitID = dataunitID + 1;
                }
                // The last call sends whatever remains after the final full batch.
                attendanceEntity.InsertDataUnit(queryBuilder.ToString(), queryOptionBuilder.ToString());

            }
            // The year's number conversion is then copied to every new subject.
            setNumberComberterForChildrenSubject(parentdataunitDs, newCreateSubjectIdList, dataunitEntity);
        }
        /// <summary>
        /// Loads the number conversion settings of the year in parentdataunitDs, keyed by its first
        /// key row's ID and its numberType option. It then saves them for every new subject ID
        /// through updateChildrenDataUnitOption. numberType must be stored as integer text, since
        /// int.Parse reads it.
        /// </summary>
        public static void setNumberComberterForChildrenSubject(DataSet parentdataunitDs, List<long> newCreateSubjectIdList, DataunitEntity dataunitEntity)
        {
            NumberConverter numConverter = new NumberConverter();
            string numType = "";

            //親の番号計算方法を取得
            if (parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                numType = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()]
                             .AsEnumerable()
                             .Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "numberType")
                             .Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue()))
                             .First();

                //番号計算方法の取得
                numConverter.SetStringConvertSettingDataset(
                    long.Parse(parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()),
                    dataunitEntity.ConnectionString,
                    (numberType)int.Parse(numType));

            }

            foreach (long tmpSubjectID in newCreateSubjectIdList)
            {

                //全て更新
                updateChildrenDataUnitOption(dataunitEntity, tmpSubjectID, numConverter, (numberType)int.Parse(numType));

            }
        }

        /// <summary>
        /// A one-time pass guarded by the user setting IsUpdatedNumberSetting. While the setting is
        /// empty, every subject under the selected attendance year passes its own number conversion
        /// settings down to its children and grandchildren.
        /// </summary>
        public static void updateChildrenStringComvertNumber(MainWindow _w, DataunitEntity dataunitEntity)
        {

            if (ConfigControler.GetUserConfigValue("IsUpdatedNumberSetting", "") == "")
            {
                //科目一覧を取得
                TestData selectedYearTreeItem = _w.getTargetTestData_att_topFolder();

                //対象の年度に登録されている科目を数を分ループ
                foreach (TestData _attsubject in selectedYearTreeItem.children)
                {
                    //科目の計算方法を取得する
                    long dataunitId = _attsubject.id;
                    DataSet parentdataunitDs = dataunitEntity.GetDataunitDs(dataunitId);

                    NumberConverter numParentConverter = new NumberConverter();
                    string numType = "";
                    if (parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                    {
                        numType = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()]
                                     .AsEnumerable()
                                     .Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "numberType")
                                     .Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue()))
                                     .First();

                        numParentConverter.SetStringConvertSettingDataset(
                            long.Parse(parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()),
                            dataunitEntity.ConnectionString,
                            (numberType)int.Parse(numType));
                    }

                    // Only two levels below each subject are updated; deeper descendants are not
                    // visited.
                    List<long> allChildrenIdList = dataunitEntity.GetChildDataunitIdList(dataunitId);
                    foreach (long tmpDataunitId in allChildrenIdList)
                    {
                        updateChildrenDataUnitOption(dataunitEntity, tmpDataunitId, numParentConverter, (numberType)int.Parse(numType));
                        List<long> allChildrenIdList2 = dataunitEntity.GetChildDataunitIdList(tmpDataunitId);
                        foreach (long CTmpDataunitId in allChildrenIdList2)
                        {
                            updateChildrenDataUnitOption(dataunitEntity, CTmpDataunitId, numParentConverter, (numberType)int.Parse(numType));

                        }
                    }
                }
                // The flag is written only after every subject is done, so an exception part way
                // leaves it empty and the pass runs again next time.
                ConfigControler.SetUserConfigValue("IsUpdatedNumberSetting", "TRUE");
            }
        }
        /// <summary>
        /// Works on a Copy of the shared converter, loads the target's scanned data into it, and
        /// saves it under the target's ID and numType.
        /// </summary>
        public static void updateChildrenDataUnitOption(DataunitEntity dataunitEntity, long dataunitID, NumberConverter convertNumber, numberType numType)
        {
            NumberConverter childNumConverter = new NumberConverter();
            childNumConverter = convertNumber.Copy();

            childNumConverter.SetScannedDataEntity(dataunitID, dataunitEntity.ConnectionString,true);
            childNumConverter.Save(dataunitID, numType, dataunitEntity.ConnectionString);
        }

        /// <summary>
        /// Returns one INSERT for DATAUNITOPTION ending in ";", so several can be joined into one
        /// batch. The value parameter fills the DATAUNITOPTIONTYPE column. A null value becomes an
        /// empty quoted string, because escapeSqlText returns null and StringBuilder.Append of a
        /// null string adds nothing.
        /// </summary>
        public static string createQuery_DataUnitOption(long dataunitID, string dataunitOptionName, string DATAUNITOPTIONTYPE)
        {
            System.Text.StringBuilder queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("INSERT INTO ");
            queryBuilder.Append("[DATAUNITOPTION] ");
            queryBuilder.Append("( ");
            queryBuilder.Append("DATAUNITID ");
            queryBuilder.Append(",DATAUNITOPTIONNAME ");
            queryBuilder.Append(",DATAUNITOPTIONTYPE ");
            queryBuilder.Append(") VALUES (");
            queryBuilder.Append(dataunitID.ToString());
            queryBuilder.Append(" , \"");
            queryBuilder.Append(escapeSqlText(dataunitOptionName));
            queryBuilder.Append("\" , \"");
            queryBuilder.Append(escapeSqlText(DATAUNITOPTIONTYPE));
            queryBuilder.Append("\") ;");
            return queryBuilder.ToString();
        }

        //SQL文の「"」で囲んだ値の中の「"」をエスケープする
        private static string escapeSqlText(string value)
        {
            // Doubles each double quote, so A"B becomes A""B and the value stays inside its
            // surrounding quotes; null passes through as null.
            return value == null ? null : value.Replace("\"", "\"\"");
        }
        #endregion

        #region 科目作成
        /// <summary>
        /// A second way to add subjects, through DataunitManager.AddDataunit. For each row it
        /// copies the template data set, fills it with SetDatataTable using the year's numberType
        /// and number_digit and the current time, and adds it. Here SubjectDt must have 科目コード and
        /// 備考 columns. Nothing is added when the year has no key row.
        /// </summary>
        public static void createSubject(System.Data.DataTable SubjectDt, long yearId, MainWindow _w, DataunitEntity dataunitEntity, System.Data.DataSet _dataunitDs)
        {
            string numType = "";
            string numDigit = "";

            DataSet parentdataunitDs = dataunitEntity.GetDataunitDs(yearId);

            if(parentdataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                numType = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "numberType").Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();
                numDigit = parentdataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "number_digit").Select(r => r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();
                
                System.DateTime Dtoday = System.DateTime.Now;
                NumberConverter numConverter = new NumberConverter();
                foreach (DataRow dr in SubjectDt.Rows)
                {
                    System.Data.DataSet newDataunitDs = _dataunitDs.Copy();
                    System.Collections.Hashtable valueProperties = new System.Collections.Hashtable();
                    // These DateTime values become "yyyy/MM/dd HH:mm:ss" text through
                    // ChangeDateTime inside SetDatataTable.
                    valueProperties.Add("startDate", Dtoday);
                    valueProperties.Add("endDate", Dtoday);
                    valueProperties.Add("numberType", numType);
                    valueProperties.Add("number_digit", numDigit);
                    valueProperties.Add("att_Days", dr.Field<string>("曜日"));
                    valueProperties.Add("att_Hour", dr.Field<string>("時限"));
                    valueProperties.Add("att_TeacherName", dr.Field<string>("教員名"));
                    valueProperties.Add("att_SubjectCode", dr.Field<string>("科目コード"));
                    valueProperties.Add("att_remarks", dr.Field<string>("備考"));
                    SetDatataTable(ref newDataunitDs, yearId, TestData.EnumTestType.att_subject, dr.Field<string>("科目名"), valueProperties);
                    DataunitIF.DataunitManager.AddDataunit(newDataunitDs, ref dataunitEntity);
                }


            }
        }


        /// <summary>
        /// Turns each property row into an import item whose name is locked and which has no target
        /// column. Key rows become keys with duplicate checking and insert0 off, the "氏名" row
        /// becomes a key without duplicate checking, and other rows are plain fields. The digit
        /// columns go through int.Parse of their text, so they must hold numbers.
        /// </summary>
        public static System.Collections.Generic.List<ImportEntity.ImportItem> GetImportList(DataTable propertyDt)
        {
            System.Collections.Generic.List<ImportEntity.ImportItem> ImportList = new System.Collections.Generic.List<ImportEntity.ImportItem>();

            foreach (DataRow dr in propertyDt.Rows)
            {
                ImportEntity.ImportItem Item = default(ImportEntity.ImportItem);

                Item.importItemName = (string)dr[ElectionSettingEntity.GetColumnName_property_PROPERTYNAME()];
                Item.lockedImportItemName = true;
                Item.targetColumnName = "";
                Item.checkDigit = System.Convert.ToBoolean(dr[ElectionSettingEntity.GetColumnName_property_checkDigit()]);
                Item.minimumDigit = int.Parse(dr[ElectionSettingEntity.GetColumnName_property_minimumDigit()].ToString());
                Item.maximumDigit = int.Parse(dr[ElectionSettingEntity.GetColumnName_property_maximumDigit()].ToString());
                Item.checkFormat = System.Convert.ToBoolean(dr[ElectionSettingEntity.GetColumnName_property_checkFormat()]);
                Item.format = (string)dr[ElectionSettingEntity.GetColumnName_property_format()];
                if (System.Convert.ToBoolean(dr[ElectionSettingEntity.GetColumnName_property_ISKEY()]))
                {
                    Item.key = true;
                    Item.checkDuplication = true;
                    Item.insert0 = false;
                }
                else if (Item.importItemName == "氏名")
                {
                    Item.key = true;
                }
                ImportList.Add(Item);
            }
            return ImportList;
        }

        //試験名簿を基本情報以外のプロパティ系
        public static DataTable GetAttSubjectbaseProperties(string connectionString, DBType dbType, long yearId)
        {
            //フォームが「テスト集計時」の場合   
            DataTable basePropertiesDt = NamelistIF.NamelistManager.GetEmptyPropertyDt(connectionString, dbType);

            // Defines the six import columns for attendance subjects, all under yearId. 曜日, 時限,
            // 教員名 and 科目名 are keys with format checks: a single weekday character, a period from 1
            // to 10, and any non-space text for teacher and subject. 科目名 also has a length check
            // up to DataunitEntity.dataunitName_MaxLength_Attendance. 科目コード and 備考 are free,
            // non-key fields.
            DataRow dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "曜日";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = 255;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "^(月|火|水|木|金|土|日)$";
            basePropertiesDt.Rows.Add(dr);

            dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "時限";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = 255;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "^([1-9]|10)$";
            basePropertiesDt.Rows.Add(dr);

            dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "教員名";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = 255;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "\\S+";
            basePropertiesDt.Rows.Add(dr);

            dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "科目名";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = DataunitEntity.dataunitName_MaxLength_Attendance;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = true.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "\\S+";
            basePropertiesDt.Rows.Add(dr);

            dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "科目コード";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = 255;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "";
            basePropertiesDt.Rows.Add(dr);

            dr = basePropertiesDt.NewRow();
            dr[NamelistEntity.GetColumnName_property_PARENTID()] = yearId;
            dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = "備考";
            dr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dr[NamelistEntity.GetColumnName_property_maximumDigit()] = 255;
            dr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
            dr[NamelistEntity.GetColumnName_property_format()] = "";
            basePropertiesDt.Rows.Add(dr);

            return basePropertiesDt;
        }

        #endregion

        #region ⑪MenuItem
        /// <summary>
        /// Opens the visibility settings window when the working user may change visibility.
        /// Afterwards the selection is set to false and then true again, so the assignment to true
        /// is a real change and whatever reacts to selection runs again. If the previously selected
        /// item is no longer displayed, the first tree item is reselected instead, which needs the
        /// tree to hold at least one item.
        /// </summary>
        public static void MenuItemSetDataunitVisiblity_Click(MainWindow mainwindow, DataunitEntity dataunitEntity, ObservableCollection<TestData> testDataList, UcTreeView ucTvData)
        {
            if (!DataFolderIF.WorkingUser.CheckChangeableDataunitVisiblity(dataunitEntity.ConnectionString, DBType.SQLite, License.GetLicense()))
            {
                return;
            }

            TestData selectedTestData = mainwindow.getSelectedTreeViewItem();

            SetDataunitVisiblityWindow w = new SetDataunitVisiblityWindow(dataunitEntity, testDataList);
            w.Icon = mainwindow.Icon;
            w.Owner = mainwindow;
            if (w.ShowDialog().Value == true)
            {
                // IsDisplays is read after the dialog closes, because the dialog may have hidden
                // the selected item.
                if (selectedTestData != null && selectedTestData.IsDisplays == true)
                {
                    selectedTestData.IsSelected = false;
                    selectedTestData.IsSelected = true;
                }
                else
                {
                    TestData topTestData = ucTvData.tvData.Items[0] as TestData;
                    topTestData.IsSelected = false;
                    topTestData.IsSelected = true;
                }
            }
            else
            {
                if (selectedTestData != null)
                {
                    selectedTestData.IsSelected = false;
                    selectedTestData.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// After the permission check and a Yes answer, stores 1 as the DATAUNITVISIBLITY option of
        /// the selected tree item and collapses that item in the tree. The option rows are copied
        /// into a standalone table named like the option table: an existing row is updated, and
        /// when there is none a new row is added. The table is then saved through
        /// DataunitManager.AddAndEditOption.
        /// </summary>
        public static void HideData(MainWindow mainWindow, UcTreeView ucTvData, DataunitEntity dataunitEntity)
        {
            if (!DataFolderIF.WorkingUser.CheckChangeableDataunitVisiblity(dataunitEntity.ConnectionString, DBType.SQLite, License.GetLicense()))
            {
                return;
            }

            string str = @"選択されている項目を非表示としてもよろしいでしょうか。" + System.Environment.NewLine + "※データは削除されません。" + System.Environment.NewLine + "メニューの「表示」の「表示／非表示設定」より元に戻すことが出来ます。";
            MessageBoxResult result = MessageBox.Show(mainWindow, str, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // The as cast yields null when the selected item is not a TestData.
                TestData test = ucTvData.tvData.SelectedItem as TestData; //選択されたテスト
                //選択された項目の表示設定を取得
                DataRow[] drs = dataunitEntity.OptionDt.AsEnumerable()
                                     .Where(r => (long)r[DataunitEntity.GetColumnName_OptionTable_ParentID()] == test.id && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "DATAUNITVISIBLITY")
                                     .ToArray();
                System.Data.DataTable dt;
                if (drs == null || drs.Length == 0)
                {
                    // Clone copies only the schema, giving an empty table with the option columns
                    // for the new row.
                    dt = dataunitEntity.OptionDt.Clone();
                }
                else
                {
                    dt = drs.CopyToDataTable();
                }

                dt.TableName = DataunitEntity.GetTableName_OptionTable();

                // With several rows, the first one receives the value 1.
                if (dt.Rows.Count == 1)
                {
                    dt.Rows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
                }
                else if (dt.Rows.Count == 0)
                {
                    DataRow dr = dt.NewRow();
                    dr[DataunitEntity.GetColumnName_OptionTable_ParentID()] = test.id;
                    dr[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "DATAUNITVISIBLITY";
                    dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
                    dt.Rows.Add(dr);
                }
                else
                {
                    for (int i = 1; i < dt.Rows.Count; i++)
                    {
                        dt.Rows[i].Delete();
                    }
                    dt.Rows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
                }

                DataSet ds = new System.Data.DataSet();
                ds.Tables.Add(dt);
                DataunitManager.AddAndEditOption(ds, ref dataunitEntity);
                test.Visibility = Visibility.Collapsed;
                // Selection moves to the parent when the hidden item has one.
                if (test.parent != null)
                {
                    test.parent.IsSelected = true;
                }
            }
        }

        //メンテナンス 画面呼び出し
        public static void MenuItem_Maintenance_Click(Window owner)
        {
            // Opens the maintenance window modally over owner.
            MaintenanceWindow maintenanceWindow = new MaintenanceWindow("メンテナンス");
            maintenanceWindow.Owner = owner;
            maintenanceWindow.ShowDialog();
        }
        #endregion

        /// <summary>
        /// The number layouts named by the numberType option and by the XML type attribute. Some
        /// code reads them with int.Parse of their stored integer text, and other code with
        /// Enum.Parse by name or number, so the numbers assigned here must stay as they are.
        /// </summary>
        public enum numberType : int
        {
            number = 0,
            gradeClassNumber = 1,
            customize = 2,
            framelessgradeClassNumber = 3,
        }
    }
}
