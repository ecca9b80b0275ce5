/*
 * Reads and sets scoring tag colours by image file name, then saves them through one ScoringTagBL
 * built in the constructor. The business object is tied to a connection, a column, a licence
 * number and a parent data unit.
 */
using Definition;
using DigiRakuBL;
using DigiRakuCore;
using System.Collections.Generic;

namespace DigiRakuIF
{
    public class ScoringTagIF
    {
        /// <summary>
        /// Created once in the constructor and shared by every call, so colours set here are the
        /// ones SaveToDB writes.
        /// </summary>
        private ScoringTagBL scoringTagBL = null;

        public ScoringTagIF(string connectionString, string columnName, string lisenceNumber, long parentDataUnit)
        {
            this.scoringTagBL = new ScoringTagBL(connectionString, columnName, 
                lisenceNumber, parentDataUnit);
        }

        /// <summary>
        /// Keyed by file name; the setter below takes the same key.
        /// </summary>
        public DigiRakuCore.ScoringTagColors.ScoringTagColorEnum GetScoringTagColor(string fileName)
        {
            return this.scoringTagBL.GetScoringTagColor(fileName);
        }

        public string GetQuestionName()
        {
            return this.scoringTagBL.GetScoringTagQuestionName();
        }

        public void SetScoringTagColor(string fileName, DigiRakuCore.ScoringTagColors.ScoringTagColorEnum color)
        {
            this.scoringTagBL.SetScoringTagColor(fileName, color);
        }

        public void SaveToDB()
        {
            this.scoringTagBL.SaveToDB();
        }

        /// <summary>
        /// DBへ保存する際に追加された採点タグのIDを取得する
        /// </summary>
        /// <returns></returns>
        public List<long> GetInsertScoringTagIDList()
        {
            // Per its summary this returns IDs added during a save, so it is read after SaveToDB.
            return this.scoringTagBL.GetInsertScoringTagIDList();
        }
    }
}
