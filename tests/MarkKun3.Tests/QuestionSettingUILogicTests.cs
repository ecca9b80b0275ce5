using System;
using System.Data;
using System.Linq;
using Definition.QuestionSetting;
using Xunit;
using T = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace MarkKun3.Tests
{
    /// <summary>
    /// The logic the question setting window's scoring-type menu and grid rest on (the window itself is WPF).
    /// </summary>
    public class QuestionSettingUILogicTests
    {
        [Fact]
        public void ScoringTypeMenuItemNamesLeadBackToTheirTypes()
        {
            // The menu item's element Name is the type's display name, and the click reads the type back from it.
            var scoringType = new ScoringType();
            var offered = Enum.GetValues(typeof(T)).Cast<T>().Where(scoringType.GetUseScoringType).ToList();
            Assert.Contains(T.pointDeduction, offered);
            Assert.DoesNotContain(T.none, offered);
            foreach (T t in offered)
            {
                string name = scoringType.GetScoringTypeDisplayName(t);
                // A WPF element name: letters, digits and '_' only, not starting with a digit.
                Assert.True(!char.IsDigit(name[0]) && name.All(c => char.IsLetterOrDigit(c) || c == '_'), name);
                Assert.Equal(t, scoringType.GetScoringTypeEnum(name, false));
            }
            Assert.Equal(T.none, scoringType.GetScoringTypeEnum("解除", true));
            // A number from the display setting file that is no scoring type is not offered; an unknown name throws.
            Assert.False(scoringType.GetUseScoringType((T)99));
            Assert.Throws<ArgumentException>(() => scoringType.GetScoringTypeEnum("99", false));
        }

        [Fact]
        public void RowsAfterTheFirstOfAScoringUnitAreScoredWithIt()
        {
            // The window writes the unit's type on its first row and repeat on the rows after it.
            var dt = new DataTable();
            foreach (string c in new[] { QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), QuestionSettingEntity.GetColumnName_displayTable_Choices(),
                QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer(), QuestionSettingEntity.GetColumnName_displayTable_Score(),
                QuestionSettingEntity.GetColumnName_displayTable_ScoreDown(), QuestionSettingEntity.GetColumnName_displayTable_PartialScore(),
                QuestionSettingEntity.GetColumnName_displayTable_ScoringType() })
            {
                dt.Columns.Add(c);
            }
            dt.Rows.Add("1", "1|2|3", "1", "3", "0", "", ((int)T.MatchConsecution).ToString());
            dt.Rows.Add("2", "1|2|3", "2", "", "0", "", ((int)T.repeat).ToString());
            dt.Rows.Add("3", "1|2|3", "3", "", "0", "", ((int)T.repeat).ToString());
            dt.Rows.Add("4", "1|2|3", "", "0", "0", "", ((int)T.Skip).ToString());
            dt.Rows.Add("5", "1|2|3", "", "0", "0", "", ((int)T.repeat).ToString());

            var sets = new QuestionSettingDsListGetter().GetQuestionSettingDsList(dt, new System.Collections.Generic.List<string>());

            DataSet set = Assert.Single(sets);
            Assert.Equal(new[] { "1", "2", "3" }, set.Tables["設問名"].AsEnumerable().Select(r => r[0].ToString()));
            Assert.Equal(T.MatchConsecution, QuestionSettingDsListGetter.GetScoringTypeEnum(set));
        }
    }
}
