/*
 * Stores attendance records for the works of a subject and builds report tables from them.
 * UpdateAttendanceValue turns one work's scanned sheets into ATTENDANCE rows plus one
 * ATTENDANCEATTRIBUTE row per key value found. Most report methods follow one path: collect the
 * subject IDs under the given years, load those subjects' namelist properties, and turn property
 * names into SQL fragments (pivot columns, join, grouping and not-null conditions, ID lists,
 * cutoff dates). AttendanceDAO then runs the query, and the rows are grouped per person by key
 * values so counts and percentages can be computed in memory. DAOs are opened and disposed within
 * each call; the only instance state is the connection string and DB type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using CommonXDAO;
using DBType = Core.BaseDAO.DBType;

namespace Definition
{
    /// <summary>
    /// 出欠管理のデータ（出欠記録・出欠率・出欠アラート）を扱うエンティティ。
    ///
    /// 出欠記録は作業（回）ごとに ATTENDANCE（1枚 1行：科目ID・作業ID・シート順番号・出欠値）と
    /// ATTENDANCEATTRIBUTE（その枚の名簿キー値：PARENTID = 作業ID、ORDERNUM = キー属性の
    /// NAMELISTPROPERTY.PROPERTYID、VALUE = 読み取った値）に保存する。
    /// 名簿（NAMELIST / NAMELISTATTRIBUTE）とはキー属性名ごとの値で突き合わせる。
    ///
    /// SQL は AttendanceDAO（AttendanceQuery.sssetting）にあり、ここでは DAO の引数となる
    /// 列リスト・結合条件・ID の並びを組み立てる。属性名は列の別名にするので [] で囲み、
    /// DAO が '{n}' に埋め込む文字値は ' を重ねて渡す。
    /// </summary>
    public class AttendanceEntity
    {
        // 出欠のテーブル
        private const string tablename_Attendance = "ATTENDANCE";
        private const string tablename_AttendanceAttribute = "ATTENDANCEATTRIBUTE";
        private const string tablename_FrameLessAbsence = "FrameLessAbsence";

        private const string columnName_Attendance_SubjectID = "DATAUNITID_SUBJECT";
        private const string columnName_Attendance_WorkID = "DATAUNITID_WORK";
        private const string columnName_Attendance_SheetOrderNumber = "sheetOrderNumber";
        private const string columnName_Attendance_Value = "ATTENDANCEVALUE";

        private const string columnName_Attribute_ID = "ATTRIBUTEID";
        private const string columnName_Attribute_ParentID = "PARENTID";
        private const string columnName_Attribute_OrderNum = "ORDERNUM";
        private const string columnName_Attribute_Value = "VALUE";
        private const string columnName_Attribute_IsDeleted = "ISDELETED";

        // 出欠 DAO の集計結果の列
        private const string columnName_Count_Parent = "PARENTID";
        private const string columnName_Count_WorkCount = "WORKCOUNT";
        private const string columnName_Count_AttendCount = "ATTENDCOUNT";
        /// <summary>
        /// WORKCOUNT and ATTENDCOUNT with these suffixes carry the counts for the first and second
        /// cutoff date passed to the DAO; the student table reads _A as 30 days and _B as 60 days,
        /// and the alert table reads _A as its own dayStr window.
        /// </summary>
        private const string suffix_Count_A = "_A";
        private const string suffix_Count_B = "_B";

        // 名簿属性（NAMELISTPROPERTY と名簿基本属性の DataTable の列）
        private const string columnName_property_PROPERTYID = "PROPERTYID";
        private const string columnName_property_PARENTID = "PARENTID";
        private const string columnName_property_PROPERTYNAME = "propertyName";
        private const string columnName_property_ISKEY = "ISKEY";

        // データユニット種別（出欠管理の科目）
        private const int dataunitType_Subject = 5;
        private const string columnName_Dataunit_ID = "DATAUNITID";
        /// <summary>
        /// A DATAUNITTYPE equal to dataunitType_Subject marks a subject, both in
        /// UpdateAttendanceValue's parent check and in GetSubjectIdList.
        /// </summary>
        private const string columnName_Dataunit_Type = "DATAUNITTYPE";

        // 出欠値
        private const string attendance_Attend = "出席";

        // 出力画面（AttendanceOutputBL / AttendanceOutputUI）が読む列名
        private const string colName_Per = "Per";
        /// <summary>
        /// Result column names are built by suffixing, e.g. subject 42 gives "42" and "42Per", and
        /// the 30-day rate gives "30日間", "30日間_Percent", "30日間_Attend" and "30日間_Total".
        /// </summary>
        private const string colName_AttendanceRate = "全体出席率";
        private const string colName_AttendanceRate_30Days = "30日間";
        private const string colName_AttendanceRate_60Days = "60日間";
        private const string colName_Percent = "_Percent";
        private const string colName_Attend = "_Attend";
        private const string colName_Total = "_Total";
        private const string colName_MaximumAbsenceCount = "最大欠席数";
        private const string colName_ID = "ID";
        private const string colName_AlartRate = "出席率";
        private const string colName_AlartAbsence = "欠席数";

        public string ConnectionString { get; private set; }

        public DBType DbType { get; private set; }

        #region 作成

        /// <summary>
        /// Same as calling the constructor, so it also creates any missing attendance tables; the
        /// DB type defaults to SQLite.
        /// </summary>
        public static AttendanceEntity CreateAttendanceEntity(string connectionString, DBType dbType = DBType.SQLite)
        {
            return new AttendanceEntity(connectionString, dbType);
        }

        /// <summary>
        /// 出欠のテーブルが無い場合は作成する
        /// </summary>
        public AttendanceEntity(string connectionString, DBType dbType)
        {
            // The table check runs on every construction, so callers need no separate setup before
            // reading or writing attendance records.
            ConnectionString = connectionString;
            DbType = dbType;

            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                if (!dao.ExisitTable(tablename_Attendance))
                {
                    dao.GetCreateTableAttendance();
                }
                if (!dao.ExisitTable(tablename_AttendanceAttribute))
                {
                    dao.GetCreateTableAttendanceAttribute();
                }
            }
        }

        /// <summary>
        /// 出欠自動取り込みで使う枠外の欠席者情報テーブルが無い場合は作成する
        /// </summary>
        public static void CreateFrameLessAbsenceTable(string connectionString, DBType dbType)
        {
            // Static so the table can be prepared without constructing an entity, which would also
            // check and create the attendance tables.
            using (AttendanceDAO dao = new AttendanceDAO(connectionString, dbType))
            {
                if (!dao.ExisitTable(tablename_FrameLessAbsence))
                {
                    dao.CreateFrameLessAbsenceTable();
                }
            }
        }

        /// <summary>
        /// 指定テストの枠外の欠席者情報を削除する
        /// </summary>
        public static void RemoveeFrameLessAbsenceTable(string connectionString, DBType dbType, long testID)
        {
            using (AttendanceDAO dao = new AttendanceDAO(connectionString, dbType))
            {
                // When the table has never been created, nothing is deleted and no error is
                // raised.
                if (dao.ExisitTable(tablename_FrameLessAbsence))
                {
                    dao.DeleteFrameLessAbsenceTable_testID(testID);
                }
            }
        }

        #endregion

        #region 出欠記録の保存・削除

        /// <summary>
        /// 出欠管理の科目の作業（回）の読み取りデータから出欠記録を作り直す。
        /// 出欠マーク列があれば最後に読んだその値、無ければ読み取った枚を「出席」とする。
        /// </summary>
        public void UpdateAttendanceValue(ScannedDataEntity scannedDataEntity, long parentDataUnitID)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // 読み取りデータの保存のたびに呼ばれるので、出欠管理の科目の作業でなければ何もしない
                object parentType = dao.GetParentDataType(parentDataUnitID);
                // A null or DBNull parent type returns just like a non-subject type, before
                // anything is deleted.
                if (parentType == null || parentType == DBNull.Value || Convert.ToInt32(parentType) != dataunitType_Subject)
                {
                    return;
                }
                // The work's parent is the subject, whose namelist key properties decide which
                // scanned values are stored.
                long subjectID = dao.GetParentID(parentDataUnitID);

                // Records are deleted and then rebuilt, so saving the same work again replaces its
                // rows instead of adding duplicates.
                dao.DeleteAttendance_workID(parentDataUnitID);
                dao.DeleteAttendanceAttribute_workID(parentDataUnitID);

                // 科目の名簿のキー属性（属性名 → PROPERTYID）。読み取りのキー列と同じ名前のものだけ保存する
                string[] scannedKeyColumns = scannedDataEntity.GetColumnDisplayNames(true);
                List<KeyValuePair<string, long>> keyProperties = new List<KeyValuePair<string, long>>();
                foreach (DataRow row in GetNamelistProperties(new long[] { subjectID }).Rows)
                {
                    string propertyName = row[columnName_property_PROPERTYNAME].ToString();
                    // Each property name is taken once, so if two key rows share a name, e.g. IDs
                    // 3 and 7, values are stored under the first one seen, 3.
                    if (IsKey(row) && scannedKeyColumns.Contains(propertyName) && !keyProperties.Any(p => p.Key == propertyName))
                    {
                        keyProperties.Add(new KeyValuePair<string, long>(propertyName, Convert.ToInt64(row[columnName_property_PROPERTYID])));
                    }
                }

                IEnumerable<string> attendanceColumns = scannedDataEntity.GetColumnNamesByMarkGroupType(Enums.MarkGroupType.attendance);

                // Loaded after the deletes; they supply the column layout for the new rows added
                // below.
                DataTable attendanceDt = dao.GetSelectTableAttendance(parentDataUnitID);
                DataTable attributeDt = dao.GetSelectTableATTENDANCEATTRIBUTE(parentDataUnitID);
                // New attribute IDs continue from the current maximum and advance once per stored
                // value, e.g. max 100 with two sheets and two keys found on each gives 101 to 104.
                long attributeID = dao.GetMaxIDATTENDANCEATTRIBUTE();

                foreach (int sheetOrderNumber in scannedDataEntity.GetSheetOrderNumbers())
                {
                    // With mark columns the value starts null and each column that has a cell
                    // overwrites it, so the last column in attendanceColumns order wins, and a
                    // sheet with none of those cells stores DBNull; without mark columns every
                    // sheet read is 出席.
                    string attendanceValue = attendanceColumns.Any() ? null : attendance_Attend;
                    foreach (string columnName in attendanceColumns)
                    {
                        DataRow cellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                        if (cellRow != null)
                        {
                            attendanceValue = cellRow.Field<string>("cellValue");
                        }
                    }

                    DataRow attendanceRow = attendanceDt.NewRow();
                    attendanceRow[columnName_Attendance_SubjectID] = subjectID;
                    attendanceRow[columnName_Attendance_WorkID] = parentDataUnitID;
                    attendanceRow[columnName_Attendance_SheetOrderNumber] = sheetOrderNumber;
                    attendanceRow[columnName_Attendance_Value] = (object)attendanceValue ?? DBNull.Value;
                    attendanceDt.Rows.Add(attendanceRow);

                    foreach (KeyValuePair<string, long> keyProperty in keyProperties)
                    {
                        DataRow cellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, keyProperty.Key);
                        // A key with no scanned cell on this sheet produces no attribute row and
                        // consumes no ID.
                        if (cellRow == null)
                        {
                            continue;
                        }
                        attributeID++;
                        DataRow attributeRow = attributeDt.NewRow();
                        attributeRow[columnName_Attribute_ID] = attributeID;
                        attributeRow[columnName_Attribute_ParentID] = parentDataUnitID;
                        // ORDERNUM holds the key property's PROPERTYID, not a position;
                        // AttendanceKeyColumns pivots on AA.ORDERNUM with those IDs.
                        attributeRow[columnName_Attribute_OrderNum] = keyProperty.Value;
                        attributeRow[columnName_Attendance_SheetOrderNumber] = sheetOrderNumber;
                        attributeRow[columnName_Attribute_Value] = (object)cellRow.Field<string>("cellValue") ?? DBNull.Value;
                        // ISDELETED is filled only when the table has that column, so the same
                        // code works whether the column exists or not.
                        if (attributeDt.Columns.Contains(columnName_Attribute_IsDeleted))
                        {
                            attributeRow[columnName_Attribute_IsDeleted] = false.ToString();
                        }
                        attributeDt.Rows.Add(attributeRow);
                    }
                }

                // Nothing is written until every sheet has been built: ATTENDANCE first, then
                // ATTENDANCEATTRIBUTE.
                dao.ExecuteScalarAttendance(attendanceDt);
                dao.ExecuteScalarAttendanceAttribute(attributeDt);
            }
        }

        /// <summary>
        /// 削除するデータユニット（作業）の出欠記録を削除する
        /// </summary>
        public void DeleteAttendanceValue(long dataunitID)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                dao.DeleteAttendance_workID(dataunitID);
                dao.DeleteAttendanceAttribute_workID(dataunitID);
            }
        }

        #endregion

        #region 科目

        /// <summary>
        /// 年度の科目一覧（DATAUNITID, 科目名, 曜日, 時限, 教員名, 科目コード, 備考）
        /// </summary>
        public DataTable getSubjectDt(string yearID)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // IdText parses the year ID as a long, so non-numeric text throws FormatException
                // before any query, and e.g. "007" is sent as "7".
                return dao.getSubject(IdText(yearID));
            }
        }

        /// <summary>
        /// 同じ年度に、科目名・曜日・時限・教員名・科目コード・備考が同じ別の科目があれば返す。
        /// subjectID が空（新規）の場合はすべての科目と比べる。
        /// </summary>
        public DataTable getSameSettingSubject(string yearID, string subjectName, string dayStr, string hourStr,
            string teacherNameStr, string subjectCodeStr, string remarksStr, string subjectID)
        {
            long id;
            // Empty, null or any other text that is not a long becomes -1.
            if (!long.TryParse(subjectID, out id))
            {
                id = -1;
            }

            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // Every text value goes through Text because the DAO places it inside quotes, e.g.
                // it's becomes it''s.
                return dao.getSameSettingSubject(IdText(yearID), Text(subjectName), Text(dayStr), Text(hourStr),
                    Text(teacherNameStr), Text(subjectCodeStr), Text(remarksStr), id.ToString());
            }
        }

        public long getMaxID_DATAUNIT()
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                return dao.GetMaxIDDATAUNIT();
            }
        }

        /// <summary>
        /// 呼び出し側が組み立てた DATAUNIT と DATAUNITOPTION の INSERT 文を実行する（空の文は実行しない）
        /// </summary>
        public void InsertDataUnit(string dataunitQuery, string dataunitOptionQuery)
        {
            // Each non-empty statement runs on its own, dataunit first; the option statement still
            // runs when the first one is empty.
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                if (!string.IsNullOrEmpty(dataunitQuery))
                {
                    dao.excecuteNonQUery(dataunitQuery);
                }
                if (!string.IsNullOrEmpty(dataunitOptionQuery))
                {
                    dao.excecuteNonQUery(dataunitOptionQuery);
                }
            }
        }

        /// <summary>
        /// 年度（att_Year）と番号の種別（numberType）が一致する出欠管理の年度ID
        /// </summary>
        public List<long> getTargetYearDataUnitTable(string yearStr, string numberType)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // Both values are parsed as int and re-rendered, so e.g. " 05" is sent as "5" and
                // non-numeric text throws FormatException before the query.
                DataTable dt = dao.getTargetYearDataUnitTable(int.Parse(yearStr).ToString(), int.Parse(numberType).ToString());
                return dt.AsEnumerable().Select(r => Convert.ToInt64(r[columnName_Dataunit_ID])).ToList();
            }
        }

        #endregion

        #region 科目別出欠表（科目の名簿 × 作業）

        /// <summary>
        /// 科目の名簿の各人について、NAMELISTID・名簿属性の列と、作業ごとの出欠値の列
        /// （"work_" + 作業ID。記録が無ければ "null"）を持つ表。
        /// </summary>
        public DataTable getSubjectDetailDt(DataTable namelistPropertyDt, DataTable namelistBasePropertiesDt, long parentID, List<long> childrenTestIDList)
        {
            List<string> propertyNames = GetPropertyNames(namelistPropertyDt, false);
            List<string> keyNames = GetPropertyNames(namelistPropertyDt, true);

            // 名簿の親（名簿属性の PARENTID、無ければ科目）
            List<long> namelistParentIDs = new List<long>();
            // Rows with DBNull PARENTID are skipped and duplicates removed; when the column is
            // missing or holds no values, the subject itself is the namelist parent.
            if (namelistPropertyDt.Columns.Contains(columnName_property_PARENTID))
            {
                namelistParentIDs = namelistPropertyDt.AsEnumerable()
                    .Where(r => r[columnName_property_PARENTID] != DBNull.Value)
                    .Select(r => Convert.ToInt64(r[columnName_property_PARENTID])).Distinct().ToList();
            }
            if (namelistParentIDs.Count == 0)
            {
                namelistParentIDs.Add(parentID);
            }

            // 出欠記録のキーは科目の名簿の属性IDで保存されている
            DataTable properties = GetNamelistProperties(namelistParentIDs.Concat(new long[] { parentID }).Distinct());

            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // The key pivot and the P-to-S join are built once and reused for every work
                // column; with no key names the join becomes "0 = 1".
                string attendanceKeyColumns = AttendanceKeyColumns(keyNames, properties);
                string joinKey = JoinKeys(keyNames, "P", "S");

                StringBuilder workColumns = new StringBuilder();
                // Each work adds one fragment aliased [work_<ID>] in list order, e.g. works 12 and
                // 15 give work_12 and work_15; an empty list adds none.
                foreach (long workID in childrenTestIDList)
                {
                    workColumns.Append(dao.selectAttendanceValue(workID.ToString(), Column("work_" + workID.ToString()),
                        string.Empty, attendanceKeyColumns, joinKey));
                }

                // namelistParentIDs always holds at least one ID here, so the "-1" placeholder of
                // IdList is not used.
                return dao.CreateDisplayTable_subject(workColumns.ToString(), NamelistColumns(propertyNames, properties), IdList(namelistParentIDs));
            }
        }

        #endregion

        #region 出席率一覧（年度の名簿 × 科目）

        /// <summary>
        /// 年度の科目の名簿の各人（キー属性の値でまとめる）について、名簿基本属性の列と、科目ごとに
        /// 科目IDの列（出席数/回数）と科目ID + "Per" の列（出席率 %）を持つ表。
        /// その科目の名簿にない人・作業の無い科目は "-"。
        /// </summary>
        public DataTable getAttendanceRateTable_Year(DataTable namelistBasePropertiesDt, List<long> childrenSubjectIdList, string parentID, DataunitEntity dataunitEntity)
        {
            List<string> propertyNames = GetPropertyNames(namelistBasePropertiesDt, false);
            List<string> keyNames = GetPropertyNames(namelistBasePropertiesDt, true);
            // parentID is normalised once and reused both as the DAO's year argument and, parsed
            // again, to find the year's subjects.
            string yearID = IdText(parentID);

            DataTable countDt;
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // Properties come from every subject under the year, not only
                // childrenSubjectIdList, so a name used in any of those namelists gets its pivot
                // column.
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, new long[] { long.Parse(yearID) }));

                // Empty strings fill DAO arguments this report leaves unused; each returned row
                // must carry PARENTID, WORKCOUNT and ATTENDCOUNT next to the pivoted properties
                // for the loop below.
                countDt = dao.getAttendanceRateTable(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    NamelistColumns(propertyNames, properties), AttendanceKeyColumns(keyNames, properties),
                    GroupKeys(keyNames, "P"), JoinKeys(keyNames, "R", "S"), yearID, string.Empty,
                    KeysNotNull(keyNames, "S"), string.Empty);
            }

            DataTable resultDt = CreateStudentTable(propertyNames);
            // Two columns are added per subject in list order, e.g. subject 42 gives "42" for
            // attend/total and "42Per" for the rate.
            foreach (long subjectID in childrenSubjectIdList)
            {
                resultDt.Columns.Add(subjectID.ToString(), typeof(string));
                resultDt.Columns.Add(subjectID.ToString() + colName_Per, typeof(string));
            }

            foreach (List<DataRow> studentRows in GroupByStudent(countDt, keyNames))
            {
                DataRow resultRow = AddStudentRow(resultDt, propertyNames, studentRows);
                foreach (long subjectID in childrenSubjectIdList)
                {
                    // Only the first row for the subject is used; a person with no row for it gets
                    // total 0, so both columns show "-".
                    DataRow subjectRow = studentRows.FirstOrDefault(r => Convert.ToInt64(r[columnName_Count_Parent]) == subjectID);
                    int total = subjectRow == null ? 0 : Convert.ToInt32(subjectRow[columnName_Count_WorkCount]);
                    int attend = subjectRow == null ? 0 : Convert.ToInt32(subjectRow[columnName_Count_AttendCount]);

                    // For example, attend 7 and total 9 give "7/9" and Percent 77.8, shown as
                    // "77.8%".
                    resultRow[subjectID.ToString()] = total > 0 ? attend.ToString() + "/" + total.ToString() : "-";
                    resultRow[subjectID.ToString() + colName_Per] = total > 0 ? PercentText(Percent(attend, total)) : "-";
                }
            }

            return resultDt;
        }

        /// <summary>
        /// 年度の科目ごとの列名の元（DATAUNITID, 科目名, 曜日, 時限）
        /// </summary>
        public DataTable getAttendanceRateTableColumnName(string parentID)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                return dao.GetColumnName_AttendanceRate(IdText(parentID));
            }
        }

        #endregion

        #region 学生別一覧（複数年度の名簿）

        /// <summary>
        /// 年度の科目の名簿の各人（キー属性の値でまとめる）について、名簿基本属性の列と、
        /// 全体・30日間・60日間の出席率（文字・_Percent・_Attend・_Total）と、
        /// 科目ごとの欠席数の最大（全体・30日間・60日間）を持つ表。
        /// </summary>
        public DataTable getStudentDetailTable_Year(DataTable namelistBasePropertiesDt, List<long> childrenYearIdList)
        {
            List<string> propertyNames = GetPropertyNames(namelistBasePropertiesDt, false);
            List<string> keyNames = GetPropertyNames(namelistBasePropertiesDt, true);

            DataTable countDt;
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                // Subjects are gathered from every year in the list, so the pivoted names cover
                // all of those years' namelists.
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));

                // The cutoffs are 30 and 60 days back from today; their counts are read below as
                // the 30-day and 60-day figures.
                countDt = dao.getStudentDetailTable(string.Empty,
                    NamelistColumns(propertyNames, properties), AttendanceKeyColumns(keyNames, properties),
                    GroupKeys(keyNames, "P"), JoinKeys(keyNames, "R", "S"), IdList(childrenYearIdList),
                    CutoffDate(30), KeysNotNull(keyNames, "S"), CutoffDate(60));
            }

            DataTable resultDt = CreateStudentTable(propertyNames);
            // rateNames, suffixes and maxAbsenceNames are matched by index: whole period uses the
            // plain columns, 30 days uses _A, and 60 days uses _B.
            string[] rateNames = new string[] { colName_AttendanceRate, colName_AttendanceRate_30Days, colName_AttendanceRate_60Days };
            string[] suffixes = new string[] { string.Empty, suffix_Count_A, suffix_Count_B };
            foreach (string rateName in rateNames)
            {
                resultDt.Columns.Add(rateName, typeof(string));
                resultDt.Columns.Add(rateName + colName_Percent, typeof(double));
                // The raw attend and total counts go into columns marked not visible through an
                // extended property, so they stay in the table beside the text and numeric rates.
                AddHiddenColumn(resultDt, rateName + colName_Attend, typeof(int));
                AddHiddenColumn(resultDt, rateName + colName_Total, typeof(int));
            }
            string[] maxAbsenceNames = new string[] { colName_MaximumAbsenceCount,
                colName_AttendanceRate_30Days + "_" + colName_MaximumAbsenceCount, colName_AttendanceRate_60Days + "_" + colName_MaximumAbsenceCount };
            foreach (string maxAbsenceName in maxAbsenceNames)
            {
                resultDt.Columns.Add(maxAbsenceName, typeof(int));
            }

            foreach (List<DataRow> studentRows in GroupByStudent(countDt, keyNames))
            {
                DataRow resultRow = AddStudentRow(resultDt, propertyNames, studentRows);
                for (int i = 0; i < rateNames.Length; i++)
                {
                    // Counts are summed over the person's subjects, e.g. 8/10 and 5/10 give 13/20
                    // = 65%, while the maximum absence is the worst single subject, max(2, 5) = 5.
                    int total = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_WorkCount + suffixes[i]]));
                    int attend = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_AttendCount + suffixes[i]]));
                    double percent = Percent(attend, total);

                    // With total 0 the text shows "-" but the numeric _Percent is 0, so _Total
                    // tells "no works" apart from a real 0%.
                    resultRow[rateNames[i]] = total > 0 ? PercentText(percent) : "-";
                    resultRow[rateNames[i] + colName_Percent] = percent;
                    resultRow[rateNames[i] + colName_Attend] = attend;
                    resultRow[rateNames[i] + colName_Total] = total;
                    resultRow[maxAbsenceNames[i]] = studentRows.Max(r => Convert.ToInt32(r[columnName_Count_WorkCount + suffixes[i]]) - Convert.ToInt32(r[columnName_Count_AttendCount + suffixes[i]]));
                }
            }

            return resultDt;
        }

        #endregion

        #region 出欠アラート

        /// <summary>
        /// 年度の科目の名簿の各人のうち、直近 dayStr 日間（0 は全期間）の欠席数が absentCount 以上、
        /// または出席率が attendanceRate (%) 未満の人の表。列は名簿基本属性・出席率・欠席数・
        /// 出席率＿N日間・欠席数＿N日間・ID（行番号）。
        /// </summary>
        public DataTable getAttendanceAlartTable(DataTable namelistBasePropertiesDt, List<long> childrenYearIdList, string absentCount, string attendanceRate, int dayStr,
            out string[] nameColumnArray, out List<string> isKeyColumnList)
        {
            List<string> propertyNames = GetPropertyNames(namelistBasePropertiesDt, false);
            List<string> keyNames = GetPropertyNames(namelistBasePropertiesDt, true);
            nameColumnArray = propertyNames.ToArray();
            isKeyColumnList = keyNames;

            // Both thresholds are parsed before the DAO is opened; the rate uses the current
            // culture, so invalid text throws FormatException first.
            int absentBase = int.Parse(absentCount);
            double rateBase = double.Parse(attendanceRate);

            DataTable countDt;
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));

                // The cutoff is dayStr days back, or empty when dayStr is 0 or less, and the
                // absence threshold is also passed to the DAO as text.
                countDt = dao.getAttendanceAlartTable(NamelistColumns(propertyNames, properties), AttendanceKeyColumns(keyNames, properties),
                    GroupKeys(keyNames, "P"), JoinKeys(keyNames, "R", "S"), IdList(childrenYearIdList), CutoffDate(dayStr), absentBase.ToString());
            }

            // A full-width underscore is used, e.g. dayStr 30 gives columns 出席率＿30日間 and 欠席数＿30日間.
            string daySuffix = "＿" + dayStr.ToString() + "日間";
            DataTable resultDt = CreateStudentTable(propertyNames);
            resultDt.Columns.Add(colName_AlartRate, typeof(string));
            resultDt.Columns.Add(colName_AlartAbsence, typeof(int));
            resultDt.Columns.Add(colName_AlartRate + daySuffix, typeof(string));
            resultDt.Columns.Add(colName_AlartAbsence + daySuffix, typeof(int));
            AddHiddenColumn(resultDt, colName_ID, typeof(int));

            foreach (List<DataRow> studentRows in GroupByStudent(countDt, keyNames))
            {
                int total = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_WorkCount]));
                int attend = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_AttendCount]));
                int totalInDays = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_WorkCount + suffix_Count_A]));
                int attendInDays = studentRows.Sum(r => Convert.ToInt32(r[columnName_Count_AttendCount + suffix_Count_A]));

                // Only the _A window decides, e.g. with thresholds 3 and 80, 8 of 10 attended is 2
                // absences and 80% (no alert) while 7 of 10 is 3 absences (alert); with no works
                // in the window the rate test is skipped, and a threshold of 0 or less flags
                // everyone.
                bool isAlart = (totalInDays - attendInDays) >= absentBase
                    || (totalInDays > 0 && Percent(attendInDays, totalInDays) < rateBase);
                if (!isAlart)
                {
                    continue;
                }

                DataRow resultRow = AddStudentRow(resultDt, propertyNames, studentRows);
                resultRow[colName_AlartRate] = total > 0 ? PercentText(Percent(attend, total)) : "-";
                resultRow[colName_AlartAbsence] = total - attend;
                resultRow[colName_AlartRate + daySuffix] = totalInDays > 0 ? PercentText(Percent(attendInDays, totalInDays)) : "-";
                resultRow[colName_AlartAbsence + daySuffix] = totalInDays - attendInDays;
                // The row's zero-based position in the result, read after the row was added.
                resultRow[colName_ID] = resultDt.Rows.Count - 1;
            }

            return resultDt;
        }

        #endregion

        #region 個人別出欠詳細

        /// <summary>
        /// 対象者の出欠記録（名簿属性, DATAUNITID_SUBJECT, DATAUNITID_WORK, sheetOrderNumber, ATTENDANCEVALUE, workDate）。
        /// date が 0 でなければ直近 date 日間の作業のみ。
        /// </summary>
        public DataTable getTargetStudentAttendTable_Number(List<KeyValuePair<string, string>> targetStudent, List<string> isKeyList, List<long> childrenYearIdList, int date)
        {
            // The target's attribute names that appear in isKeyList are used as keys, or all of
            // them when isKeyList is null or empty.
            List<string> keyNames = TargetKeyNames(targetStudent, isKeyList);
            List<string> propertyNames = targetStudent.Select(p => p.Key).Distinct().ToList();

            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));

                // With no usable key, MemberCondition yields "0 = 1", so no records match.
                return dao.getTargetStudentAttendTable(NamelistColumns(propertyNames, properties), AttendanceKeyColumns(keyNames, properties),
                    MemberCondition(targetStudent, keyNames), IdList(childrenYearIdList), string.Empty,
                    JoinKeys(keyNames, "P", "S"), string.Empty, CutoffDate(date));
            }
        }

        /// <summary>
        /// 年度の名簿の全員の出欠記録。列は getTargetStudentAttendTable_Number と同じで、
        /// 名簿属性の列（propertyNames）で一人ずつに分けられる。
        /// </summary>
        public DataTable getTargetStudentAttendTable2_ToAll(string[] propertyNames, List<string> isKeyList, List<long> childrenYearIdList)
        {
            // Keys follow the same rule as TargetKeyNames, applied to the given column names.
            List<string> keyNames = propertyNames.Where(n => isKeyList == null || isKeyList.Count == 0 || isKeyList.Contains(n)).ToList();

            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));

                return dao.getTargetStudentAttendTable_ToAllMember(NamelistColumns(propertyNames, properties), AttendanceKeyColumns(keyNames, properties),
                    KeysNotNull(keyNames, "S"), IdList(childrenYearIdList), string.Empty, JoinKeys(keyNames, "P", "S"));
            }
        }

        /// <summary>
        /// 対象者が名簿にいる科目（集計データ名, 科目, 曜日, 時限, subjectID）
        /// </summary>
        public DataTable getSubjectDt_ToTargetMember(List<long> childrenYearIdList, List<KeyValuePair<string, string>> targetStudent)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));
                // Here the keys come from the ISKEY flags of the loaded properties rather than
                // from the caller.
                List<string> keyNames = TargetKeyNames(targetStudent, KeyPropertyNames(properties));

                return dao.getSubjectDt_ToTargetMember(IdList(childrenYearIdList), NamelistColumns(keyNames, properties), MemberCondition(targetStudent, keyNames));
            }
        }

        /// <summary>
        /// 対象者が名簿にいる科目の作業（DATAUNITID_SUBJECT, DATAUNITID_WORK, workDate）。
        /// date が 0 でなければ直近 date 日間の作業のみ。
        /// </summary>
        public DataTable getWorkDateDt_ToTargetMember(List<long> childrenYearIdList, int date, List<KeyValuePair<string, string>> targetStudent)
        {
            using (AttendanceDAO dao = new AttendanceDAO(ConnectionString, DbType))
            {
                DataTable properties = GetNamelistProperties(GetSubjectIdList(dao, childrenYearIdList));
                List<string> keyNames = TargetKeyNames(targetStudent, KeyPropertyNames(properties));

                return dao.getWorkDateDt_ToTargetMember(IdList(childrenYearIdList), CutoffDate(date), NamelistColumns(keyNames, properties), MemberCondition(targetStudent, keyNames));
            }
        }

        #endregion

        #region DAO の引数の組み立て

        /// <summary>
        /// 年度の子の科目ID
        /// </summary>
        private static List<long> GetSubjectIdList(AttendanceDAO dao, IEnumerable<long> yearIdList)
        {
            List<long> subjectIdList = new List<long>();
            foreach (long yearID in yearIdList)
            {
                foreach (DataRow row in dao.getDataUnit_TargetParentID(yearID).Rows)
                {
                    // Children of any other DATAUNITTYPE are skipped.
                    if (Convert.ToInt32(row[columnName_Dataunit_Type]) == dataunitType_Subject)
                    {
                        subjectIdList.Add(Convert.ToInt64(row[columnName_Dataunit_ID]));
                    }
                }
            }
            return subjectIdList;
        }

        /// <summary>
        /// 指定した親（科目）の名簿属性（NAMELISTPROPERTY）
        /// </summary>
        private DataTable GetNamelistProperties(IEnumerable<long> parentIdList)
        {
            using (NameList dao = new NameList(ConnectionString, DbType))
            {
                // The filter is "PARENTID IN (…)"; an empty list becomes "IN (-1)".
                return dao.GetNAMELISTPROPERTY(columnName_property_PARENTID + " IN (" + IdList(parentIdList) + ")");
            }
        }

        private static bool IsKey(DataRow propertyRow)
        {
            bool isKey;
            // ISKEY is read as text through bool.TryParse, so only "true" or "false" in any letter
            // case count, and DBNull, "1" or other text means not a key.
            return bool.TryParse(propertyRow[columnName_property_ISKEY].ToString(), out isKey) && isKey;
        }

        /// <summary>
        /// 属性名の一覧（行の順、重複なし）。keyOnly ならキー属性のみ。
        /// </summary>
        private static List<string> GetPropertyNames(DataTable propertiesDt, bool keyOnly)
        {
            List<string> names = new List<string>();
            foreach (DataRow row in propertiesDt.Rows)
            {
                string name = row[columnName_property_PROPERTYNAME].ToString();
                // A name keeps the position of its first row, so column order follows the property
                // rows.
                if ((!keyOnly || IsKey(row)) && !names.Contains(name))
                {
                    names.Add(name);
                }
            }
            return names;
        }

        private static List<string> KeyPropertyNames(DataTable properties)
        {
            return GetPropertyNames(properties, true);
        }

        /// <summary>
        /// 属性名ごとの PROPERTYID の並び（"3, 7"）。その名前の属性が無ければ null。
        /// </summary>
        private static string PropertyIdList(string propertyName, DataTable properties)
        {
            List<long> ids = properties.AsEnumerable()
                .Where(r => r[columnName_property_PROPERTYNAME].ToString() == propertyName)
                .Select(r => Convert.ToInt64(r[columnName_property_PROPERTYID])).ToList();
            // Subjects can define the same name under different IDs, e.g. IDs 3 and 7 give "3, 7".
            return ids.Count > 0 ? string.Join(", ", ids) : null;
        }

        /// <summary>
        /// 名簿を属性名の列に展開する列リスト（NAMELISTATTRIBUTE A）
        /// </summary>
        private static string NamelistColumns(IEnumerable<string> propertyNames, DataTable properties)
        {
            return PivotColumns(propertyNames, properties, "A.NAMELISTPROPERTYID", "A.VALUE");
        }

        /// <summary>
        /// 出欠記録のキー値をキー属性名の列に展開する列リスト（ATTENDANCEATTRIBUTE AA）
        /// </summary>
        private static string AttendanceKeyColumns(IEnumerable<string> keyNames, DataTable properties)
        {
            return PivotColumns(keyNames, properties, "AA.ORDERNUM", "AA.VALUE");
        }

        private static string PivotColumns(IEnumerable<string> names, DataTable properties, string idColumn, string valueColumn)
        {
            List<string> columns = new List<string>();
            foreach (string name in names)
            {
                string ids = PropertyIdList(name, properties);
                // Each name becomes an aggregate over rows whose property ID is listed, e.g. IDs
                // 3, 7 give MAX(CASE WHEN A.NAMELISTPROPERTYID IN (3, 7) THEN A.VALUE END) AS
                // [name]; a name with no property becomes NULL.
                columns.Add((ids == null ? "NULL" : "MAX(CASE WHEN " + idColumn + " IN (" + ids + ") THEN " + valueColumn + " END)") + " AS " + Column(name));
            }
            // With no names, the placeholder column NOPROPERTY keeps the select list non-empty;
            // GroupKeys refers to the same name when there are no keys.
            return columns.Count > 0 ? string.Join(", ", columns) : "NULL AS NOPROPERTY";
        }

        private static string GroupKeys(IEnumerable<string> keyNames, string alias)
        {
            return keyNames.Any() ? string.Join(", ", keyNames.Select(k => alias + "." + Column(k))) : alias + ".NOPROPERTY";
        }

        private static string JoinKeys(IEnumerable<string> keyNames, string left, string right)
        {
            // With no keys the condition is "0 = 1", so nothing joins.
            return keyNames.Any() ? string.Join(" AND ", keyNames.Select(k => left + "." + Column(k) + " = " + right + "." + Column(k))) : "0 = 1";
        }

        private static string KeysNotNull(IEnumerable<string> keyNames, string alias)
        {
            // With no keys the condition is "1 = 1", which filters nothing.
            return keyNames.Any() ? string.Join(" AND ", keyNames.Select(k => alias + "." + Column(k) + " IS NOT NULL")) : "1 = 1";
        }

        /// <summary>
        /// 対象者のキー属性（keyNames にある名前）の値の条件
        /// </summary>
        private static string MemberCondition(List<KeyValuePair<string, string>> targetStudent, List<string> keyNames)
        {
            List<string> conditions = new List<string>();
            foreach (KeyValuePair<string, string> pair in targetStudent.Where(p => keyNames.Contains(p.Key)))
            {
                // A null value becomes an IS NULL test; other values are quote-doubled, e.g.
                // ("番号", "12") gives S.[番号] = '12'.
                conditions.Add("S." + Column(pair.Key) + (pair.Value == null ? " IS NULL" : " = '" + Text(pair.Value) + "'"));
            }
            return conditions.Count > 0 ? string.Join(" AND ", conditions) : "0 = 1";
        }

        /// <summary>
        /// 対象者の属性のうちキーとして使うもの（keyNames が空ならすべて）
        /// </summary>
        private static List<string> TargetKeyNames(List<KeyValuePair<string, string>> targetStudent, List<string> keyNames)
        {
            return targetStudent.Select(p => p.Key)
                .Where(n => keyNames == null || keyNames.Count == 0 || keyNames.Contains(n))
                .Distinct().ToList();
        }

        private static string IdList(IEnumerable<long> ids)
        {
            string idList = string.Join(", ", ids);
            // An empty list gives "-1", so an empty "IN ()" never reaches the SQL.
            return idList.Length > 0 ? idList : "-1";
        }

        private static string IdText(string id)
        {
            return long.Parse(id).ToString();
        }

        /// <summary>
        /// 列の別名（[名前]）
        /// </summary>
        private static string Column(string name)
        {
            // A closing bracket inside the name is doubled, e.g. a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// DAO が '{n}' に埋め込む文字値
        /// </summary>
        private static string Text(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// 直近 days 日間の作業の開始日の下限（"yyyy/MM/dd"）。0 は全期間（""）。
        /// </summary>
        private static string CutoffDate(int days)
        {
            // Uses today's local date minus days, formatted with the invariant culture so the
            // separators stay "/"; zero or negative days give "".
            return days > 0 ? DateTime.Now.Date.AddDays(-days).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) : string.Empty;
        }

        #endregion

        #region 表の作成

        private static DataTable CreateStudentTable(List<string> propertyNames)
        {
            DataTable dt = new DataTable();
            foreach (string propertyName in propertyNames)
            {
                // Every property column is a string column, filled by AddStudentRow.
                dt.Columns.Add(propertyName, typeof(string));
            }
            return dt;
        }

        private static void AddHiddenColumn(DataTable dt, string columnName, Type type)
        {
            DataColumn column = new DataColumn(columnName, type);
            // The flag is stored as the string "False".
            column.ExtendedProperties.Add("Visible", false.ToString());
            dt.Columns.Add(column);
        }

        /// <summary>
        /// 一人分の行を追加する。属性の値はその人の名簿の行のうち最初の空でない値。
        /// </summary>
        private static DataRow AddStudentRow(DataTable dt, List<string> propertyNames, List<DataRow> studentRows)
        {
            DataRow row = dt.NewRow();
            foreach (string propertyName in propertyNames)
            {
                // DBNull and empty strings are skipped, and a person with no value for the
                // property gets "".
                row[propertyName] = studentRows
                    .Where(r => r[propertyName] != DBNull.Value && r[propertyName].ToString().Length > 0)
                    .Select(r => r[propertyName].ToString()).FirstOrDefault() ?? string.Empty;
            }
            dt.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// 名簿の行（科目ごと）をキー属性の値が同じ人ごとにまとめる（最初に出た順）。
        /// キーの値が空の行は除く。
        /// </summary>
        private static List<List<DataRow>> GroupByStudent(DataTable countDt, List<string> keyNames)
        {
            List<List<DataRow>> students = new List<List<DataRow>>();
            Dictionary<string, List<DataRow>> index = new Dictionary<string, List<DataRow>>();
            foreach (DataRow row in countDt.Rows)
            {
                // With no key names no person can be told apart, so the result is empty; rows with
                // a DBNull key are dropped, but empty strings are kept.
                if (keyNames.Count == 0 || keyNames.Any(k => row[k] == DBNull.Value))
                {
                    continue;
                }
                // A U+0001 separator keeps e.g. ("1", "23") and ("12", "3") as different keys.
                string key = string.Join("\u0001", keyNames.Select(k => row[k].ToString()));
                List<DataRow> rows;
                if (!index.TryGetValue(key, out rows))
                {
                    rows = new List<DataRow>();
                    index.Add(key, rows);
                    students.Add(rows);
                }
                rows.Add(row);
            }
            return students;
        }

        private static double Percent(int attend, int total)
        {
            // Rounded to one decimal place, e.g. 2 of 3 gives 66.7; a zero total gives 0.
            return total > 0 ? Math.Round(100.0 * attend / total, 1) : 0;
        }

        private static string PercentText(double percent)
        {
            // The "0.#" format drops a trailing .0, e.g. 80 gives "80%" and 77.8 gives "77.8%";
            // the decimal separator follows the current culture.
            return percent.ToString("0.#") + "%";
        }

        #endregion
    }
}
