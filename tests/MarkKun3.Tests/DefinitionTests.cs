/*
 * Tests that the definition layer keeps its fixed values: a licence with a wrong checksum is
 * refused, enum members keep the numbers written to the database, flag members combine as stored,
 * scoring attribute codes are distinct, and typed data rows hold what is set. Each test stands
 * alone, with no shared state.
 */
using System;
using System.Data;
using System.Linq;
using Definition;
using Definition.Components;
using Definition.QuestionSetting;
using Xunit;

namespace MarkKun3.Tests
{
    public class DefinitionTests
    {
        [Fact]
        public void LicenceWithWrongCheckSumIsRefused()
        {
            // The constructor itself throws, so no licence object is ever made from this key.
            Assert.Throws<Definition.License.InvalidLicenseException>(
                () => new Definition.License.License("MK3-0000-0000-0000", "会社", "0000000000", "option1"));
        }

        [Fact]
        public void ScoringTypesKeepTheNumbersStoredInScoringType()
        {
            // QUESTIONTABLE.SCORINGTYPE holds these numbers; a reset writes -1 and unused rows are "11"/"15".
            Assert.Equal(-1, (int)QuestionSettingEntity.ScoringTypeEnum.none);
            Assert.Equal(11, (int)QuestionSettingEntity.ScoringTypeEnum.Skip);
            Assert.Equal(15, (int)QuestionSettingEntity.ScoringTypeEnum.repeat);
            Assert.Equal(17, (int)QuestionSettingEntity.ScoringTypeEnum.pointAddition);
            Assert.Equal(18, (int)QuestionSettingEntity.ScoringTypeEnum.pointDeduction);
            Assert.Equal(QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring, (QuestionSettingEntity.ScoringTypeEnum)33);
            // Besides the enum numbers, the entity's static database type is expected to be
            // SQLite.
            Assert.Equal(Core.BaseDAO.DBType.SQLite, QuestionSettingEntity.DBType);
        }

        [Fact]
        public void StoredFlagsCombineAsTheSheetDataExpects()
        {
            // The scoring page categories are stored as markGroupType 10 = answer | scoring.
            Assert.Equal(10L, (long)(Enums.MarkGroupType.answer | Enums.MarkGroupType.scoring));
            // Mark-error definitions hang on the sheet (65536); their details on the option row (256).
            Assert.Equal(65536, (int)Enums.Attribute.Sheet);
            Assert.Equal(256, (int)Enums.Attribute.OptionValue);
            Assert.Equal(5, (int)Enums.CorrectStateType.corrected_saved);
            // corrected_saved (5) is the bitwise union of its two flags, so both flags must be set
            // to match it.
            Assert.Equal(Enums.CorrectStateType.corrected_saved, Enums.CorrectStateType.corrected | Enums.CorrectStateType.saved);
        }

        [Fact]
        public void ScoringAttributeCodesNameOneAttributeEach()
        {
            // No two attributes share a code, so a code read back names the attribute it was written for.
            Assert.Equal(Enum.GetNames(typeof(ScoringAttribute)).Length, Enum.GetValues(typeof(ScoringAttribute)).Cast<int>().Distinct().Count());
        }

        [Fact]
        public void TypedRowsReadTheirTableAndRefuseNulls()
        {
            var table = new NewDataSet.OptionValueDataTable();
            // NewRow gives a detached row of the typed table, so the cast to OptionValueRow holds.
            var row = (NewDataSet.OptionValueRow)table.NewRow();
            // ImageFile is 32, which the assertion below reads back through the typed property.
            row.attribute = (long)Enums.Attribute.ImageFile;
            row.optionName = "threshold";
            Assert.Equal(32L, row.attribute);
            Assert.Equal("threshold", row.optionName);
            // targetID was never set, so reading its DBNull value through the typed getter throws.
            Assert.Throws<StrongTypingException>(() => row.targetID);
        }
    }
}
