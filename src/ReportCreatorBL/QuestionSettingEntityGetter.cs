using System.Collections.Generic;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 設問設定エンティティリストから、指定したテストの設問設定を取り出す
    /// </summary>
    public static class QuestionSettingEntityGetter
    {
        /// <summary>
        /// The entity whose ParentID is the test ID, or null when the list has none (a test without
        /// a question setting, or a list that is null).
        /// </summary>
        public static QuestionSettingEntity GetQuestionSettingEntity(long testId, List<QuestionSettingEntity> questionSettingEntityList)
        {
            if (questionSettingEntityList == null)
            {
                return null;
            }
            foreach (QuestionSettingEntity questionSettingEntity in questionSettingEntityList)
            {
                if (questionSettingEntity != null && questionSettingEntity.ParentID == testId)
                {
                    return questionSettingEntity;
                }
            }
            return null;
        }
    }
}
