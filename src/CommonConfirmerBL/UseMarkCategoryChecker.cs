/*
 * Decides whether the confirmation mark may be used for a field or question, based on which
 * MarkGroupType flags are set. Each public method tests the flags in a fixed order and the first
 * match decides, so with combined flags the earlier test wins. A match is settled either by a
 * fixed answer or by a private helper. One helper checks whether a namelist property is a key, two
 * check the question's scoring type, and one reads an option from a SQLite data unit.
 */
using System;
using System.Linq;

using Definition;
using static Definition.Enums;
using Definition.License;

namespace CommonConfirmerBL
{
    internal class UseMarkCategoryChecker
    {
        /// <summary>
        /// 処理対象の口座情報の種別によって確認用マークの使用可否判定
        /// </summary>
        /// <param name="markCategoryName">チェックしたい口座の種類（口座情報項目名、問題名）</param>
        /// <param name="markGroupType">処理対象の口座情報の種別</param>
        /// <returns></returns>
        public static bool CheckUseMarkCategory(NamelistEntity namelistEntity, Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity,
            string markCategoryName, MarkGroupType markGroupType)
        {
            // 選挙名簿
            if ((markGroupType & MarkGroupType.electionMark) == MarkGroupType.electionMark)
            {
                // 正誤のため
                if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
                    return CheckUseMarkCategory_ElectionManagement(namelistEntity, markCategoryName);
                else
                    return true;
            }

            // 名簿の場合
            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
            {
                // 即時照合
                if ((markGroupType & MarkGroupType.message) == MarkGroupType.message)
                {
                    // number with message, and without electionMark, returns true before the
                    // namelist lookup. A combination like number|answer goes to the namelist check
                    // instead, because number is tested before answer.
                    return true;
                }
                // number without message gives true only when the named property is a key column
                // of the namelist.
                return CheckUseMarkCategory(namelistEntity, markCategoryName);
            }

            // 答案設定 
            if ((markGroupType & MarkGroupType.answer) == MarkGroupType.answer)
            {
                // For answer sheets the result is true unless the question's scoring type is none,
                // Skip or repeat.
                return CheckUseMarkCategory(questionSettingEntity, markCategoryName);
            }

            // 支局名簿管理
            if ((markGroupType & MarkGroupType.electionMark) == MarkGroupType.electionMark)
                return true;

            // 前倒しGCR
            if ((markGroupType & MarkGroupType.gradeClassNumber) == MarkGroupType.gradeClassNumber)
                return true;

            // 発表確認用
            if ((markGroupType & MarkGroupType.scoring) == MarkGroupType.scoring)
                return true;

            // 自動登録確認
            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
                return true;

            // Flag sets that match none of the tests throw NotImplementedException, so each new
            // MarkGroupType needs a branch here.
            throw new NotImplementedException();
        }


        /// <summary>
        /// すでに取り込まれているデータを再修正する際に、確認用マークを使用するか判定
        /// </summary>
        /// <param name="markCategoryName">チェックしたい口座の種類（口座情報項目名、問題名）</param>
        /// <param name="markGroupType">種別（名簿、答案設定が選択可能）</param>
        /// <returns></returns>
        public static bool CheckUseMarkCategory(NamelistEntity namelistEntity, Definition.QuestionSetting.QuestionSettingEntityWithScorer questionSettingEntity,
            DataFolderUserEntity dataFolderUserEntity, string markCategoryName, MarkGroupType markGroupType)
        {
            // 名簿の場合
            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
            {
                // In re-correction number is tested first, so namelist handling wins even if
                // answer or electionMark is also set.
                return CheckUseMarkCategory(namelistEntity, markCategoryName);
            }
            // 答案設定の場合
            if ((markGroupType & MarkGroupType.answer) == MarkGroupType.answer)
            {
                // Answer handling here also requires the current user to be an administrator or
                // the question's scorer.
                return CheckUseMarkCategory(questionSettingEntity, markCategoryName, dataFolderUserEntity);
            }

            // 支局名簿管理
            if ((markGroupType & MarkGroupType.electionMark) == MarkGroupType.electionMark)
                return false;

            // 前倒しGCR
            if ((markGroupType & MarkGroupType.gradeClassNumber) == MarkGroupType.gradeClassNumber)
                return true;

            // Unmatched flags throw here, unlike the display overload, which returns false.
            throw new NotImplementedException();
        }

        /// <summary>
        /// GCR再修正時の確認用マーク判定
        /// </summary>
        /// <param name="markCategoryName"></param>
        /// <param name="markGroupType"></param>
        /// <returns></returns>
        public static bool CheckUseMarkCategory_GCR(Definition.QuestionSetting.QuestionSettingEntityWithScorer questionSettingEntity,
            DataFolderUserEntity dataFolderUserEntity, string markCategoryName, MarkGroupType markGroupType)
        {
            // 名簿
            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
            {
                // In GCR re-correction namelist fields do not get the mark, even with answer also
                // set, because number is tested first.
                return false;
            }

            // 答案設定
            if ((markGroupType & MarkGroupType.answer) == MarkGroupType.answer)
            {
                return CheckUseMarkCategory(questionSettingEntity, markCategoryName, dataFolderUserEntity);
            }

            // 支局名簿管理
            if ((markGroupType & MarkGroupType.electionMark) == MarkGroupType.electionMark)
                return false;

            // 前倒しGCR
            if ((markGroupType & MarkGroupType.gradeClassNumber) == MarkGroupType.gradeClassNumber)
                return true;

            throw new NotImplementedException();
        }

