/*
 * Builds ordered lists of examinee IDs from a ResultDataFactory's roster and per-test score
 * tables, or from the IDs and lookups of a ReportItemCreator. Three orders recur: roster-key order
 * (a DataView sorted on the namelist key columns), the roster's own row order, and score
 * descending with attendance and key values breaking ties. A score row counts as attended only
 * when its ExistsExamineeData column parses to true. The two public fields cache the results of
 * the overloads taking a list of test IDs and are returned unchanged while set. The
 * ReportItemCreator methods clear and refill the list obtained from its GetExamineeIdList and
 * return that same object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;

namespace ReportCreatorBL
{
    //resultDataFactory　に保存されている受検者の受検者Idリストを返す
    internal class ExamineeIdListGetter
    {
        //フィールド
        //受験者のIDリスト　得点順に並び替え
        public List<long> ExamexamineeIdList;
        //受験者のIDリスト　名簿の順のまま
        public List<long> ExamexamineeIdList_NoSort;

        //受検者Idリストを返す　名簿優先で並び替え
        public List<long> GetExamineeIdList(ResultDataFactory resultDataFactory)
        {
            // Collects the roster IDs in roster-key order; several other methods start from this
            // list so that their output keeps that order.
            var list = new List<long>();
            DataTable dt = resultDataFactory.GetExamineeDt();

            // The sort string lists each key's column in brackets, comma separated: keys A and B
            // become "[colA],[colB]", with colX from GetPropertyColumnName. The brackets let
            // column names with spaces or symbols work in a sort expression. With no keys the
            // string stays empty and the view keeps table order.
            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key
            string sort = "";
            foreach (string keyPropertyName in keyPropertyNameList)//名簿Key数分
            {
                if (sort.Length > 0)
                {
                    sort += ",";
                }
                sort += "[" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyName) + "]";
            }
            // CurrentRows leaves deleted rows out. Each ID is read as text and parsed, so an empty
            // or non-numeric ID cell throws FormatException.
            using (var view = new DataView(dt, "", sort, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowView in view)
                {
                    list.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                }
            }

            return list;
        }
        /// <summary>
        /// Same as GetExamineeIdList but unsorted: a default DataView shows current rows in the
        /// table's own order, so the result follows the roster as loaded.
        /// </summary>
        public List<long> GetExamineeIdList_NoSort(ResultDataFactory resultDataFactory)
        {
            var list = new List<long>();
            DataTable dt = resultDataFactory.GetExamineeDt();
            using (var view = new DataView(dt))
            {
                foreach (DataRowView rowView in view)
                {
                    list.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                }
            }
            return list;
        }

        //指定された科目IDの受験者IDリストを返す　名簿優先で並び替え
        public List<long> GetExamineeIdList_Attending(long testID, ResultDataFactory resultDataFactory)
        {
            // Filters the roster-key ordered IDs to those with an attended row in the test's score
            // table, keeping roster order. Returns null when the factory has no table for testID
            // and an empty list when nobody attended. Each roster ID is compared with every score
            // row, so an ID is added once per attended row that carries it.
            List<long> examinessIdList = GetExamineeIdList(resultDataFactory);
            var list = new List<long>();
            DataTable dtTestScoreDt = resultDataFactory.GetTestScoreDataTable(testID);
            if (dtTestScoreDt == null)
            {
                return null;
            }
            foreach (long examineesId in examinessIdList)
            {
                //受検者Idとそのデータを整理する
                foreach (DataRow dr in dtTestScoreDt.Rows)
                {
                    // bool.Parse accepts only "True" or "False" text, ignoring case and
                    // surrounding spaces; an empty cell or DBNull throws FormatException.
                    bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                    if (existsData)
                    {
                        // IDs are compared as numbers after parsing, so text such as "007" in the
                        // score table matches roster ID 7.
                        if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))
                        {
                            list.Add(examineesId);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Roster-order variant of the single-test filter. It has no null check on the score table,
        /// so a score table must exist for testID before calling.
        /// </summary>
        public List<long> GetExamineeIdList_Attending_NoSort(long testID, ResultDataFactory resultDataFactory)
        {
            List<long> examinessIdList = GetExamineeIdList_NoSort(resultDataFactory);
            var list = new List<long>();
            DataTable dtTestScoreDt = resultDataFactory.GetTestScoreDataTable(testID);
            foreach (long examineesId in examinessIdList)
            {
                //受検者Idとそのデータを整理する
                foreach (DataRow dr in dtTestScoreDt.Rows)
                {
                    bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                    if (existsData)
                    {
                        if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))
                        {
                            list.Add(examineesId);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Ranks examinees who attended any of testIDs by score, one entry each. Every attended row
        /// of every listed test becomes an (id, score) row, the rows are sorted by score descending
        /// then id, and the first occurrence of each ID is kept, so each examinee ranks by their
        /// best single-test score. Tests without a score table are skipped.
        /// </summary>
        public List<long> GetExamineeIdList_Attending(List<long> testIDs, ResultDataFactory resultDataFactory)
        {
            // The stored list is returned without checking testIDs or the factory; a different set
            // of tests gets the earlier result until the field is set back to null.
            if (ExamexamineeIdList != null)//あらかじめ集計処理で格納したリストが存在する場合
            {
                return ExamexamineeIdList;
            }

            List<long> examinessIdList = GetExamineeIdList(resultDataFactory);//半角数字のIDリスト
            var dt = new DataTable();
            // The id column is text, so the secondary sort compares strings: at equal scores ID 10
            // sorts before ID 9 because "10" comes before "9".
            dt.Columns.Add("id", typeof(string));
            dt.Columns.Add("score", typeof(decimal));
            foreach (long testID in testIDs)
            {
                DataTable dtTestScoreDt = resultDataFactory.GetTestScoreDataTable(testID);
                if (dtTestScoreDt == null)
                {
                    continue;
                }

                foreach (long examineesId in examinessIdList)
                {
                    //受検者Idとそのデータを整理する
                    foreach (DataRow dr in dtTestScoreDt.Rows)
                    {
                        bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                        if (existsData)
                        {
                            if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))
                            {
                                DataRow dtRow = dt.NewRow();
                                dtRow["id"] = examineesId;
                                // The 得点 cell goes into a decimal column, so a value that does not
                                // convert to decimal makes this assignment throw.
                                dtRow["score"] = dr["得点"];
                                dt.Rows.Add(dtRow);
                            }
                        }
                    }
                }
            }

            var view = new DataView(dt);
            // Example: rows (5,70) from test A and (5,90), (3,90) from test B sort to (3,90),
            // (5,90), (5,70); keeping first occurrences below yields [3,5].
            view.Sort = "score DESC,id ASC";
            var list = new List<long>();
            foreach (DataRowView rowView in view)
            {
                if (!list.Contains(long.Parse(rowView["id"].ToString())))
                {
                    list.Add(long.Parse(rowView["id"].ToString()));
                }
            }

            // Saved in the cache field, so later calls to this overload return this same list.
            ExamexamineeIdList = list;
            return list;
        }
        
        /// <summary>
        /// Lists examinees who attended any of testIDs, each once, without ranking. Order follows
        /// the tests first and the roster second: with tests A then B and roster 1,2,3, where only
        /// 2 attended A and 1 and 2 attended B, the result is [2,1]. Tests without a score table
        /// are skipped, and the result is cached like the ranked overload.
        /// </summary>
        public List<long> GetExamineeIdList_Attending_NoSort(List<long> testIDs, ResultDataFactory resultDataFactory)
        {
            // Returned as stored, whatever testIDs holds, until the field is reset to null.
            if (ExamexamineeIdList_NoSort != null)
            {
                return ExamexamineeIdList_NoSort;
            }

            List<long> examinessIdList = GetExamineeIdList_NoSort(resultDataFactory);//半角数字のIDリスト

            var list = new List<long>();
            foreach (long testID in testIDs)
            {
                DataTable dtTestScoreDt = resultDataFactory.GetTestScoreDataTable(testID);
                if (dtTestScoreDt == null)
                {
                    continue;
                }

                foreach (long examineesId in examinessIdList)
                {
                    //受検者Idとそのデータを整理する
                    foreach (DataRow dr in dtTestScoreDt.Rows)
                    {
                        bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                        if (existsData)
                        {
                            if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))
                            {
                                if (!list.Contains(examineesId))
                                {
                                    list.Add(examineesId);
                                }
                            }
                        }
                    }
                }
            }

            ExamexamineeIdList_NoSort = list;
            return list;
        }

        /// <summary>
        /// Returns, in roster-key order, the IDs with no attended row in the test's score table:
        /// examinees marked absent and those missing from the table both count. There is no null
        /// check, so a score table for testID must exist.
        /// </summary>
        public List<long> GetExamineeIdList_NoAttending(long testID, ResultDataFactory resultDataFactory)
        {
            List<long> examinessIdList = GetExamineeIdList(resultDataFactory);
            var list = new List<long>();
            DataTable dtTestScoreDt = resultDataFactory.GetTestScoreDataTable(testID);
            foreach (long examineesId in examinessIdList)
            {
                // Stays false unless some attended row carries this ID; the inner loop keeps
                // scanning after a match.
                var checker = false;
                //受検者Idとそのデータを整理する
                foreach (DataRow dr in dtTestScoreDt.Rows)
                {
                    bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                    if (existsData)
                    {
                        if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()))
                        {
                            checker = true;
                        }
                    }
                }
                if (!checker)
                {
                    list.Add(examineesId);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns, in roster-key order, each nonzero ID that attended at least one of testIDs, by
        /// merging their score tables into one and scanning it for every roster ID. Returns null
        /// when none of the tests has a score table.
        /// </summary>
        public List<long> GetExamineeTestIdList_Attending(long[] testIDs, ResultDataFactory resultDataFactory)
        {
            List<long> examinessIdList = GetExamineeIdList(resultDataFactory);
            
            //DataViewにできない合わせ方で
            var list = new List<long>();
            DataTable dtDt = null;
            for (int i = 0; i < testIDs.Length; i++)
            {
                // The first available table is copied because Merge writes into dtDt, so merging
                // into the copy leaves the factory's table as it was. If the tables carry a
                // primary key, Merge combines rows with equal keys instead of appending them.
                if (dtDt == null)
                {
                    if (resultDataFactory.GetTestScoreDataTable(testIDs[i]) != null)
                    {
                        dtDt = resultDataFactory.GetTestScoreDataTable(testIDs[i]).Copy();
                    }
                }
                else
                {
                    if (resultDataFactory.GetTestScoreDataTable(testIDs[i]) != null)
                    {
                        dtDt.Merge(resultDataFactory.GetTestScoreDataTable(testIDs[i]));
                    }
                }
            }

            if(dtDt == null)
            {
                return null;
            }

            foreach (long examineesId in examinessIdList)
            {
                //受検者Idとそのデータを整理する
                foreach (DataRow dr in dtDt.Rows)
                {
                    bool existsData = bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());//欠席の人はここでfalseになる
                    if (existsData)
                    {
                        // The Contains check keeps one entry per examinee even when they attended
                        // several tests, and ID 0 is never returned.
                        if (examineesId == long.Parse(dr[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()) 
                            && !list.Contains(examineesId) && examineesId != 0)
                        {
                            list.Add(examineesId);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Ranks every ID from reportItemCreator by score for the test described by dt. For each
        /// examinee it fills a sortTable row with the ID, each roster key value, the score (0 when
        /// absent) and attendance, then sorts that table by score descending, attendance and key
        /// values. Absent examinees stay in the result.
        /// </summary>
        public List<long> GetExamineeIdList(DataTable dt, ResultDataFactory resultDataFactory, ReportItemCreator reportItemCreator)
        {
            //素データdtから受検者の以下のリストを作成する
            //受験者番号、名簿名*N、得点、受験区分
            DataTable sortTable = new DataTable();
            // Columns added without a type hold strings, so key values later sort as text.
            sortTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            foreach(string keyPropertyName in keyPropertyNameList)
            {
                sortTable.Columns.Add(keyPropertyName);
            }
            sortTable.Columns.Add("score", typeof(decimal));
            sortTable.Columns.Add("attendance", typeof(bool));

            // A one-row query table reused for every lookup: its ID and property-name cells are
            // overwritten before each GetExamineePropertyValue call, so it asks for one key of one
            // examinee at a time.
            DataTable sortPropertTable = new DataTable();
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName(), Type.GetType("System.String"));
            DataRow sortPropertyTableDr = sortPropertTable.NewRow();
            sortPropertTable.Rows.Add(sortPropertyTableDr);

            // dt is copied so the ID column can be added and overwritten without changing the
            // caller's table. The column is added here unconditionally, so dt must not already
            // have it, or Add throws DuplicateNameException.
            DataTable dataSloganTable = dt.Copy();
            dataSloganTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());

            // This list drives the loop and is afterwards cleared and refilled with the sorted
            // IDs, so the caller gets back the same list object.
            List<long> examineeIdList = reportItemCreator.GetExamineeIdList();
            foreach (long examineesId in examineeIdList)
            {
                //一時的な抜き出し用table
                DataRow dtRow = sortTable.NewRow();

                //キー値を埋める
                dtRow[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                //キー名を持っているかのtableごとExamineeIdの更新をする
                sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                //キー値をselectionTableから取得して埋める
                for (int i = 0; i < keyPropertyNameList.Count; i++)
                {
                    string keyPropertyName = keyPropertyNameList[i];
                    sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = keyPropertyName;
                    // The property-name cell must be set before each lookup, because the same
                    // query row is reused for every key.
                    string keyValue = reportItemCreator.GetExamineePropertyValue(sortPropertTable);
                    dtRow[keyPropertyName] = keyValue;
                }

                //テーブル1行の中のExamineeIdを更新する
                foreach (DataRow dataSloganTableDr in dataSloganTable.Rows)
                {
                    // Every row of the copy gets the current ID so the attendance and score
                    // lookups below see this examinee.
                    dataSloganTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                }

                bool attendance = reportItemCreator.GetExamineeAttendance_Test(dataSloganTable);

                //得点！
                decimal score = 0;
                // The score is fetched only for attendees; absentees keep 0.
                if (attendance)
                {
                    score = reportItemCreator.GetExamineeScore_Test(dataSloganTable);
                }
                dtRow["score"] = score;
                dtRow["attendance"] = attendance;

                //素データから一行作る終わり
                sortTable.Rows.Add(dtRow);
            }

            //作成した抜き出し素データを並び替えて受検者番号を並び替える
            examineeIdList.Clear();
            // attendance sorts ascending, so false comes first: at a score of 0 an absent examinee
            // is listed before an attendee who scored 0. Key columns are text, so a key "10" sorts
            // before "9".
            string sort = "[score] DESC, [attendance]";
            for (int i = 0; i < keyPropertyNameList.Count; i++)
            {
                string keyPropertyName = keyPropertyNameList[i];
                sort = sort + ", [" + keyPropertyName + "]";
            }
            using (DataView view = new DataView(sortTable, "", sort, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < view.Count; i++)
                {
                    examineeIdList.Add(long.Parse(view[i][ReportItemCreator.GetColumnName_ExamineeId()].ToString()));
                }
            }

            //返す
            return examineeIdList;
        }

        /// <summary>
        /// Like the full ranking overload, but only examinees whose attendance check is true get a
        /// row, so absentees are dropped and the attendance sort term is true for every kept row.
        /// </summary>
        public List<long> GetExamineeIdList_Attending(DataTable dt, ResultDataFactory resultDataFactory, ReportItemCreator reportItemCreator)
        {
            DataTable sortTable = new DataTable();
            sortTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            foreach (string keyPropertyName in keyPropertyNameList)
            {
                sortTable.Columns.Add(keyPropertyName);
            }
            sortTable.Columns.Add("score", typeof(decimal));
            sortTable.Columns.Add("attendance", typeof(bool));

            DataTable sortPropertTable = new DataTable();
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName(), Type.GetType("System.String"));
            DataRow sortPropertyTableDr = sortPropertTable.NewRow();
            sortPropertTable.Rows.Add(sortPropertyTableDr);

            DataTable dataSloganTable = dt.Copy();

            // Adding a column that already exists throws DuplicateNameException, so it is added
            // only when missing.
            if (!dataSloganTable.Columns.Contains(ReportItemCreator.GetColumnName_ExamineeId()))
            {
                dataSloganTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            }

            List<long> examineeIdList = reportItemCreator.GetExamineeIdList();
            foreach (long examineesId in examineeIdList)
            {
                // dt must have at least one row. Only row 0 carries the current ID for the
                // attendance check; the remaining rows get it just before the score lookup.
                dataSloganTable.Rows[0][ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                bool attendance = reportItemCreator.GetExamineeAttendance_Test(dataSloganTable);

                //得点！
                decimal score = 0;
                if (attendance)
                {
                    //一時的な抜き出し用table
                    DataRow dtRow = sortTable.NewRow();

                    //キー値を埋める
                    dtRow[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                    //キー名を持っているかのtableごとExamineeIdの更新をする
                    sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                    //キー値をselectionTableから取得して埋める
                    for (int i = 0; i < keyPropertyNameList.Count; i++)
                    {
                        string keyPropertyName = keyPropertyNameList[i];
                        sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = keyPropertyName;
                        string keyValue = reportItemCreator.GetExamineePropertyValue(sortPropertTable);
                        dtRow[keyPropertyName] = keyValue;
                    }

                    //テーブル1行の中のExamineeIdを更新する
                    foreach (DataRow dataSloganTableDr in dataSloganTable.Rows)
                    {
                        dataSloganTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                    }

                    score = reportItemCreator.GetExamineeScore_Test(dataSloganTable);
                    dtRow["score"] = score;
                    dtRow["attendance"] = attendance;

                    //素データから一行作る終わり
                    sortTable.Rows.Add(dtRow);
                }
            }

            //作成した抜き出し素データを並び替えて受検者番号を並び替える
            examineeIdList.Clear();
            string sort = "[score] DESC, [attendance]";
            for (int i = 0; i < keyPropertyNameList.Count; i++)
            {
                string keyPropertyName = keyPropertyNameList[i];
                sort = sort + ", [" + keyPropertyName + "]";
            }
            using (DataView view = new DataView(sortTable, "", sort, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < view.Count; i++)
                {
                    examineeIdList.Add(long.Parse(view[i][ReportItemCreator.GetColumnName_ExamineeId()].ToString()));
                }
            }

            //返す
            return examineeIdList;
        }

        /// <summary>
        /// Ranks attendees by score, then by the value of the single property propertyName instead
        /// of the roster keys. propertyName must differ from every roster key name and from "score"
        /// and "attendance", since adding a second column of that name throws.
        /// </summary>
        public List<long> GetExamineeIdList_AttendingScoreAndExamineePropertyValue(DataTable dt, ResultDataFactory resultDataFactory, ReportItemCreator reportItemCreator, string propertyName)
        {
            DataTable sortTable = new DataTable();
            sortTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            foreach (string keyPropertyName in keyPropertyNameList)
            {
                sortTable.Columns.Add(keyPropertyName);
            }
            sortTable.Columns.Add(propertyName, typeof(string));
            sortTable.Columns.Add("score", typeof(decimal));
            sortTable.Columns.Add("attendance", typeof(bool));

            DataTable sortPropertTable = new DataTable();
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName(), Type.GetType("System.String"));
            DataRow sortPropertyTableDr = sortPropertTable.NewRow();
            sortPropertTable.Rows.Add(sortPropertyTableDr);

            DataTable dataSloganTable = dt.Copy();
            // Both columns are added unconditionally, so dt must not already contain the
            // ExamineeId column or the column named by GetNamelistPropertyName.
            dataSloganTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            dataSloganTable.Columns.Add(reportItemCreator.GetNamelistPropertyName(dataSloganTable));

            List<long> examineeIdList = reportItemCreator.GetExamineeIdList();
            foreach (long examineesId in examineeIdList)
            {
                dataSloganTable.Rows[0][ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                bool attendance = reportItemCreator.GetExamineeAttendance_Test(dataSloganTable);

                //得点！
                decimal score = 0;
                if (attendance)
                {
                    //一時的な抜き出し用table
                    DataRow dtRow = sortTable.NewRow();

                    //キー値を埋める
                    dtRow[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                    //キー名を持っているかのtableにExamineeIdの更新をする
                    sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                    //キー名を持っているかのtableにキー名を指定する
                    sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = propertyName;
                    //キー値を取得して入力する
                    string value = reportItemCreator.GetExamineePropertyValue(sortPropertTable);
                    // Only the propertyName value is looked up for this row; it is the last sort
                    // term below.
                    dtRow[propertyName] = value;

                    //テーブル1行の中のExamineeIdを更新する
                    foreach (DataRow dataSloganTableDr in dataSloganTable.Rows)
                    {
                        dataSloganTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                    }

                    score = reportItemCreator.GetExamineeScore_Test(dataSloganTable);
                    dtRow["score"] = score;
                    dtRow["attendance"] = attendance;

                    //素データから一行作る終わり
                    sortTable.Rows.Add(dtRow);
                }
            }

            //作成した抜き出し素データを並び替えて受検者番号を並び替える
            examineeIdList.Clear();
            string sort = "[score] DESC, [attendance]";
            // Example with three attendees: scores 80, 80 and 70 with property values "B", "A" and
            // "A" come out as (80,A), (80,B), (70,A).
            sort = sort + ", [" + propertyName + "]";
            using (DataView view = new DataView(sortTable, "", sort, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < view.Count; i++)
                {
                    examineeIdList.Add(long.Parse(view[i][ReportItemCreator.GetColumnName_ExamineeId()].ToString()));
                }
            }

            //返す
            return examineeIdList;
        }

        //指定された属性値の受験者IDリストを返す
        public List<long> GetExamineeIdList_Property(ResultDataFactory resultDataFactory, string propertyName, string propertyValue)
        {
            // Returns roster IDs whose propertyName column text equals propertyValue, in
            // roster-key order. No score table is involved, so absentees are included.
            List<long> examinessIdList = new List<long>();
            DataTable dt = resultDataFactory.GetExamineeDt();//名簿

            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key

            string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
            string sort = "";
            foreach (string keyPropertyName in keyPropertyNameList)//名簿Key数分
            {
                if (sort.Length > 0)
                {
                    sort += ",";
                }
                sort += "[" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyName) + "]";
            }
            //単一引用符を含む場合はエスケープしないとnullが返ますエラーになる
            string propertyValueEsc = propertyValue.Replace("'", "''");
            // The view only sorts; matching happens row by row below, so the result keeps
            // roster-key order, and no match gives an empty list.
            using (var view = new DataView(dt, "", sort, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowView in view)
                {
                    if (rowView[columnName.Replace("'", "''")].ToString() == propertyValueEsc)
                    {
                        examinessIdList.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                    }
                }
            }

            return examinessIdList;
        }

        //ICollection<ExamineeScoreData>を受け取り、
        //それに含まれる受検者属性値と、取り出したい受検者属性の属性値を受け取る
        //その受検者属性値を持っているIDを返す
        public List<long> GetExamineeIdList_Attending_Property(ResultDataFactory resultDataFactory, long testID, string propertyName, string propertyValue)
        {
            // Returns IDs from the test's score table whose propertyName column equals
            // propertyValue and that attended, sorted by roster keys. Returns null when the test
            // has no score table and an empty list when nothing matches.
            var list = new List<long>();
            var scoreEntityCol = resultDataFactory.GetTestScoreDataTable(testID);

            if (scoreEntityCol == null)
            {
                return null;
            }

            string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);//クラス

            var filteredCol = from r in scoreEntityCol.AsEnumerable()
                              where ((r[columnName].ToString() == propertyValue)
                              && (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString())))
                              select r;
            // CopyToDataTable throws on an empty sequence, so the count is checked first; the
            // query is deferred and runs again for the copy.
            if (filteredCol.Count() > 0)
            {
                //filteredColで受け取ったDataRowのCol群をkeyListで指定した順でソートしたDataTable作る
                DataTable filteredDt = filteredCol.CopyToDataTable();
                List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key
                string sort = "";
                foreach (string keyPropertyName in keyPropertyNameList)//名簿Key数分
                {
                    if (sort.Length > 0)
                    {
                        sort += ",";
                    }
                    sort += "[" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyName) + "]";
                }

                // The score table must carry the roster key columns and the display ID column,
                // since the copied rows are sorted and read by those names.
                using (var view = new DataView(filteredDt, "", sort, DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowView in view)
                    {
                        list.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                    }
                }
                return list;
            }
            else
            {
                return list;
            }

        }

        //指定された属性値の受験者IDリストを返す
        public List<long> GetExamineeIdList_YearClass(ResultDataFactory resultDataFactory, string yearValue, string classValue)
        {
            // Returns roster IDs whose year and class columns equal yearValue and classValue, in
            // roster-key order, without checking attendance. It works only when the roster keys
            // are exactly three, named 年 or 学年, 組 or クラス, and 番号 or 学籍番号, in that order; any other
            // key set gives an empty list.
            var list = new List<long>();
            DataTable dt = resultDataFactory.GetExamineeDt();//名簿
            List<string> pNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key

            //並び替え
            if (pNameList.Count == 3)//Keyは年、組、番
            {
                if (pNameList[0] == "年" || pNameList[0] == "学年")
                {
                    if (pNameList[1] == "組" || pNameList[1] == "クラス")
                    {
                        if (pNameList[2] == "番号" || pNameList[2] == "学籍番号")
                        {
                            DataTable filteredDt = null;
                            var filteredCol = dt.AsEnumerable().Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[0])].ToString() == yearValue).Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[1])].ToString() == classValue);

                            // Any() guards CopyToDataTable, which throws when no row matches.
                            if (filteredCol != null && filteredCol.Any())
                            {
                                //filteredColで受け取ったDataRowのCol群をkeyListで指定した順でソートしたDataTable作る
                                filteredDt = filteredCol.CopyToDataTable();
                                List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key
                                string sort = "";
                                foreach (string keyPropertyName in keyPropertyNameList)//名簿Key数分
                                {
                                    if (sort.Length > 0)
                                    {
                                        sort += ",";
                                    }
                                    // keyPropertyNameList holds the same names as pNameList, so
                                    // rows sort by the year, class and number columns.
                                    sort += "[" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyName) + "]";
                                }

                                using (var view = new DataView(filteredDt, "", sort, DataViewRowState.CurrentRows))
                                {
                                    foreach (DataRowView rowView in view)
                                    {
                                        list.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }

        //ICollection<ExamineeScoreData>を受け取り、
        //それに含まれる受検者属性値と、取り出したい受検者属性の属性値を受け取る
        //その受検者属性値を持っているIDを返す
        public List<long> GetExamineeIdList_Attending_YearClass(ResultDataFactory resultDataFactory, long testID, string YearValue, string ClassValue)
        {
            // Applies the same year-and-class filter to the test's score table, keeping attended
            // rows only. Unlike the roster version it returns null, not an empty list, when the
            // key names do not fit the three-key pattern or the test has no score table; an empty
            // list means no attended row matched.
            var list = new List<long>();

            List<string> pNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key

            //並び替え
            if (pNameList.Count == 3)//Keyは年、組、番
            {
                if (pNameList[0] == "年" || pNameList[0] == "学年") 
                {
                    if (pNameList[1] == "組" || pNameList[1] == "クラス")
                    {
                        if (pNameList[2] == "番号" || pNameList[2] == "学籍番号")
                        {
                            var scoreEntityCol = resultDataFactory.GetTestScoreDataTable(testID);
                            if (scoreEntityCol == null)
                            {
                                return null;
                            }
                            var filteredCol = scoreEntityCol.AsEnumerable().Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[0])].ToString() == YearValue).Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[1])].ToString() == ClassValue).Where(r => bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()));
                            if (filteredCol.Count() > 0)
                            {
                                //filteredColで受け取ったDataRowのCol群をkeyListで指定した順でソートしたDataTable作る
                                DataTable filteredDt = filteredCol.CopyToDataTable();
                                List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key
                                string sort = "";
                                foreach (string keyPropertyName in keyPropertyNameList)//名簿Key数分
                                {
                                    if (sort.Length > 0)
                                    {
                                        sort += ",";
                                    }
                                    sort += "[" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyName) + "]";
                                }

                                using (var view = new DataView(filteredDt, "", sort, DataViewRowState.CurrentRows))
                                {
                                    foreach (DataRowView rowView in view)
                                    {
                                        list.Add(long.Parse(rowView[Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString()));
                                    }
                                }
                                return list;
                            }
                            else
                            {
                                return list;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public List<long> GetExamineeIdList_Attending_OrderByScore_YearClass(ResultDataFactory resultDataFactory, long testID, string YearValue, string ClassValue)
        {
            // Returns attended IDs of the given year and class from the test's score table,
            // highest 得点 first. OrderByDescending is stable, so equal scores keep score-table row
            // order. Null comes back for an unmatched key pattern or a missing table.
            var list = new List<long>();

            List<string> pNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();//名簿Key

            //並び替え
            if (pNameList.Count == 3)//Keyは年、組、番
            {
                if (pNameList[0] == "年" || pNameList[0] == "学年")
                {
                    if (pNameList[1] == "組" || pNameList[1] == "クラス")
                    {
                        if (pNameList[2] == "番号" || pNameList[2] == "学籍番号")
                        {
                            var scoreEntityCol = resultDataFactory.GetTestScoreDataTable(testID);
                            if (scoreEntityCol == null)
                            {
                                return null;
                            }
                            // Field<decimal> and Field<long> unbox the cells, so the 得点 column
                            // must hold decimal values without DBNull and the ID column must be
                            // typed long; otherwise enumeration throws InvalidCastException.
                            var sortedCol = scoreEntityCol.AsEnumerable().Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[0])].ToString() == YearValue).Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[1])].ToString() == ClassValue).Where(r => bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString())).OrderByDescending(r => r.Field<decimal>("得点")).Select(r => r.Field<long>(Definition.NamelistEntity.GetColumnName_displayDt_Id()));

                            // Count() runs the deferred query once and ToList runs it again.
                            if (sortedCol.Count() > 0)
                            {
                                return sortedCol.ToList<long>();
                            }
                            else
                            {
                                return list;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 指定した受験者データから指定した属性とその属性値でフィルタをかける
        /// つづき 得点順に並び替え
        /// </summary>
        public List<long> GetExamineeIdList_Attending_OrderByScore_Property(DataTable dt, ResultDataFactory resultDataFactory, ReportItemCreator reportItemCreator, string propertyName, string propertyValue)
        {
            //素データdtから受検者の以下のリストを作成する
            //受験者番号、名簿名*N、得点、受験区分
            DataTable sortTable = new DataTable();
            // Ranks the examinees from reportItemCreator who attended and whose property value,
            // read through dt, equals propertyValue, sorting by score descending and then roster
            // keys. Examinees failing either check are left out.
            sortTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            List<string> keyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            foreach (string keyPropertyName in keyPropertyNameList)
            {
                sortTable.Columns.Add(keyPropertyName);
            }
            sortTable.Columns.Add("score", typeof(decimal));
            sortTable.Columns.Add("attendance", typeof(bool));

            DataTable sortPropertTable = new DataTable();
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            sortPropertTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName(), Type.GetType("System.String"));
            DataRow sortPropertyTableDr = sortPropertTable.NewRow();
            sortPropertTable.Rows.Add(sortPropertyTableDr);

            DataTable dataSloganTable = dt.Copy();

            if (!dataSloganTable.Columns.Contains(ReportItemCreator.GetColumnName_ExamineeId()))
            {
                dataSloganTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
            }

            // The property-name column is added only when missing, as adding an existing one
            // throws.
            if (!dataSloganTable.Columns.Contains(ReportItemCreator.GetColumnName_ExamineePropertyName()))
            {
                dataSloganTable.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
            }

            List<long> examineeIdList = reportItemCreator.GetExamineeIdList();
            foreach (long examineesId in examineeIdList)
            {
                //受検者データからexamineeIdをキーに該当する得点を抜き出して、一時的な抜き出し用tableを作成する
                //受検者属性部分はtableから取得して使用する

                dataSloganTable.Rows[0][ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                bool attendance = reportItemCreator.GetExamineeAttendance_Test(dataSloganTable);
                // The value is looked up by passing dataSloganTable itself, whose row 0 now holds
                // the current ID, and is compared with propertyValue as an exact string.
                string pValue = reportItemCreator.GetExamineePropertyValue(dataSloganTable);//受検者属性値（クラス）を取得

                decimal score = 0;
                if (attendance && pValue == propertyValue)
                {
                    //一時的な抜き出し用table
                    DataRow dtRow = sortTable.NewRow();

                    //キー値を埋める
                    dtRow[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                    //キー名を持っているかのtableにExamineeIdの更新をする
                    sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;

                    //キー値をselectionTableから取得して埋める
                    for (int i = 0; i < keyPropertyNameList.Count; i++)
                    {
                        string keyPropertyName = keyPropertyNameList[i];
                        sortPropertyTableDr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = keyPropertyName;
                        string keyValue = reportItemCreator.GetExamineePropertyValue(sortPropertTable);
                        dtRow[keyPropertyName] = keyValue;
                    }

                    //テーブル1行の中のExamineeIdを更新する
                    foreach (DataRow dataSloganTableDr in dataSloganTable.Rows)
                    {
                        dataSloganTableDr[ReportItemCreator.GetColumnName_ExamineeId()] = examineesId;
                    }

                    score = reportItemCreator.GetExamineeScore_Test(dataSloganTable);
                    dtRow["score"] = score;
                    dtRow["attendance"] = attendance;

                    //素データから一行作る終わり
                    sortTable.Rows.Add(dtRow);
                }
            }

            //作成した抜き出し素データを並び替えて受検者番号を並び替える
            examineeIdList.Clear();
            // As in the other ranking methods, key values sort as text after score; the attendance
            // term is true for every kept row.
            string sort = "[score] DESC, [attendance]";
            for (int i = 0; i < keyPropertyNameList.Count; i++)
            {
                string keyPropertyName = keyPropertyNameList[i];
                sort = sort + ", [" + keyPropertyName + "]";
            }
            using (DataView view = new DataView(sortTable, "", sort, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < view.Count; i++)
                {
                    examineeIdList.Add(long.Parse(view[i][ReportItemCreator.GetColumnName_ExamineeId()].ToString()));
                }
            }

            //返す
            return examineeIdList;
        }

    }
}
