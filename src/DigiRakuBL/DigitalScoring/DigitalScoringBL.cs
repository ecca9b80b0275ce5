/*
 * Groups static scoring helpers that share no state. Some convert between a numeric score and the
 * text shown in a grid cell, using the same three symbols in opposite directions. Others remember
 * a display scale per part size in an XML file, with the reader and writer sharing one layout and
 * a 200-unit size tolerance. One clears a question's added or deducted points across the scanned
 * data, the stamp files and the stamp images. The rest are thin wrappers that open a DAO, run one
 * check or update, and dispose it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CommonXDAO;
using System.IO;
using Core;

namespace DigitalScoring
{
    public class DigitalScoringBL
    {
        /// <summary>
        /// A null score becomes an empty cell. Example with allocationCorrect 5: a score of 5 or
        /// more gives symbolCorrect, 0 or below gives symbolIncorrect, and 2.5 gives symbolPartial
        /// followed by "2.5".
        /// </summary>
        public static string CreateScoreToCellValue(decimal? score, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect)
        {
            if (!score.HasValue)
            {
                return "";
            }
            else
            {
                if (score >= allocationCorrect)
                {
                    return symbolCorrect;
                }
                else if (score <= 0)
                {
                    return symbolIncorrect;
                }
                else
                {
                    return symbolPartial + score.ToString();
                }
            }
        }


        /// <summary>
        /// Reverses CreateScoreToCellValue. Anything from the first '[' on is dropped before
        /// matching. Symbols are tried in the order correct, incorrect, partial, so a cell
        /// containing several takes the first that matches. Example with allocationCorrect 5 and
        /// symbolPartial "P": "P3[x]" becomes "P3", then "3", giving 3, while "P7" gives 5 because
        /// partial scores are capped at the allocation. Text matching none of the symbols gives
        /// null.
        /// </summary>
        public static decimal? CreateCellValueToScore(string cellValue, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect)
        {
            if (cellValue == null)
            {
                return null;
            }
            else
            {
                if (cellValue.Contains('['))
                {
                    cellValue = cellValue.Substring(0, cellValue.IndexOf('['));
                }
                if (cellValue.Contains(symbolCorrect))
                {
                    return allocationCorrect;
                }
                else if (cellValue.Contains(symbolIncorrect))
                {
                    return 0;
                }
                else if (cellValue.Contains(symbolPartial))
                {
                    // What remains after the partial symbol is removed must parse as a decimal, or
                    // Decimal.Parse throws.
                    decimal score = Decimal.Parse(cellValue.Replace(symbolPartial, ""));
                    if (allocationCorrect < score)
                    {
                        return allocationCorrect;
                    }
                    else
                    {
                        return score;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks up a saved scale for a part size. Sizes are multiplied by 100 and rounded to match
        /// the stored integers, and a row counts only if both its width and its height lie within
        /// 200 of the request. A missing file, or no row in range, gives null.
        /// </summary>
        public static double? GetScaleFromFile(string scaleFilePath, double partWidth, double partHeight)
        {
            //ファイルから読み込み
            DataTable scaleListTable = new DataTable();
            if (scaleFilePath != null && File.Exists(scaleFilePath))
            {
                scaleListTable.ReadXml(scaleFilePath);
                int getPartWidth = (int)Math.Round(partWidth * 100);
                int getPartHeight = (int)Math.Round(partHeight * 100);
                int close = int.MaxValue;
                int closeRow = -1;
                for (int i = 0; i < scaleListTable.Rows.Count; i++)
                {
                    DataRow row = scaleListTable.Rows[i];
                    int widthDiff = Math.Abs(Convert.ToInt32(row["PartWidth"]) - getPartWidth);
                    int heightDiff = Math.Abs(Convert.ToInt32(row["PartHeight"]) - getPartHeight);
                    if (widthDiff <= 200 && heightDiff <= 200)
                    {
                        // The smallest sum of differences wins, and a tie keeps the earlier row.
                        // Example: asking for 10.00 x 8.00 (1000, 800) with rows 1100x800 and
                        // 1020x790 picks the second, with a sum of 30 against 100.
                        int sum = widthDiff + heightDiff;
                        if (sum < close)
                        {
                            closeRow = i;
                            close = sum;
                        }
                    }
                }
                if (closeRow >= 0)
                {
                    return Convert.ToDouble(scaleListTable.Rows[closeRow]["Scale"]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stores a scale for a part size in the same file. Unlike the reader, it overwrites the
        /// scale on every row within 200 of the size, not just the closest, and appends a new row
        /// only when none is in range. When the file does not exist, it builds a table with three
        /// text columns holding just the new row.
        /// </summary>
        public static void SetScaleToFile(string scaleFilePath, double partWidth, double partHeight, double scale)
        {
            DataTable scaleListTable = new DataTable();
            if (scaleFilePath != null && File.Exists(scaleFilePath))
            {
                scaleListTable.ReadXml(scaleFilePath);
                int getPartWidth = (int)Math.Round(partWidth * 100);
                int getPartHeight = (int)Math.Round(partHeight * 100);
                bool isHitRow = false;

                foreach(DataRow row in scaleListTable.Rows)
                {
                    int widthDiff = Math.Abs(Convert.ToInt32(row["PartWidth"]) - getPartWidth);
                    int heightDiff = Math.Abs(Convert.ToInt32(row["PartHeight"]) - getPartHeight);
                    if (widthDiff <= 200 && heightDiff <= 200)
                    {
                        row["Scale"] = scale;
                        isHitRow = true;
                    }
                }
                if(!isHitRow)
                {
                    var partWidthStr = getPartWidth.ToString("0");
                    var partHesightStr = getPartHeight.ToString("0");
                    DataRow newRow = scaleListTable.NewRow();
                    newRow.SetField("PartWidth", partWidthStr);
                    newRow.SetField("PartHeight", partHesightStr);
                    newRow.SetField("Scale", scale.ToString());
                    scaleListTable.Rows.Add(newRow);
                }
            }
            else
            {
                // WriteXml on a DataTable needs a table name, so it is set before writing.
                scaleListTable.TableName = "ScaleTable";
                scaleListTable.Columns.Add("PartWidth", typeof(String));
                scaleListTable.Columns.Add("PartHeight", typeof(String));
                scaleListTable.Columns.Add("Scale", typeof(String));
                var partWidthStr = Math.Round((decimal)(partWidth * 100)).ToString("0");
                var partHesightStr = Math.Round((decimal)(partHeight * 100)).ToString("0");
                DataRow newRow = scaleListTable.NewRow();
                newRow.SetField("PartWidth", partWidthStr);
                newRow.SetField("PartHeight", partHesightStr);
                newRow.SetField("Scale", scale.ToString());
                scaleListTable.Rows.Add(newRow);
            }
            // Writing the schema with the data lets ReadXml rebuild the same columns next time.
            // The whole file is rewritten on each call.
            scaleListTable.WriteXml(scaleFilePath, XmlWriteMode.WriteSchema);
        }


        /// <summary>
        /// Removes what is recorded for the given questions' point additions and deductions. Every
        /// .stamp file in the image directory is loaded first. Then, for each nonzero id found in
        /// the question table, the column named after the question is cleared, stamps whose Remark
        /// equals that name are dropped from memory, and matching stamp images are deleted. The
        /// scanned data is written once, individual cell values are removed per question, and only
        /// then are the stamp files written back. questionIDs is enumerated twice, so it must yield
        /// the same ids each time.
        /// </summary>
        public static void ClearPointAdditionDeductionData(IEnumerable<long> questionIDs,
            string connectionStringScannedData
            , long parentID
            , BaseDAO.DBType dbType
            , Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity,
            string imageFileSaveDirectory)
        {
            var scannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connectionStringScannedData,
                parentID,
                dbType,
                true,
                false,
                false);
            var dtQuestion = questionSettingEntity.QuestionDt;
            var stampFileArr = Directory.GetFiles(imageFileSaveDirectory, "*.stamp");
            // Filled in the same order as stampFileArr, so index i in both lists refers to the
            // same file when saving at the end.
            var stampEntityListArr = new List<DigiRakuCore.StampDataEntity>();
            foreach (var file in stampFileArr)
            {
                DigiRakuCore.StampDataEntity stampDataEntity = new DigiRakuCore.StampDataEntity();
                stampDataEntity.LoadStampData(file);
                stampEntityListArr.Add(stampDataEntity);
            }

            var hitRecords = new List<DataRow>();
            foreach (var questionID in questionIDs)
            {
                if (questionID != 0)
                {
                    var foundRecords = dtQuestion.AsEnumerable().Where(r => Convert.ToInt64(r["QUESTIONID"]) == questionID);
                    if (foundRecords.Count() > 0)
                    {
                        // When several rows share the id, only the first row's name is used.
                        string targetColumnName = foundRecords.First().Field<string>("QUESTIONNAME");

                        //CELLDATAから削除
                        scannedDataEntity.ClearCellValue(targetColumnName);


                        //スタンプレコードの削除し、ファイルに保存
                        foreach (var stampEntity in stampEntityListArr)
                        {
                            // Walking backwards keeps the indexes valid while RemoveAt shifts
                            // later entries down.
                            for (int j = stampEntity.stampDataList.Count - 1; j >= 0; j--)
                            {
                                if (stampEntity.stampDataList[j].GetProperty("Remark") == targetColumnName)
                                {
                                    stampEntity.stampDataList.RemoveAt(j);
                                }
                            }
                        }

                        //StampイメージのファイルをCellNameでワイルドカードして削除
                        
                        var files = Directory.GetFiles(imageFileSaveDirectory, $"*_{targetColumnName}_stamp.png");
                        foreach(var deleteFile in files)
                        {
                            // Delete failures are ignored, so a locked image is left in place and
                            // the loop moves on to the next file.
                            try
                            {
                                File.Delete(deleteFile);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            // A single database write covers all the cleared columns, after the loop.
            scannedDataEntity.UpdateDataBase();

            using (var questionDAO = new Question(connectionStringScannedData, BaseDAO.DBType.SQLite))
            {
                // Unlike the first loop, a zero id is not skipped here. It only has an effect if
                // the question table holds a row with that id.
                foreach (var questionID in questionIDs)
                {
                    var foundRecords = dtQuestion.AsEnumerable().Where(r => Convert.ToInt64(r["QUESTIONID"]) == questionID);
                    if (foundRecords.Count() > 0)
                    {
                        string targetColumnName = foundRecords.First().Field<string>("QUESTIONNAME");
                        Definition.QuestionSetting.QuestionSettingEntity.RemoveIndividualCellValue(questionDAO, parentID, targetColumnName);
                    }
                }
            }
            for (int i = 0; i < stampFileArr.Length; i++)
            {
                var file = stampFileArr[i];
                // Writes each stamp file back, including files that had no matching stamps.
                stampEntityListArr[i].SaveStampData(file);
            }
            
        }


        /// <summary>
        /// Adds the sheet order column and creates the advanced scorer view when they are absent,
        /// so the check that follows can rely on both. A call can therefore change the database
        /// schema.
        /// </summary>
        public static bool CheckAdvancedScorerSetting(string connectionString, long dataUnitID)
        {
            using (var dao = new ScorerDAO(connectionString))
            {
                if (!dao.ExistSheetOrderNumberColumn())
                {
                    dao.AddSheetOrderNumberColumn();
                }

                if (!dao.ExistAdvancedQuestionScorerView())
                {
                    dao.CreateAdvancedQuestionScorerView();
                }

                return dao.CheckAdvancedScorerSetting(dataUnitID);
            }

        }

        public static bool CheckScorerSetting(string connectionString, long dataUnitID)
        {
             using (var dao = new ScorerDAO(connectionString))
            {
                return dao.CheckScorerSetting(dataUnitID);
            }
        }

        /// <summary>
        /// A null result is passed through unchanged. CheckChangeOldVersion treats it as not false.
        /// </summary>
        public static bool? CheckUseDistributedScoring(string connectionString, long dataUnitID)
        {
            using (var dao = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                return dao.CheckUseDistributedScoring(dataUnitID);
            }
        }

        public static void UnSetUseDistributedScoring(string connectionString, long dataUnitID)
        {
            using (var dao = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                dao.UnSetUseDistributedScoring(dataUnitID);
            }
        }

        public static bool? CheckIsPermitNotScoring(string connectionString, long dataUnitID)
        {
            using (var dao = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                return dao.CheckIsPermitNotScoring(dataUnitID);
            }
        }

        public static void InsertDataUnitOption(string connectionString, long dataUnitID, string dataunitOptionName, string dataUnitOptionType)
        {
            using (var dao = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                dao.InsertDataUnitOption(dataUnitID, dataunitOptionName, dataUnitOptionType);
            }
        }

        public static void UpdateDataUnitOption(string connectionString, long dataUnitID, string dataunitOptionName, string newDataUnitOptionType)
        {
            using (var dao = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                dao.UpdateDataUnitOption(dataUnitID, dataunitOptionName, newDataUnitOptionType);
            }
        }

        /// <summary>
        /// Returns true only when distributed scoring is explicitly off and a scorer setting
        /// exists. Example: false with a setting gives true, while null with a setting gives false,
        /// because a null bool? is not equal to false.
        /// </summary>
        public static bool CheckChangeOldVersion(string connectionString, long dataUnitID)
        {
            //旧バージョンからの無刷新添削設定切替の場合は、true。 それ以外の場合はfalseを返す。
            bool? useDistributedScoring = DigitalScoringBL.CheckUseDistributedScoring(connectionString, dataUnitID);
            bool hasScorerSetting = DigitalScoringBL.CheckScorerSetting(connectionString, dataUnitID);

            if (useDistributedScoring == false && hasScorerSetting)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool CheckPreScorerSetting(string connectionString, long dataUnitID)
        {
            using (var dao = new ScorerDAO(connectionString))
            {
                return dao.CheckPreScorerSetting(dataUnitID);
            }
        }

        /// <summary>
        /// Runs both removals on the same DAO for the given sheet order number. The second removal
        /// also takes the data unit id.
        /// </summary>
        public static void RemoveIndividualCellValueFrameLessUnlockSheet(string connectionString, long imageFileOrderNumber, long dataunitID)
        {
            using (var dao = new ScorerDAO(connectionString))
            {
                dao.RemoveIndividualCellValueFrameLessUnlockSheet(imageFileOrderNumber);
                dao.RemoveIndividualCellValueAdministratorFrameLessUnlockSheet(dataunitID, imageFileOrderNumber);
            }
        }
    }
}
