/*
 * Wraps one ScorerEntity, built in the constructor for a scanned-data connection and DataUnitID,
 * and forwards every call to it. It builds and shows the scorer assignment table, lists sub-users
 * as ScorerData, saves an edited table, and applies pre-scorer settings.
 * PreScorerSettingConvertToScorerSetting rebuilds the scorer table and sub-user list on each call
 * before converting.
 */
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;
using Core;

namespace DigiRakuIF
{
    public class ScorerIF
    {
        /// <summary>
        /// Set once in the constructor; every method in the class depends on it.
        /// </summary>
        private ScorerEntity scorerEntity;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="scannedDataConnectionString">スキャン読込データのデータソース</param>
        /// <param name="dataUnitID">スキャン読込データのDataUnitID</param>
        public ScorerIF(string scannedDataConnectionString, long dataUnitID)
        {
            this.scorerEntity = new ScorerEntity(scannedDataConnectionString, dataUnitID);
        }

        /// <summary>
        /// keyNumberColumnNameList is filled by the entity and returned through out alongside the
        /// table.
        /// </summary>
        public DataTable GetScorerTable(out List<string> keyNumberColumnNameList)
        {
            return scorerEntity.CreateScorerTable(out keyNumberColumnNameList);
        }

        /// <param name="sourceTable">CreateScorerTableで作成されたデータテーブル</param>
        /// <returns></returns>
        public DataTable CreateDisplayTable(DataTable sourceTable)
        {
            return this.scorerEntity.CreateDisplayTable(sourceTable);
        }

        public List<ScorerData> GetListBoxItem()
        {
            return scorerEntity.GetSubUser();
        }


        /// <param name="scorerTable"></param>
        /// <param name="bgWorker">BGWorkerCustom</param>
        public void UpdateData(DataTable scorerTable, BackgroundWorkerCustom bgWorker = null)
        {
            // bgWorker defaults to null, so the update can run without a worker.
            scorerEntity.UpdateData(scorerTable, bgWorker);
        }

        /// <summary>
        /// 要修正設定反映
        /// </summary>
        /// <returns>要修正設定を反映したか</returns>
        public bool ExistCorrected()
        {
            return this.scorerEntity.ExistCorrected();
        }

        /// <summary>
        /// 事前採点者設定の結果を採点者設定に反映する
        /// </summary>
        /// <param name="questionSettingEntity">問題設定エンティティ</param>
        /// <returns></returns>
        public DataTable PreScorerSettingConvertToScorerSetting(QuestionSetting.QuestionSettingEntity questionSettingEntity)
        {
            List<string> keyColumnName_i; //Entityの中でOut用に使っているのでここでは受取らない
            // Arguments are evaluated left to right, so GetScorerTable runs before GetListBoxItem;
            // each call queries fresh, and the key column list it returns is dropped.
            return this.scorerEntity.PreScorerSettingConvertToScorerSetting(questionSettingEntity, GetScorerTable(out keyColumnName_i), GetListBoxItem());
        }

        /// <summary>
        /// 採点者一覧出力用ListBoxItem
        /// </summary>
        public struct ListBoxItem
        {
            public long ScorerID { get; set; }
            public string ScorerName { get; set; }

            public ListBoxItem(long scorerID, string scorerName)
            {
                ScorerID = scorerID;
                ScorerName = scorerName;
            }

            /// <summary>
            /// Formats as name followed by the ID in parentheses, e.g. ScorerName Scorer1 and
            /// ScorerID 12 give Scorer1(12); a null name gives (12).
            /// </summary>
            public override string ToString()
            {
                return ScorerName + "(" + ScorerID.ToString() + ")";
            }
        }
    }
}
