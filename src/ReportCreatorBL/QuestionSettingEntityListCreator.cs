using System.Collections.Generic;
using System.Linq;
using Definition;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 指定したデータユニットとその子孫のテストについて、設問設定エンティティのリストを作成する
    /// </summary>
    internal class QuestionSettingEntityListCreator
    {
        /// <summary>
        /// One entity for the data unit itself and for every unit below it that is a test: a unit
        /// with a "sheetType" option whose sheet type the sheet info knows (the entity reads that
        /// sheet's mark categories) and that has question settings registered.
        /// </summary>
        public List<QuestionSettingEntity> CreateQuestionSettingEntityList(string connectionString, long parentDataunitId, SheetInfoEntity sheetInfoEntity, DataunitEntity dataunitEntity, Core.BaseDAO.DBType dbType)
        {
            var questionSettingEntityList = new List<QuestionSettingEntity>();
            List<string> sheetTypeList = sheetInfoEntity.GetSheetTypes().ToList();

            var dataunitIdList = new List<long> { parentDataunitId };
            dataunitIdList.AddRange(dataunitEntity.GetAllChildDataunitIdList(parentDataunitId));

            foreach (long dataunitId in dataunitIdList)
            {
                string sheetType = dataunitEntity.GetOptionValue(dataunitId, "sheetType");
                if (sheetType.Length == 0 || !sheetTypeList.Contains(sheetType))
                {
                    continue;
                }
                if (!QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString, dataunitId, dbType))
                {
                    continue;
                }
                questionSettingEntityList.Add(new QuestionSettingEntity(connectionString, dataunitId, sheetInfoEntity, sheetType, dbType));
            }
            return questionSettingEntityList;
        }
    }
}
