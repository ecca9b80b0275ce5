/*
 * Builds the TableName strings that RankDtCreator gives its rank tables. It joins test IDs with
 * commas and appends "name = value" pairs for a category's items or an examinee property.
 * Overloads that add a property call the matching base overload first, then append one more
 * comma-separated pair.
 */
using System.Collections.Generic;

namespace ReportCreatorBL
{


    /// <summary>
    /// 順位DataTableを生成する際に使用する名前を生成するクラス
    /// </summary>
    class RankDtNameCreator
    {
        /// <summary>
        /// テストID一覧から順位DataTableに使用する名前を生成する処理
        /// </summary>
        /// <param name="testIdList">テストID一覧</param>
        /// <returns></returns>
        public string CreateRankDtName(List<long> testIdList)
        {
            // Starting empty lets the Length check skip the comma before the first ID; an empty
            // list returns "".
            string rankDtName = "";

            // テストIDを設定
            for (int _testIdList = 0; _testIdList < testIdList.Count; _testIdList++)
            {
                long testID = testIdList[_testIdList];
                // From the second ID on, a comma precedes each ID, e.g. 10, 20, 30 give
                // "10,20,30".
                if (rankDtName.Length > 0)
                {
                    rankDtName = rankDtName + ",";
                }
                rankDtName = rankDtName + testID.ToString();
            }

            return rankDtName;
        }

        /// <summary>
        /// テストID一覧から順位DataTableに使用する名前を生成する処理
        /// （同じ受験者属性の受験者）
        /// </summary>
        /// <param name="testIdList">テストID一覧</param>
        /// <returns></returns>
        public string CreateRankDtName(
            List<long> testIdList, string examineePropertyName, string examineePropertyValue)
        {
            // The property pair always follows a comma, e.g. tests 10 and 20 with P and v give
            // "10,20,P = v"; an empty list gives ",P = v".
            string rankDtName = CreateRankDtName(testIdList);

            // テストID、受験者属性名、受験者属性値を設定
            return rankDtName + "," + examineePropertyName + " = " + examineePropertyValue;
        }

        /// <summary>
        /// テストID、カテゴリ名、カテゴリ項目名一覧から順位DataTableに使用する名前を生成する処理
        /// </summary>
        /// <param name="testID">テストID</param>
        /// <returns></returns>
        public string CreateRankDtName(
            long testID, string categoryName, List<string> categoryItemNameList)
        {
            // Each item appends ",category = item" after the ID, e.g. test 5, category C and items
            // a and b give "5,C = a,C = b"; no items leaves "5".
            string rankDtName = testID.ToString();

            // テストID、カテゴリ名、カテゴリ項目名一覧を設定
            for (int _categoryItemNameList = 0; _categoryItemNameList < categoryItemNameList.Count; _categoryItemNameList++)
            {
                rankDtName = rankDtName + ",";

                string item = categoryItemNameList[_categoryItemNameList];

                rankDtName = rankDtName + categoryName + " = " + item;
            }

            return rankDtName;
        }

        /// <summary>
        /// テストID一覧、カテゴリ名、カテゴリ項目名一覧から順位DataTableに使用する名前を生成する処理
        /// </summary>
        /// <param name="testID">テストID一覧</param>
        /// <returns></returns>
        public string CreateRankDtName(
            List<long> testID, string categoryName, List<string> categoryItemNameList)
        {
            // IDs are comma-joined first, then item pairs follow, e.g. tests 5 and 6 with C and
            // item a give "5,6,C = a".
            string rankDtName = "";

            // テストID、カテゴリ名、カテゴリ項目名一覧を設定
            for (int _testId = 0; _testId < testID.Count; _testId++)
            {
                long testId = testID[_testId];
                if (rankDtName.Length > 0)
                {
                    rankDtName = rankDtName + ",";
                }
                rankDtName = rankDtName + testId.ToString();
            }
            for (int _categoryItemNameList = 0; _categoryItemNameList < categoryItemNameList.Count; _categoryItemNameList++)
            {
                // Every item adds a leading comma, so with an empty ID list the name begins with a
                // comma.
                rankDtName = rankDtName + ",";

                string item = categoryItemNameList[_categoryItemNameList];
                
                rankDtName = rankDtName + categoryName + " = " + item;
            }

            return rankDtName;
        }

        /// <summary>
        /// カテゴリ名、カテゴリ項目名一覧から順位DataTableに使用する名前を生成する処理
        /// （同じ受験者属性の受験者）
        /// </summary>
        /// <param name="testID">テストID</param>
        /// <returns></returns>
        public string CreateRankDtName(
            long testID, string categoryName, List<string> categoryItemNameList,
            string examineePropertyName, string examineePropertyValue)
        {
            // The property pair is placed after the category pairs, e.g. "5,C = a,P = v".
            string rankDtName = CreateRankDtName(
                testID, categoryName, categoryItemNameList);

            // テストID、カテゴリ名、カテゴリ項目名一覧を設定
            return rankDtName + "," + examineePropertyName + " = " + examineePropertyValue;
        }

        /// <summary>
        /// カテゴリ名、カテゴリ項目名一覧から順位DataTableに使用する名前を生成する処理
        /// （同じ受験者属性の受験者）
        /// </summary>
        /// <param name="testID">テストID一覧</param>
        /// <returns></returns>
        public string CreateRankDtName(
            List<long> testID, string categoryName, List<string> categoryItemNameList,
            string examineePropertyName, string examineePropertyValue)
        {
            // e.g. tests 5 and 6, item a and property P = v give "5,6,C = a,P = v".
            string rankDtName = CreateRankDtName(
                testID, categoryName, categoryItemNameList);

            // テストID、カテゴリ名、カテゴリ項目名一覧を設定
            return rankDtName + "," + examineePropertyName + " = " + examineePropertyValue;
        }

        /// <summary>
        /// テストID一覧から順位DataTableに使用する名前を生成する処理
        /// （フォルダが同じでテスト名が同じのテストを合算したものの場合）
        /// </summary>
        /// <param name="testIdListList">テストID一覧</param>
        /// <returns></returns>
        public string CreateRankDtName_SameFolder_SameTestName(List<List<long>> testIdListList)
        {
            string rankDtName = "";

            // テストIDを設定
            for (int _testIdListList = 0; _testIdListList < testIdListList.Count; _testIdListList++)
            {
                if(_testIdListList > 0)
                {
                    rankDtName = rankDtName + "_";
                }

                List<long> testIdList = testIdListList[_testIdListList];
                for (int _testIdList = 0; _testIdList < testIdList.Count; _testIdList++)
                {
                    long testID = testIdList[_testIdList];
                    if (rankDtName.Length > 0)
                    {
                        rankDtName = rankDtName + ",";
                    }
                    rankDtName = rankDtName + testID.ToString();
                }
            }

            return rankDtName;
        }

        public string CreateRankDtName_YearClass(List<long> testIdList, List<string> pNameList, string YearValue, string ClassValue)
        {
            // The test IDs are comma-joined first, as in the single-list overload.
            string rankDtName = CreateRankDtName(testIdList);

            // Year and class are appended with literal suffixes, e.g. tests 10 and 20 with year 1
            // and class 2 give "10,20,1Year2Class".
            return rankDtName + "," +  YearValue + "Year" + ClassValue + "Class";
        }

    }
}
