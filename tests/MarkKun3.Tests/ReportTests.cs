using System.Collections.Generic;
using System.Data;
using Definition.QuestionSetting;
using ReportCreatorBL;
using Xunit;

namespace MarkKun3.Tests
{
    public class ReportTests
    {
        static readonly string Exists = ResultDatasetCreator.GetColumnName_ExistsExamineeData();

        // The report settings name attributes as 属性1, 属性2 … : the name-list columns after 氏名
        // (key properties and 氏名 come first); 属性値n is the n-th value of that attribute.
        [Fact]
        public void ArgumentConverter_NumberedAttributesAndValues()
        {
            var examinee = new DataTable();
            foreach (var c in new[] { "ID", "PARENTID", "番号p", "氏名p", "性別p", "組p" }) examinee.Columns.Add(c);
            var none = new List<Definition.NamelistEntity>();

            Assert.Equal("性別", ArgumentConverter.ConvertNamelistProperty("属性1", none, examinee));
            Assert.Equal("組", ArgumentConverter.ConvertNamelistProperty("属性2", none, examinee));
            Assert.Equal("", ArgumentConverter.ConvertNamelistProperty("属性3", none, examinee));
            Assert.Equal("組", ArgumentConverter.ConvertNamelistProperty("組", none, examinee));
            Assert.Equal("", ArgumentConverter.ConvertNamelistProperty("住所", none, examinee));

            var values = new Dictionary<string, List<string>> { { "組", new List<string> { "A組", "B組" } } };
            Assert.Equal("B組", ArgumentConverter.ConvertNamelistPropertyValue("属性値2", "組", values));
            Assert.Equal("", ArgumentConverter.ConvertNamelistPropertyValue("属性値3", "組", values));
            Assert.Equal("A組", ArgumentConverter.ConvertNamelistPropertyValue("A組", "組", values));
        }

        // Correct and wrong counts of a two-cell question from the errata table: all cells True is
        // right, all False is wrong, some True is partly right (counted by the dictionary); rows
        // without scanned data, with a blank cell or a partial mark ("Neither") count nowhere.
        [Fact]
        public void CorrectAnswerCount_RightWrongAndPartial()
        {
            var errata = new DataTable();
            errata.Columns.Add("ID", typeof(long));
            errata.Columns.Add("1");
            errata.Columns.Add("2");
            errata.Columns.Add(Exists, typeof(bool));
            errata.Rows.Add(1L, "True", "True", true);
            errata.Rows.Add(2L, "False", "False", true);
            errata.Rows.Add(3L, "True", "False", true);
            errata.Rows.Add(4L, "True", "", true);
            errata.Rows.Add(5L, "True", "Neither", true);
            errata.Rows.Add(6L, "True", "True", false);
            var cells = new List<string> { "1", "2" };
            var type = QuestionSettingEntity.ScoringTypeEnum.normal;

            Assert.Equal(1, CorrectAnswerCount.GetCorrectAnswerCount(errata, cells, true, type));
            Assert.Equal(1, CorrectAnswerCount.GetCorrectAnswerCount(errata, cells, false, type));
            var byRight = CorrectAnswerCount.GetCorrectCountDictionary(errata, cells);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { byRight[0], byRight[1], byRight[2] });
        }
    }
}
