/*
 * Keeps one question column's scoring-tag colours for a licence number in memory as a DataTable,
 * loaded when the object is built and keyed by file name. Reads and colour changes work only on
 * that table. Nothing reaches the database until SaveToDB hands the whole table to the data layer,
 * after which the ids of the inserted rows can be read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DigiRakuDAO;
using DigiRakuCore;

namespace DigiRakuBL
{
    public class ScoringTagBL
    {
        /// <summary>
        /// Loaded once in the constructor. Rows carry FileName, ColumnName, LisenceNumber and
        /// Color, with Color written as the numeric colour value in text form.
        /// </summary>
        private DataTable scoringTagTable;
        private string connectionString;
        private string columnName;
        private string lisenceNumber;
        private long parentDataUnit;
        /// <summary>
        /// Null until SaveToDB has run.
        /// </summary>
        private List<long> insertScoringTagIDList;
        public ScoringTagBL(string connectionString, string columnName, string lisenceNumber, long parentDataUnit)
        {
            this.connectionString = connectionString;
            this.columnName = columnName;
            this.lisenceNumber = lisenceNumber;
            this.parentDataUnit = parentDataUnit;
            using (ScoringTagDAO scoringTagDAO = new ScoringTagDAO(connectionString, parentDataUnit))
            {
                scoringTagTable = scoringTagDAO.GetScoringTagTable(columnName, lisenceNumber);
            }
        }

        public ScoringTagColors.ScoringTagColorEnum GetScoringTagColor(string fileName)
        {
            // The lookup matches the FileName text exactly and takes the first matching row.
            var dataRow = scoringTagTable.AsEnumerable().FirstOrDefault(r => r["FileName"].ToString() == fileName);
            if (dataRow == null)
            {
                return ScoringTagColors.ScoringTagColorEnum.none;
            }
            else
            {
                // Color text such as "2" goes through Convert.ToInt64 and is cast back to the
                // enum.
                return (ScoringTagColors.ScoringTagColorEnum)Convert.ToInt64(dataRow["Color"]);
            }
        }

        public void SetScoringTagColor(string fileName, ScoringTagColors.ScoringTagColorEnum color)
        {
            var dataRow = scoringTagTable.AsEnumerable().FirstOrDefault(r => r["FileName"].ToString() == fileName);
            if (dataRow == null)
            {
                // Choosing none for an untagged file adds no row, so the table only gains rows
                // for real colours.
                if(color != ScoringTagColors.ScoringTagColorEnum.none)
                {
                    var newRow = scoringTagTable.NewRow();
                    newRow["FileName"] = fileName.ToString();
                    newRow["ColumnName"] = columnName;
                    newRow["LisenceNumber"] = lisenceNumber;
                    newRow["Color"] = ((long)color).ToString();
                    scoringTagTable.Rows.Add(newRow);
                }
            }
            else
            {
                // Compares the text forms, so an unchanged colour is not written to the row again.
                if (dataRow["Color"].ToString() != ((long)color).ToString())
                {
                    dataRow["Color"] = ((long)color).ToString();
                }
            }
        }

        public string GetScoringTagQuestionName()
        {
            return columnName;
        }

        public void SaveToDB()
        {
            using (ScoringTagDAO scoringTagDAO = new ScoringTagDAO(connectionString, parentDataUnit))
            {
                // Replaces the stored id list with the one the data layer reports after this save.
                scoringTagDAO.SaveScoringTag(scoringTagTable);
                insertScoringTagIDList = scoringTagDAO.InsertScoringTagIDList;
            }
        }

        public List<long> GetInsertScoringTagIDList()
        {
            return insertScoringTagIDList;
        }
    }
}
