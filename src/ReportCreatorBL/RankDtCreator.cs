/*
 * Builds rank tables. Each CreateRankDt overload and CreateRankDt_YearClass copy the examinees,
 * optionally narrowed by a row filter, into a rank table with an empty string 順位 column. They then
 * build a scratch score table of the same examinees, sum each examinee's scores into it and pass
 * both tables to setRank. Totals come from per-test score tables (setTestScore) or from
 * per-category tables whose columns are category items (setCategoryScore), found in scoreDataset
 * by names that ResultDatasetCreator builds. Only examinees whose score rows carry the exists-data
 * flag get a rank, and everyone else keeps an empty rank. RankDtNameCreator supplies each
 * TableName, and the same-folder variant only merges several examinee tables into an unranked rank
 * table.
 */
using Definition;
using System.Collections.Generic;
using System.Data;

namespace ReportCreatorBL
{
    /// <summary>
    /// 順位DataTableを作成をするクラス
    /// </summary>
    class RankDtCreator
    {
        /// <summary>
        /// 得点を表す列の名前
        /// </summary>
        private const string scoreColumnName = "得点";

        // 順位を表す列の名前
        private const string rankColumnName = "順位";

        /// <summary>
        /// 受験者データセット、テストID一覧、テスト得点データセットを基に、順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testIdList">テストID一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
            DataTable examineeDt
            , List<long> testIdList, DataSet scoreDataset)
        {
            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, "");
            // The name is the test IDs joined by commas: tests 10 and 20 give "10,20", and an
            // empty list gives an empty name.
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testIdList);

            // Declared before the try so the finally block can see it; it stays null if
            // createTempScoreDt throws before assigning it.
            DataTable tempScoreDt = null;
            // setTestScore writes both the 得点 total and the exists-data flag for every row, and
            // setRank filters and sorts on those two columns.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, "");

                // 一時得点DataTableにテストごとの得点の総計を設定する
                setTestScore(ref tempScoreDt, testIdList, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // Examinees that setRank did not rank still appear here with the empty 順位 set by
            // createEmptyRankDt.
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID一覧、テスト得点データセット、異なる学年かつ異なるクラスの受験者を基に、順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testIdList">テストID一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <param name="pNameList">生徒情報、担任名の一覧</param>
        /// <param name="YearValue">学年</param>
        /// <param name="ClassValue">クラス</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt_YearClass(
            DataTable examineeDt
            , List<long> testIdList, DataSet scoreDataset, List<string> pNameList, string YearValue, string ClassValue)
        {
            // Narrows both tables to one year and class. The columns are the first two entries of
            // pNameList with "p" appended, so the list needs at least two entries: entries G and K
            // with values 1 and 2 give "Gp = '1' AND Kp = '2'".
            string rowFilter = pNameList[0] + "p = '" + YearValue + "' AND " + pNameList[1] + "p = '" + ClassValue + "'"; 
            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // Year and class follow the comma-joined test IDs, e.g. tests 10 and 20 with year 1
            // and class 2 give "10,20,1Year2Class".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName_YearClass(testIdList, pNameList, YearValue, ClassValue);


            DataTable tempScoreDt = null;
            // The same rowFilter goes to the rank table and the scratch table, so both hold the
            // same examinees and setRank can match them by ID.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableにテストごとの得点の総計を設定する
                setTestScore(ref tempScoreDt, testIdList, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // Ranks count only the examinees in this year and class, so the top scorer of that
            // class gets 1.
            return rankDt;
        }

        /// <summary>
        /// 受験者属性の値が、指定された文字列と同じ受験者データセット、テストID一覧、テスト得点データセットを基に、順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testIdList">テストID一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <param name="examineePropertyName">受験者属性の列名</param>
        /// <param name="examineePropertyValue">受験者属性の値を表す文字列</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
                    DataTable examineeDt
            , List<long> testIdList, DataSet scoreDataset,
            string examineePropertyName, string examineePropertyValue)
        {
            // 順位を求めるために一時的に使用する得点DataTableを作成
            // 得点DataTableに含める行を限定するためにrowFilter変数に値を設定
            string rowFilter = "[" + ExamineeDtCreator.GetPropertyColumnName(examineePropertyName)
                + "] = '" + examineePropertyValue + "'";

            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // The property pair follows the test IDs, e.g. tests 10 and 20 with property P and
            // value v give "10,20,P = v".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testIdList, examineePropertyName, examineePropertyValue);

            // The property filter is used for both tables, so ranking happens only among examinees
            // sharing that property value.
            DataTable tempScoreDt = null;
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableにテストごとの得点の総計を設定する
                setTestScore(ref tempScoreDt, testIdList, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // The rank table holds only the filtered examinees, with unranked ones left at "".
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID、カテゴリ名、カテゴリ項目名一覧、テスト得点データセットを基に、順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testID">テストID</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">カテゴリ項目名一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
            DataTable examineeDt
            , long testID, string categoryName, List<string> categoryItemNameList, DataSet scoreDataset)
        {
            // 順位を求めるために一時的に使用する得点DataTableを作成
            // 得点DataTableに含める行を限定するためにrowFilter変数に値を設定
            string rowFilter = "";

            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // Each category item adds one pair after the single ID, e.g. test 5, category C and
            // items a and b give "5,C = a,C = b".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList);

            List<long> testIdList = new List<long>();
            testIdList.Add(testID);

            DataTable tempScoreDt = null;
            // Here the total for each examinee is the sum of the named item columns in this test's
            // category table, not the whole test score.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableに指定テストにおいて、指定カテゴリのカテゴリ項目が表す問題を設問にもつ設問の得点の総計を設定
                setCategoryScore(ref tempScoreDt, categoryName, categoryItemNameList, testID, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // The row filter is empty, so every current row of examineeDt is ranked against all
            // the others.
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID一覧、カテゴリ名、カテゴリ項目名一覧、テスト得点データセットを基に、順位DataTableを作成する処理
        /// （複数テストの場合）
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testIDs">テストID一覧</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">カテゴリ項目名一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
            DataTable examineeDt
            , List<long> testIDs, string categoryName, List<string> categoryItemNameList, DataSet scoreDataset)
        {
            // 順位を求めるために一時的に使用する得点DataTableを作成
            // 得点DataTableに含める行を限定するためにrowFilter変数に値を設定
            string rowFilter = "";

            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // Every test ID comes first, then the item pairs, e.g. tests 5 and 6 with category C
            // and item a give "5,6,C = a".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testIDs, categoryName, categoryItemNameList);

            List<long> testIdList = new List<long>();
            foreach (long _testID in  testIDs)
            {
                testIdList.Add(_testID);
            }


            DataTable tempScoreDt = null;
            // The list overload of setCategoryScore adds each item's value from every listed
            // test's category table, so the total spans all the tests.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableに指定テストにおいて、指定カテゴリのカテゴリ項目が表す問題を設問にもつ設問の得点の総計を設定
                setCategoryScore(ref tempScoreDt, categoryName, categoryItemNameList, testIDs, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // As in the single-test version, examinees without any flagged score row keep an empty
            // rank.
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID、カテゴリ名、カテゴリ項目名一覧、テスト得点データセット、受験者属性の値を基に、順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testID">テストID</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">カテゴリ項目名一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <param name="examineePropertyName">受験者属性の列名</param>
        /// <param name="examineePropertyValue">受験者属性の値を表す文字列</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
            DataTable examineeDt
            , long testID, string categoryName, List<string> categoryItemNameList, DataSet scoreDataset,
            string examineePropertyName, string examineePropertyValue)
        {
            // 順位を求めるために一時的に使用する得点DataTableを作成
            // 得点DataTableに含める行を限定するためにrowFilter変数に値を設定
            string rowFilter = "[" + ExamineeDtCreator.GetPropertyColumnName(examineePropertyName)
                + "] = '" + examineePropertyValue + "'";

            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // The property pair comes after the category pairs, e.g. "5,C = a,P = v".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList, examineePropertyName, examineePropertyValue);

            List<long> testIdList = new List<long>();
            testIdList.Add(testID);

            DataTable tempScoreDt = null;
            // This overload combines the property filter with a single-test category total.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableに指定テストにおいて、指定カテゴリのカテゴリ項目が表す問題を設問にもつ設問の得点の総計を設定
                setCategoryScore(ref tempScoreDt, categoryName, categoryItemNameList, testID, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // The rank is relative to the examinees who share the property value.
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID一覧、カテゴリ名、カテゴリ項目名一覧、テスト得点データセット、受験者属性の値を基に、順位DataTableを作成する処理
        /// （複数テストの場合）
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="testIDs">テストID一覧</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">カテゴリ項目名一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <param name="examineePropertyName">受験者属性の列名</param>
        /// <param name="examineePropertyValue">受験者属性の値を表す文字列</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt(
            DataTable examineeDt
            , List<long> testIDs, string categoryName, List<string> categoryItemNameList, DataSet scoreDataset,
            string examineePropertyName, string examineePropertyValue)
        {
            // 順位を求めるために一時的に使用する得点DataTableを作成
            // 得点DataTableに含める行を限定するためにrowFilter変数に値を設定
            string rowFilter = "[" + ExamineeDtCreator.GetPropertyColumnName(examineePropertyName)
                + "] = '" + examineePropertyValue + "'";

            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt(examineeDt, rowFilter);
            // e.g. tests 5 and 6, category C, item a and property P = v give "5,6,C = a,P = v".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName(testIDs, categoryName, categoryItemNameList, examineePropertyName, examineePropertyValue);

            List<long> testIdList = new List<long>();
            foreach (long _testID in testIDs)
            {
                testIdList.Add(_testID);
            }


            DataTable tempScoreDt = null;
            // This overload combines the property filter with a category total summed across all
            // listed tests.
            try
            {
                // 一時得点DataTableを作成する
                tempScoreDt = createTempScoreDt(examineeDt, rowFilter);

                // 一時得点DataTableに指定テストにおいて、指定カテゴリのカテゴリ項目が表す問題を設問にもつ設問の得点の総計を設定
                setCategoryScore(ref tempScoreDt, categoryName, categoryItemNameList, testIDs, scoreDataset);
            }
            finally
            {
                if (tempScoreDt != null) tempScoreDt.Dispose();
            }

            // 順位の設定
            setRank(tempScoreDt, ref rankDt);
            // Unranked examinees in the filtered group keep "".
            return rankDt;
        }

        /// <summary>
        /// 受験者データセット、テストID一覧の一覧を基に、行が空の順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDs">受験者データセット</param>
        /// <param name="testIdListList">テストID一覧の一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        /// <returns cref="string">順位DataTable</returns>
        public DataTable CreateRankDt_SameFolder_SameTestName(
              DataSet examineeDs
            , List<List<long>> testIdListList, DataSet scoreDataset)
        {
            // 新たな順位DataTableを作成
            DataTable rankDt = createEmptyRankDt_SameFolder_SameTestName(examineeDs, "");
            // Only the merged columns and rows are built here; no score is summed and no rank is
            // set, so every 順位 cell stays "".
            rankDt.TableName = new RankDtNameCreator().CreateRankDtName_SameFolder_SameTestName(testIdListList);

            return rankDt;
        }

        /// <summary>
        /// 一時得点DataTableを基に、順位DataTableに順位を設定する処理
        /// </summary>
        /// <param name="tempScoreDt">一時得点DataTable</param>
        /// <param name="rankDt">順位DataTable</param>
        private void setRank(DataTable tempScoreDt, ref DataTable rankDt)
        {
            // カテゴリ得点DataView
            using (DataView boundDataView =
                new DataView(
                    tempScoreDt 
                    , "["+ResultDatasetCreator.GetColumnName_ExistsExamineeData()+"] = '" + true.ToString() + "'"
                    , scoreColumnName + " DESC" 
                    , DataViewRowState.CurrentRows))
            {
                // 降順に得点を並び替える
                // 得点の高い方から 順位を設定
                decimal oldScore;
                // The view above keeps only rows whose exists-data flag is True and sorts them by
                // 得点 descending. oldScore is seeded with the top score so that the first row never
                // counts as a change and keeps rank 1.
                oldScore = 0;
                // With an empty view, because no examinee has data, oldScore stays 0 and the loop
                // below does nothing.
                if (boundDataView.Count > 0)
                {
                    // A score that cannot be parsed, such as DBNull rendered as an empty string,
                    // is read as 0.
                    decimal.TryParse(
                      boundDataView[0][scoreColumnName].ToString()
                        , out oldScore);
                }

                // Tied scores share a rank, and the next distinct score jumps to its 1-based
                // position: scores 90, 90 and 80 give ranks 1, 1 and 3.
                int rank = 1;

                // The view is in descending score order, so index plus one is the position among
                // flagged examinees only.
                for (int _boundDataView = 0; _boundDataView < boundDataView.Count; _boundDataView++)
                {
                    // 得点を表す列の値
                    decimal thisScore;
                    thisScore = 0;
                    // A failed parse leaves thisScore at 0, so it ranks with any genuine zero
                    // score.
                    decimal.TryParse(
                      boundDataView[_boundDataView][scoreColumnName].ToString()
                        , out thisScore);

                    // 現在の得点が前の得点と異なる場合
                    if(thisScore != oldScore)
                    {
                        // 順位の値に順位カウントの値をセットする
                        // 前の得点を表す列の値に現在の得点を表す列の値をセット
                        rank = _boundDataView + 1;
                        // Storing the new score keeps later equal scores on this rank. In the 90,
                        // 90, 80 example, index 2 sees 80 differ from 90 and sets rank 3.
                        oldScore = thisScore;
                    }

                    
                    // 得点DataView内の現在行の受験者IDと一致する
                    // 受験者ID列の値が同じ、
                    // 順位DataTable 内の行の受験者ID
                    DataRow[] rankDtRows =
                        rankDt.Select(
                            NamelistEntity.GetColumnName_displayDt_Id() + " = "
                            + long.Parse(boundDataView[_boundDataView][NamelistEntity.GetColumnName_displayDt_Id()].ToString()).ToString());
                    // The ID is parsed and reformatted as a long so the Select filter compares
                    // numbers. When zero rows or more than one row match, that examinee's rank is
                    // left as it was.
                    if (rankDtRows.Length == 1)
                    {
                        // 現在の得点DataView行の順位列の値に 順位カウントの値をセットする
                        rankDtRows[0][rankColumnName] = rank;
                    }
                }
            }
        }

        /// <summary>
        /// 行が空の順位DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="rowFilter">受験者を絞り込む条件</param>
        /// <returns cref="string">順位DataTable</returns>
        private DataTable createEmptyRankDt(
            DataTable examineeDt, string rowFilter)
        {
            // 受験者DataTableを複製する
            DataTable examineeDtClone = examineeDt.Clone();
            // Clone copies only the schema, so rows are added below. 順位 is a string column so
            // unranked rows can hold "".
            examineeDtClone.Columns.Add(rankColumnName, typeof(string));

            // An empty rowFilter passes every row, and CurrentRows leaves out deleted rows.
            using (DataView dataView = new DataView(examineeDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                // Each imported row becomes the last row of the clone, which is why index
                // Rows.Count - 1 addresses it when 順位 is cleared to "".
                for (int _dataView = 0; _dataView < dataView.Count; _dataView++)
                {
                    // 受験者DataTable の行を
                    // クローンした受験者DataTable に取り込む
                    examineeDtClone.ImportRow(dataView[_dataView].Row);

                    // 順位を表す列の値に空文字を設定
                    examineeDtClone.Rows[examineeDtClone.Rows.Count - 1][rankColumnName] = "";
                }
            }

            // The returned table has the examinee columns plus 順位, one row per filtered examinee
            // in view order.
            return examineeDtClone;
        }

        /// <summary>
        /// 行が空の順位DataTableを作成する処理（フォルダが同じでテスト名が同じのものを合算して表示させる場合に使用）
        /// </summary>
        /// <param name="examineeDs">受験者データセット</param>
        /// <param name="rowFilter">受験者を絞り込む条件</param>
        /// <returns cref="string">順位DataTable</returns>
        private DataTable createEmptyRankDt_SameFolder_SameTestName(
            DataSet examineeDs, string rowFilter)
        {
            // The first table's schema is cloned with its column types. Columns that appear only
            // in later tables are added by name alone, so they get the default string type.
            DataTable combinedExamineeDt = null;
            // examineeDs must hold at least one table, because the column additions after this
            // loop use the merged table.
            foreach(DataTable _examineeDt in examineeDs.Tables)
            {
                if(combinedExamineeDt == null)
                {
                    combinedExamineeDt = _examineeDt.Clone();
                }
                else
                {
                    foreach(DataColumn _col in _examineeDt.Columns)
                    {
                        if (!combinedExamineeDt.Columns.Contains(_col.ColumnName))
                        {
                            combinedExamineeDt.Columns.Add(_col.ColumnName);
                        }
                    }
                }
            }

            // Both extra columns are added after the merge, so they sit after every examinee
            // column.
            combinedExamineeDt.Columns.Add(rankColumnName, typeof(string));
            // テストIDを格納する為の列を追加
            combinedExamineeDt.Columns.Add("DataunitID", typeof(long));

            // The second pass copies the rows of every table into the merged schema.
            foreach (DataTable _examineeDt in examineeDs.Tables)
            {
                using (DataView dataView = new DataView(_examineeDt, rowFilter, null, DataViewRowState.CurrentRows))
                {
                    for (int _dataView = 0; _dataView < dataView.Count; _dataView++)
                    {
                        // NewRow starts every column as DBNull or its default until it is assigned
                        // below.
                        DataRow newRow = combinedExamineeDt.NewRow();
                        // Only this table's own columns are copied, so columns that exist only in
                        // other tables stay empty for this row.
                        foreach (DataColumn _col in _examineeDt.Columns)
                        {
                            // 受験者DataTable の受験者属性列の値を
                            // クローンした受験者DataTable に代入する
                            newRow[_col.ColumnName] = dataView[_dataView][_col.ColumnName];

                        }
                        // The source table's name is parsed as a long, so every table in
                        // examineeDs must be named with a numeric ID or long.Parse throws
                        // FormatException.
                        newRow["DataunitID"] = long.Parse(_examineeDt.TableName);
                        // 順位を表す列の値に空文字を設定
                        newRow[rankColumnName] = "";

                        // クローンした受験者DataTable に行を追加
                        combinedExamineeDt.Rows.Add(newRow);
                    }
                }
            }

            // Rows appear grouped by source table in DataSet order.
            return combinedExamineeDt;
        }

        /// <summary>
        /// 指定条件で絞り込んだ一時得点DataTableを作成する処理
        /// </summary>
        /// <param name="examineeDt">受験者DataTable</param>
        /// <param name="rowFilter">受験者を絞り込む条件</param>
        /// <returns>一時得点DataTable</returns>
        private DataTable createTempScoreDt(DataTable examineeDt, string rowFilter)
        {
            // 受験者DataTableを複製する
            DataTable examineeDtClone = examineeDt.Clone();
            // 得点 is decimal and starts as DBNull on every imported row. The summing methods read
            // it with TryParse, so the first addition starts from 0.
            examineeDtClone.Columns.Add(scoreColumnName, typeof(decimal));
            // This flag column carries the name ResultDatasetCreator gives the score tables' flag,
            // and setRank filters on it.
            examineeDtClone.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));

            // Uses the same rowFilter as the rank table so both tables list the same examinees.
            using (DataView dataView = new DataView(examineeDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                for (int _dataView = 0; _dataView < dataView.Count; _dataView++)
                {
                    // 受験者DataTable の行を
                    // クローンした受験者DataTable に取り込む
                    examineeDtClone.ImportRow(dataView[_dataView].Row);
                }
            }

            // Scores and flags are still empty here; the caller fills them right after.
            return examineeDtClone;
        }

        /// <summary>
        /// 指定DataTableに指定テスト得点データセットのすべてのテストの得点を設定する処理
        /// </summary>
        /// <param name="tempScoreDt">得点DataTable</param>
        /// <param name="testIdList">テストID一覧</param>
        /// <param name="scoreDataset">テスト得点データセット</param>
        private void setTestScore(ref DataTable tempScoreDt
            , List<long> testIdList, DataSet scoreDataset)
        {
            // For each examinee, the 得点 values of every listed test are added together, e.g. 40 in
            // test 10 and 35 in test 20 give 75. The ID column must parse as a long, and the flag
            // is written once after all tests are checked.
            foreach (DataRow tempScoreDtRow in tempScoreDt.Rows)
            {
                // 一時得点DataTable 対象行の受験者IDを取得
                long examineeId
                    = long.Parse(tempScoreDtRow[
                        NamelistEntity.GetColumnName_displayDt_Id()].ToString());

                // 受験者データが1レコードでもある場合はtrue
                bool existExamineeData = false;

                // テストIDを基に テスト得点データセットからテスト得点列を取得していく
                for (int _testIdList = 0; _testIdList < testIdList.Count; _testIdList++)
                {
                    // DataTable名にテストIDを含む テスト得点DataTable名
                    string testScoreDtName
                        = ResultDatasetCreator.CreateTestScoreTableName(testIdList[_testIdList]);

                    // A test whose score table is not in scoreDataset is skipped and adds nothing.
                    DataTable testScoreDt = scoreDataset.Tables[testScoreDtName];
                    // Only a single exact match is added; an examinee with zero rows or duplicate
                    // rows in one test gets nothing from that test.
                    if (testScoreDt != null)
                    {
                        // テスト得点DataTableから受験者IDが一致する行を抽出
                        DataRow[] scoreRows = testScoreDt.Select(
                            NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeId.ToString()
                            , null);

                        // テスト得点DataTable内の行から 指定行を抽出した場合（通常は1行のみ）
                        if (scoreRows.Length == 1)
                        {
                            // 得点を表す列の値を取得
                            string _scoreStr = tempScoreDtRow[scoreColumnName].ToString();

                            // 得点を表す列の値を decimal に変換
                            decimal score;
                            // Before the first addition the cell is DBNull, whose ToString is
                            // empty, so TryParse fails and score stays 0.
                            score = 0;
                            // After the first addition the cell holds the running total, so each
                            // test adds to it.
                            decimal.TryParse(_scoreStr, out score);

                            // テスト得点を表す列の値を取得
                            decimal addedScore = decimal.Parse(scoreRows[0][TestScoreDtCreator.GetColumnNameScore()].ToString());

                            // 行が空の得点DataTableの得点を表す列の値に
                            // ある得点を表す列の値と選択したテスト得点を表す列の値を足したものを代入
                            tempScoreDtRow[scoreColumnName] = score + addedScore;

                            // 受験者データが1レコードでもある場合
                            if ((bool)scoreRows[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()])
                            {
                                // One flagged test row is enough; the flag cell must hold a bool,
                                // since the cast above fails on DBNull.
                                existExamineeData = true;
                            }
                        }


                    }
                }

                // 受験者データが1レコードでもある場合はtrue をセット
                tempScoreDtRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = existExamineeData;
            }
        }

        /// <summary>
        /// カテゴリ得点DataTableにカテゴリごとの得点の総計を設定する処理
        /// </summary>
        /// <param name="tempScoreDt">一時得点DataTable</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">対象項目名一覧</param>
        /// <param name="testID">テストID</param>
        /// <param name="scoreDataset">得点データセット</param>
        private void setCategoryScore(
            ref DataTable tempScoreDt, string categoryName, List<string> categoryItemNameList, long testID, DataSet scoreDataset)
        {
            // For each examinee, adds the value of every requested item column found in the test's
            // category table, e.g. items a = 3 and b = 4 give 7.
            foreach (DataRow tempScoreDtRow in tempScoreDt.Rows)
            {
                // 順位テーブル 対象行の受験者IDを取得
                long examineeId
                    = long.Parse(tempScoreDtRow[
                        NamelistEntity.GetColumnName_displayDt_Id()].ToString());

                // 受験者データが1レコードでもある場合はtrue
                bool existExamineeData = false;

                // Item names that are not columns of the category table are skipped and add
                // nothing.
                foreach (string categoryItemName in categoryItemNameList)
                {
                    // The table name depends only on testID and categoryName, so every item is
                    // read from the same table.
                    string categoryScoreDtName
                        = ResultDatasetCreator.CreateCategoryScoreTableName(testID, categoryName);

                    // A missing category table leaves the total empty and the flag false, so the
                    // examinee gets no rank.
                    DataTable testScoreDt = scoreDataset.Tables[categoryScoreDtName];
                    if (testScoreDt != null)
                    {
                        // Contains keeps an unknown item name from throwing on the column lookup
                        // below.
                        if (testScoreDt.Columns.Contains(categoryItemName))
                        {
                            // The ID filter is numeric because examineeId was parsed as a long.
                            DataRow[] scoreRows =
                                testScoreDt.Select(
                                    NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeId.ToString()
                                    , null);

                            // An examinee with zero rows or duplicate rows in this table adds
                            // nothing for this item.
                            if (scoreRows.Length == 1)
                            {
                                // 得点を表す列の値を取得
                                string _scoreStr = tempScoreDtRow[scoreColumnName].ToString();

                                // 得点を表す列の値を decimal に変換
                                decimal score;
                                score = 0;
                                // A DBNull total reads as 0, so the first item starts the sum.
                                decimal.TryParse(_scoreStr, out score);

                                // テスト得点を表す列の値を取得
                                decimal addedScore = decimal.Parse(scoreRows[0][categoryItemName].ToString());

                                // 行が空の得点DataTableの得点を表す列の値に
                                // ある得点を表す列の値と選択したテスト得点を表す列の値を足したものを代入
                                tempScoreDtRow[scoreColumnName] = score + addedScore;

                                // 受験者データが1レコードでもある場合
                                if ((bool)scoreRows[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()])
                                {
                                    // One flagged row for any item is enough to make the examinee
                                    // rankable.
                                    existExamineeData = true;
                                }
                            }
                        }
                    }
                }
                // 受験者データが1レコードでもある場合はtrue をセット
                tempScoreDtRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = existExamineeData;
                
            }
        }


        /// <summary>
        /// カテゴリ得点DataTableにカテゴリごとの得点の総計を設定する処理
        /// </summary>
        /// <param name="tempScoreDt">一時得点DataTable</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemNameList">対象項目名一覧</param>
        /// <param name="testIDs">テストID一覧</param>
        /// <param name="scoreDataset">得点データセット</param>
        private void setCategoryScore(
            ref DataTable tempScoreDt, string categoryName, List<string> categoryItemNameList, List<long> testIDs, DataSet scoreDataset)
        {
            // Sums over every item in every test, e.g. item a worth 3 in test 5 and 2 in test 6
            // gives 5.
            foreach (DataRow tempScoreDtRow in tempScoreDt.Rows)
            {
                // 順位テーブル 対象行の受験者IDを取得
                long examineeId
                    = long.Parse(tempScoreDtRow[
                        NamelistEntity.GetColumnName_displayDt_Id()].ToString());

                // 受験者データが1レコードでもある場合はtrue
                bool existExamineeData = false;

                // Items are the outer loop and tests the inner one; the order does not change the
                // sum.
                foreach (string categoryItemName in categoryItemNameList)
                {
                    for (int _testIdList = 0; _testIdList < testIDs.Count; _testIdList++) 
                    {
                        // Each test has its own category table for the same category name.
                        string categoryScoreDtName =
                            ResultDatasetCreator.CreateCategoryScoreTableName(testIDs[_testIdList], categoryName);

                        DataTable testScoreDt = scoreDataset.Tables[categoryScoreDtName];
                        // A test without this category table is skipped.
                        if (testScoreDt != null)
                        {
                            // An item name absent from one test's table still counts in the other
                            // tests that have it.
                            if(testScoreDt.Columns.Contains(categoryItemName))
                            {
                                DataRow[] scoreRows =
                                    testScoreDt.Select(
                                        NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeId.ToString()
                                        , null);

                            // Only a single matching row per test and item is added.
                            if (scoreRows.Length == 1)
                            {
                                // 得点を表す列の値を取得
                                string _scoreStr = tempScoreDtRow[scoreColumnName].ToString();

                                // 得点を表す列の値を decimal に変換
                                decimal score;
                                score = 0;
                                // A failed parse of the running total starts it at 0.
                                decimal.TryParse(_scoreStr, out score);

                                // テスト得点を表す列の値を取得
                                decimal addedScore = decimal.Parse(scoreRows[0][categoryItemName].ToString());

                                // 行が空の得点DataTableの得点を表す列の値に
                                // ある得点を表す列の値と選択したテスト得点を表す列の値を足したものを代入
                                tempScoreDtRow[scoreColumnName] = score + addedScore;

                                    // 受験者データが1レコードでもある場合
                                    if ((bool)scoreRows[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()])
                                    {
                                        // Any one flagged row across all tests and items sets the
                                        // flag.
                                        existExamineeData = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // 受験者データが1レコードでもある場合はtrue をセット
                tempScoreDtRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = existExamineeData;
            }
        }
        /// <summary>
        /// 順位DataTableを作成する処理
        /// 列のみを設定
        /// </summary>
        /// <param name="examineeDs">受験者データセット</param>
        /// <returns></returns>
        private DataTable setRankDt(DataSet examineeDs)
        {
            DataTable combinedExamineeDt = null;
            foreach (DataTable _examineeDt in examineeDs.Tables)
            {
                if (combinedExamineeDt == null)
                {
                    combinedExamineeDt = _examineeDt.Clone();
                }
                else
                {
                    foreach (DataColumn _col in _examineeDt.Columns)
                    {
                        if (!combinedExamineeDt.Columns.Contains(_col.ColumnName))
                        {
                            combinedExamineeDt.Columns.Add(_col.ColumnName);
                        }
                    }
                }
            }

            return combinedExamineeDt;
        }

        #region 値を外部で使用する場合のみgetメソッドを作成してください

        /// <summary>
        /// 順位を表す列の名前を取得する
        /// </summary>
        /// <returns></returns>
        public static string GetRankColumnName()
        {
            // Lets other classes find the rank column without repeating its name.
            return rankColumnName;
        }
        #endregion
        
    }
}
