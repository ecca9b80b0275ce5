using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Definition;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 帳票設定の引数（テスト1、分類1、分類1_2、属性1、属性値1 …）を実際のID・名前に変換する。
    /// A numbered argument names the n-th item (from 1); any other text is taken as the real name
    /// and is returned only when it exists. Nothing found gives -1 for a test and "" for a name.
    /// </summary>
    public static class ArgumentConverter
    {
        private static readonly Regex testArgument = new Regex(@"^テスト(\d+)$");
        private static readonly Regex categoryArgument = new Regex(@"^分類(\d+)$");
        private static readonly Regex categoryItemArgument = new Regex(@"^(.+)_(\d+)$");
        private static readonly Regex propertyArgument = new Regex(@"^属性(\d+)$");
        private static readonly Regex propertyValueArgument = new Regex(@"^属性値(\d+)$");

        /// <summary>
        /// "テストn" gives the n-th child test of the parent data unit (in ID order); a parent
        /// without children is itself the only test, "テスト1". A test name gives the child (or the
        /// parent) of that name, and a number that is the ID of the parent or a child gives that ID.
        /// </summary>
        public static long ConvertTest(long parentDataunitId, string testArgumentText, DataunitEntity dataunitEntity)
        {
            string text = (testArgumentText ?? "").Trim();
            List<long> childIdList = dataunitEntity.GetChildDataunitIdList(parentDataunitId);
            List<long> testIdList = childIdList.Count > 0 ? childIdList : new List<long> { parentDataunitId };

            Match match = testArgument.Match(text);
            if (match.Success)
            {
                int number;
                if (int.TryParse(match.Groups[1].Value, out number) && number >= 1 && number <= testIdList.Count)
                {
                    return testIdList[number - 1];
                }
                return -1;
            }

            long id;
            if (long.TryParse(text, out id) && (id == parentDataunitId || childIdList.Contains(id)))
            {
                return id;
            }

            foreach (long testId in testIdList)
            {
                if (dataunitEntity.GetDataunitName(testId) == text)
                {
                    return testId;
                }
            }
            if (childIdList.Count > 0 && dataunitEntity.GetDataunitName(parentDataunitId) == text)
            {
                return parentDataunitId;
            }
            return -1;
        }

        /// <summary>
        /// "分類n" gives the name of the n-th question category (the order of QuestionCategoryDt); a
        /// category name gives itself when the test has it.
        /// </summary>
        public static string ConvertQuestionCategory(string categoryArgumentText, QuestionSettingEntity questionSettingEntity)
        {
            if (questionSettingEntity == null || categoryArgumentText == null)
            {
                return "";
            }
            string text = categoryArgumentText.Trim();
            List<string> categoryNameList = questionSettingEntity.GetQuestionCategoryNameList();

            Match match = categoryArgument.Match(text);
            if (match.Success)
            {
                int number;
                if (int.TryParse(match.Groups[1].Value, out number) && number >= 1 && number <= categoryNameList.Count)
                {
                    return categoryNameList[number - 1];
                }
                return "";
            }
            return categoryNameList.Contains(text) ? text : "";
        }

        /// <summary>
        /// "分類n_m" (or "category name_m") gives the m-th item of that category in the item order
        /// the user set (CategoryItemOrderEntity); an item name gives itself when some category of
        /// the test has it.
        /// </summary>
        public static string ConvertQuestionCategoryItem(long testId, string categoryItemArgumentText, QuestionSettingEntity questionSettingEntity)
        {
            if (questionSettingEntity == null || categoryItemArgumentText == null)
            {
                return "";
            }
            string text = categoryItemArgumentText.Trim();

            Match match = categoryItemArgument.Match(text);
            if (match.Success)
            {
                string categoryName = ConvertQuestionCategory(match.Groups[1].Value, questionSettingEntity);
                int number;
                if (categoryName.Length > 0 && int.TryParse(match.Groups[2].Value, out number) && number >= 1)
                {
                    return new CategoryItemOrderEntity(questionSettingEntity, categoryName).GetCategoryItem(number);
                }
            }

            foreach (string categoryName in questionSettingEntity.GetQuestionCategoryNameList())
            {
                if (questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName).Contains(text))
                {
                    return text;
                }
            }
            return "";
        }

        /// <summary>
        /// "属性n" gives the n-th attribute of the name list: the property columns of the examinee
        /// table after 氏名 (the key properties and 氏名 come first). A property name gives itself
        /// when the examinee table or a name list has it.
        /// </summary>
        public static string ConvertNamelistProperty(string propertyArgumentText, List<NamelistEntity> namelistEntityList, DataTable examineeDt)
        {
            if (propertyArgumentText == null || examineeDt == null)
            {
                return "";
            }
            string text = propertyArgumentText.Trim();

            Match match = propertyArgument.Match(text);
            if (match.Success)
            {
                int shimeiIndex = examineeDt.Columns.IndexOf(ExamineeDtCreator.GetPropertyColumnName("氏名"));
                int number;
                if (int.TryParse(match.Groups[1].Value, out number) && number >= 1)
                {
                    int columnIndex = shimeiIndex + number;
                    if (shimeiIndex >= 0 && columnIndex < examineeDt.Columns.Count)
                    {
                        return ExamineeDtCreator.GetPropertyName(examineeDt.Columns[columnIndex].ColumnName);
                    }
                }
                return "";
            }

            if (examineeDt.Columns.Contains(ExamineeDtCreator.GetPropertyColumnName(text)))
            {
                return text;
            }
            if (namelistEntityList != null)
            {
                foreach (NamelistEntity namelistEntity in namelistEntityList)
                {
                    if (namelistEntity.GetPropertyNameList().Contains(text))
                    {
                        return text;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// "属性値n" gives the n-th value of the property (the distinct values in roster order, as
        /// ResultDataFactory.GetNamelistPropertyValueDictionary lists them); any other text is a
        /// value and is returned as it is.
        /// </summary>
        public static string ConvertNamelistPropertyValue(string propertyValueArgumentText, string propertyName, Dictionary<string, List<string>> namelistPropertyValueDictionary)
        {
            if (propertyValueArgumentText == null)
            {
                return "";
            }
            string text = propertyValueArgumentText.Trim();

            Match match = propertyValueArgument.Match(text);
            if (!match.Success)
            {
                return text;
            }
            List<string> valueList;
            int number;
            if (propertyName != null && namelistPropertyValueDictionary != null
                && namelistPropertyValueDictionary.TryGetValue(propertyName, out valueList)
                && int.TryParse(match.Groups[1].Value, out number) && number >= 1 && number <= valueList.Count)
            {
                return valueList[number - 1];
            }
            return "";
        }
    }
}