        /// <summary>
        /// 処理対象の口座情報の種別によって確認用マークを表示するか判定
        /// </summary>
        /// <param name="markCategoryName">チェックしたい口座の種類（口座情報項目名、問題名）</param>
        /// <param name="markGroupType">処理対象の口座情報の種別</param>
        /// <returns></returns>
        public static bool CheckUseMarkCategory(string markCategoryName, MarkGroupType markGroupType)
        {
            // 名簿の場合
            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
            {
                // Only answer sheets show the mark here, while namelist, election and grade-class
                // cases return false.
                return false;
            }

            // 答案設定の場合
            if ((markGroupType & MarkGroupType.answer) == MarkGroupType.answer)
            {
                return true;
            }

            // 支局名簿管理
            if ((markGroupType & MarkGroupType.electionMark) == MarkGroupType.electionMark)
                return false;

            // 前倒しGCR
            if ((markGroupType & MarkGroupType.gradeClassNumber) == MarkGroupType.gradeClassNumber)
                return false;

            // Unmatched flags return false here instead of throwing as the other public methods
            // do.
            return false;
        }

        /// <summary>
        /// 確認用マーク使用照合
        /// </summary>
        /// <param name="questionSettingEntity"></param>
        /// <returns></returns>
        private static bool CheckUseMarkCategory(Definition.QuestionSetting.QuestionSettingEntityWithScorer questionSettingEntity,
            string markCategoryName, DataFolderUserEntity datafolderUserEntity)
        {
            string realName;
            // GetScoringTypeEnum also gives back a name through realName. When that name is
            // non-empty, the scorer is looked up by it instead of by markCategoryName.
            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = QuestionSetting.GetScoringTypeEnum(questionSettingEntity, markCategoryName, out realName);
            // やらない、手修正だけ、部分問題集計（合計)の場合は使用しない。
            if ((scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none)
                && (scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.Skip)
                && (scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.repeat))
            {
                //管理者権限の人はだれでも使える。
                if (datafolderUserEntity.CheckUserIsAdministrator(License.GetLicense()))
                {
                    // Administrators skip the scorer comparison, but only after passing the
                    // scoring-type test above.
                    return true;
                }
                else
                {
                    // A non-administrator may use the mark only when the question's scorer ID
                    // equals their user ID.
                    long userID = datafolderUserEntity.GetUserID(License.GetLicense());
                    if (string.IsNullOrEmpty(realName))
                    {
                        return questionSettingEntity.GetScorerID(markCategoryName) == userID;
                    }
                    else
                    {
                        return questionSettingEntity.GetScorerID(realName) == userID;
                    }
                }
            }
            // Scoring types none, Skip and repeat turn the mark off for everyone, administrators
            // included.
            return false;
        }

        /// <summary>
        /// 確認用マーク使用チェック
        /// </summary>
        /// <param name="questionSettingEntity"></param>
        /// <returns>true:確認用マークを表示する（QuestionSettingEntity）</returns>
        private static bool CheckUseMarkCategory(Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity, string markCategoryName)
        {
            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = QuestionSetting.GetScoringTypeEnum(questionSettingEntity, markCategoryName);

            // This is the same scoring-type exclusion as the scorer-aware helper, with no user
            // check.
            return (scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none)
                    && (scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.Skip)
                    && (scoringTypeEnum != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.repeat);
        }

        /// <summary>
        /// 名簿項目の照合ONをチェック
        /// </summary>
        /// <param name="namelistEntity"></param>
        /// <param name="markCategoryName"></param>
        private static bool CheckUseMarkCategory(NamelistEntity namelistEntity, string markCategoryName)
        {
            // Builds a DataTable.Select filter, doubling single quotes so they stay inside the
            // string literal, e.g. O'Neil becomes 'O''Neil'. The mark is usable only if some
            // property row has that name and a key flag of True.
            string filter = NamelistEntity.GetColumnName_property_PROPERTYNAME() + " = '" + markCategoryName?.Replace("'", "''") + "' AND "
                + NamelistEntity.GetColumnName_property_ISKEY() + " = True";

            System.Data.DataRow[] foundRows = namelistEntity.PropertyDt.Select(filter);

            return (foundRows.Length != 0);
        }

        /// <summary>
        /// 選挙人名簿管理の名簿項目の照合ONをチェック
        /// </summary>
        /// <param name="namelistEntity"></param>
        /// <param name="markCategoryName"></param>
        private static bool CheckUseMarkCategory_ElectionManagement(NamelistEntity namelistEntity, string markCategoryName)
        {
            // The option is read for the namelist's parent data unit, through the namelist's own
            // connection string opened as SQLite.
            DataunitEntity dataunitEntity = new DataunitEntity(namelistEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
            string useNamelist = dataunitEntity.GetOptionValue(namelistEntity.ParentID, "isUsedNamelist").ToString();

            // bool.Parse accepts only True or False in any case and throws FormatException for
            // anything else.
            return bool.Parse(useNamelist);
        }
    }
}
