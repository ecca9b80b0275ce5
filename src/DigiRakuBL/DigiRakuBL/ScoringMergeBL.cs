/*
 * Merges several graders' scoring results for one data unit into one result per answer sheet and
 * question, and serves that merged view to a results screen. The constructor loads the individual
 * results into a table and a dictionary keyed by (user serial number, sheet order number, question
 * name). It also loads the administrator table and the question group rows, and only then calls
 * CreateTable. CreateAdoptedCellValue combines one cell's grader values, rewrites the merged and
 * adopted flags, and counts conflicts that ExistMergeError reports later. SetCellValue records a
 * chosen value. SaveIndividualCellValue writes the individual rows and the administrator table
 * back, then calls UpdateDataBase on the scanned data entity.
 */
using Core;
using CommonXDAO;
using Definition;
using Definition.QuestionSetting;
using DigiRakuDAO;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigiRakuBL
{
    /// <summary>
    /// 採点結果画面のビジネスロジック（各科目共通）
    /// </summary>
    public partial class ScoringMergeBL
    {
        /// <summary>
        /// Supplies the groups, image files, pages and cells looked up throughout. SetCellValue
        /// writes chosen values into it, and SaveIndividualCellValue finishes by calling its
        /// UpdateDataBase.
        /// </summary>
        private ScannedDataEntity scannedDataEntity;
        /// <summary>
        /// Supplies the ConnectionString and DataUnitID for the scanned-data DAO opened here, and
        /// the DATAUNITID written on new administrator rows.
        /// </summary>
        private ScorerEntity scorerEntity;

        /// <summary>
        /// 個別採点結果を保持するテーブル
        /// </summary>
        DataTable individualCellValueTable;
        /// <summary>
        /// 個別採点結果を保持する辞書
        /// </summary>
        Dictionary<Tuple<string, long, string>, IndividualCellValueItem> individualCellValueDict;

        /// <summary>
        /// One row per cell, matched on groupID and imageFileOrderNumber, holding cellValue and the
        /// merged and adopted flags as the strings produced by bool.ToString. New rows are appended
        /// by AddNewRowForIndividualCellValueAdminTable, and the whole table is saved by
        /// UpdateIndividualCellValueAdministrator in SaveIndividualCellValue.
        /// </summary>
        DataTable individualCellValueAdminTable;

        /// <summary>
        /// 採点結果画面に表示するテーブルの値を保持する
        /// </summary>
        DataTable scoringMergeTable;

        /// <summary>
        /// 採点結果画面に表示するテーブル
        /// </summary>
        DataTable displayTable;
        /// <summary>
        /// Each question column carries the ExtendedProperties "SCORINGTYPE" and "SCORE", which
        /// GetScoringType and GetScores read by question name.
        /// </summary>
        DataTable scorerTable;

        /// <summary>
        /// Raised by CreateAdoptedCellValue each time a new competing value brings adoptedNum to 2
        /// or more, so a single cell can add more than one. Clearing a cell's error in SetCellValue
        /// leaves this count unchanged, so ExistMergeError keeps reporting it.
        /// </summary>
        int errorCount_Conflict;
        /// <summary>
        /// Zeroed in the constructor and read by ExistMergeError together with the conflict count.
        /// </summary>
        int errorCount_NotScoring;

        /// <summary>
        /// Maps (sheet order number, column name) to the (data folder user id, user name) pairs
        /// that addNotScoringDict appends. RemoveNotScoringUser drops a whole key, and
        /// GetNotScoringUserNameList flattens every list.
        /// </summary>
        Dictionary<Tuple<long, string>, List<Tuple<string, string>>> notScoringDict;

        /// <summary>
        /// Any non-null value, true or false, makes GetIndividualCellValue drop the rows whose
        /// userSerialNumber is "0000000". Null keeps them.
        /// </summary>
        private bool? useDistributedScoring;

        /// <summary>
        /// Rows from GetQUESTIONTABLEGROUPOWNER, queried with the data unit ID converted to a
        /// string.
        /// </summary>
        DataTable questionGroupDt;

        /// <summary>
        /// 採点結果を突き合わせる
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="scorerEntity"></param>
        /// <param name="scoringConfirmerIF"></param>
        /// <param name="useDistributedScoring"></param>
        public ScoringMergeBL(ScannedDataEntity scannedDataEntity, ScorerEntity scorerEntity, CommonConfirmerIF.ScoringConfirmerIF scoringConfirmerIF, bool? useDistributedScoring)
        {
            //スキャンデータEntity
            this.scannedDataEntity = scannedDataEntity;
            //採点データEntity
            this.scorerEntity = scorerEntity;

            // The counters and the dictionary are reset before CreateTable runs at the end of the
            // constructor, so they reflect only this construction.
            errorCount_Conflict = 0;
            errorCount_NotScoring = 0;
            notScoringDict = new Dictionary<Tuple<long, string>, List<Tuple<string, string>>>();

            this.useDistributedScoring = useDistributedScoring;
            // Both reads share this DAO, which is disposed at the end of the block. The tables it
            // returns stay in fields for the object's lifetime.
            using (ScannedDataDAO sdDao = new ScannedDataDAO(scorerEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, false))
            {
                //個別採点結果をdictに書き込む。
                GetIndividualCellValue(sdDao, this.scorerEntity.DataUnitID, useDistributedScoring);

                //個別採点結果管理テーブルを取得する。
                individualCellValueAdminTable = sdDao.GetIndividualCellValueAdministrator(this.scorerEntity.DataUnitID);
            }

            // The question DAO uses the scanned data entity's connection string, not the scorer
            // entity's.
            using (Question questionDao = new Question(this.scannedDataEntity.GetConnectionString(), Core.BaseDAO.DBType.SQLite))
            {
                questionGroupDt = questionDao.GetQUESTIONTABLEGROUPOWNER(this.scorerEntity.DataUnitID.ToString());
            }

            //採点結果テーブルを作る
            CreateTable(scannedDataEntity, scorerEntity, scoringConfirmerIF, useDistributedScoring);
        }

        /// <summary>
        /// 指定したDataUnitIDの個別採点結果テーブルをIndividualCellValueTableに取ってくる
        /// </summary>
        /// <param name="dao"></param>
        /// <param name="dataUnitID"></param>
        private void GetIndividualCellValue(ScannedDataDAO dao, long dataUnitID, bool? useDistributedScoring)
        {
            // The current license serial number is passed to the query together with the data unit
            // ID.
            var license = Definition.License.License.GetLicense();
            individualCellValueTable = dao.GetIndividualCellValue2(dataUnitID, license.SerialNumber);

            // The rows are filtered before the dictionary is built, so removed rows never become
            // IndividualCellValueItem entries.
            if (useDistributedScoring != null)
            {
                //再採点
                for (int i = 0; i < individualCellValueTable.Rows.Count;)
                {
                    if (individualCellValueTable.Rows[i]["userSerialNumber"].ToString() == "0000000")
                    {
                        individualCellValueTable.Rows.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            // Add throws ArgumentException if two rows share the same (user serial number, sheet
            // order number, question name), so each grader has at most one item per cell.
            individualCellValueDict = new Dictionary<Tuple<string, long, string>, IndividualCellValueItem>();
            foreach (DataRow row in individualCellValueTable.Rows)
            {
                IndividualCellValueItem item = new IndividualCellValueItem(row);
                string userSerialnumber = item.UserSerialNumber;
                long sheetOrderNumber = item.SheetOrderNumber;
                string questionName = item.QuestionName;
                Tuple<string, long, string> key = new Tuple<string, long, string>(userSerialnumber, sheetOrderNumber, questionName);
                individualCellValueDict.Add(key, item);
            }
        }

        /// <summary>
        /// 採点結果を画像に反映させる
        /// </summary>
        public void SaveIndividualCellValue()
        {
            // Each individual row whose displayName is a column of scoringMergeTable is matched to
            // that sheet's merge cell. Only cells without errors produce an insert-or-replace
            // query. The queries run together, then the administrator table is saved.
            using (ScannedDataDAO sdDao = new ScannedDataDAO(scorerEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, false))
            {
                List<string> queryList = new List<string>();

                foreach (DataRow row in individualCellValueTable.Rows)
                {
                    long sheetOrderNumber = Convert.ToInt64(row["sheetOrderNumber"]);
                    string displayName = row["displayName"].ToString();

                    if (scoringMergeTable.Columns.Contains(displayName))
                    {
                        MergeTableItem? item = null;
                        // Every merge row is scanned with no early exit, so if several rows share
                        // a sheet order number, the last one's cell is used.
                        foreach (DataRow mergeRow in scoringMergeTable.Rows)
                        {
                            if (Convert.ToInt64(mergeRow["SHEETORDERNUMBER"]) == sheetOrderNumber)
                            {
                                // MergeTableItem is a struct, so this is a copy. Its
                                // individualCellValueItemList still refers to the same list as the
                                // stored cell.
                                item = ((MergeTableItem)mergeRow[displayName]);
                            }
                        }
                        MergeTableItem? item2 = item;
                        // The comparison is exact equality with NoError, so a cell carrying any
                        // flag is skipped and its stored rows keep their previous state.
                        if ((item2 != null) && ((int)(item.Value.mergeError) == (int)(Enums.MergeErrorEnum.NoError)))
                        {
                            string userSerialNumber = row["userSerialNumber"].ToString();
                            foreach (IndividualCellValueItem merged_someoneItem in item.Value.individualCellValueItemList)
                            {
                                // The break statements mean only the first item with this grader's
                                // serial number produces a query.
                                if (merged_someoneItem.UserSerialNumber == userSerialNumber)
                                {
                                    //<編集後の個別採点行> = Null
                                    if (merged_someoneItem.IndividualCellValueRow == null)
                                    {
                                        long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                                        long groupID = Convert.ToInt64(row["groupID"]);
                                        // Single quotes are doubled so the text can sit inside the
                                        // SQL string literal that
                                        // MakeQuery_InsertOrReplaceIndividualCellValue builds.
                                        string cellValue = row["cellValue"].ToString().Replace("'", "''");
                                        long cellState = Convert.ToInt64(row["cellState"]);
                                        string note = row["note"].ToString().Replace("'", "''");
                                        bool merged2 = merged_someoneItem.Merged;
                                        bool adopted2 = merged_someoneItem.Adopted;

                                        //個別採点行を保存するクエリ
                                        //InsertOrReplace():同一カラムのデータがすでに存在している場合にはデータを上書き
                                        queryList.Add(sdDao.MakeQuery_InsertOrReplaceIndividualCellValue(userSerialNumber, imageFileOrderNumber,
                                            groupID, cellValue, cellState, note, merged2, adopted2));


                                        break;
                                    }

                                    //<編集後の個別採点行> <> IndividualCellValue
                                    else
                                    {
                                        // When the item has an edited row, the flags are read from
                                        // this row's own merged and adopted columns instead of the
                                        // item.
                                        long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                                        long groupID = Convert.ToInt64(row["groupID"]);
                                        string cellValue = row["cellValue"].ToString().Replace("'", "''");
                                        long cellState = Convert.ToInt64(row["cellState"]);
                                        string note = row["note"].ToString().Replace("'", "''");
                                        // Convert.ToBoolean on these strings accepts "True" or
                                        // "False" in any case and throws FormatException on any
                                        // other text.
                                        bool merged2 = Convert.ToBoolean(row["merged"]);
                                        bool adopted2 = Convert.ToBoolean(row["adopted"]);

                                        //個別採点行を保存するクエリ
                                        queryList.Add(sdDao.MakeQuery_InsertOrReplaceIndividualCellValue(userSerialNumber, imageFileOrderNumber,
                                            groupID, cellValue, cellState, note, merged2, adopted2));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // 複数クエリの発行
                sdDao.ExecuteNonQuerys(queryList);

                //個別採点結果管理クエリ
                sdDao.UpdateIndividualCellValueAdministrator(individualCellValueAdminTable);
            }
            //取得元変更
            scannedDataEntity.UpdateDataBase();
        }

        /// <summary>
        /// Merges every grader's value for one cell and returns the distinct display values joined
        /// by "\n". A conflict is flagged once two or more values compete. For example, "○" and "○"
        /// give "○" with no error, while "○" and "×" give "○\n×" with SixnoZaflict set.
        /// </summary>
        private string CreateAdoptedCellValue(string oldAdoptedCellValue, List<IndividualCellValueItem> individualCellValueItemList, ref Enums.MergeErrorEnum mergeError)
        {
            #region 新マスタでの処理
            // Two parallel lists are kept: raw cell values, used for matching, and display values,
            // used for the returned text. adoptedNum counts competing candidates.
            List<string> tmp_cellValueList = new List<string>();
            List<string> tmp_displayCellValueList = new List<string>();
            int adoptedNum = 0;

            // The administrator row is found from the first item's sheet and question. With an
            // empty list it stays null, every loop is skipped, and the method returns "".
            DataRow individualCellValueAdminRow = null;
            if (individualCellValueItemList.Count > 0)
            {
                individualCellValueAdminRow = GetDataRowFromIndividualCellValueAdminTable(individualCellValueItemList[0].SheetOrderNumber, individualCellValueItemList[0].QuestionName);
            }

            // allMerged becomes false if the administrator row or any item is unmerged. isAdopted
            // ends true only when exactly one adopter is found.
            bool allMerged = true;
            bool isAdopted = false;

            //単独採点の人が判定
            if (individualCellValueAdminRow != null)
            {
                // The flags are stored as text. bool.Parse accepts "True" or "False" in any case
                // and throws on anything else, including the empty text of a DBNull.
                if (bool.Parse(individualCellValueAdminRow["adopted"].ToString()))
                {
                    isAdopted = true;
                    adoptedNum++;
                    tmp_cellValueList.Add(individualCellValueAdminRow["cellValue"].ToString());
                    tmp_displayCellValueList.Add(individualCellValueAdminRow["cellValue"].ToString());
                }

                if (!bool.Parse(individualCellValueAdminRow["merged"].ToString()))
                {
                    allMerged = false;
                }
            }

            // A second adopter sets isAdopted to false and stops the loop. Stopping early leaves
            // later items' merged flags unchecked, but the reset below then clears every flag
            // anyway.
            foreach (IndividualCellValueItem someoneItem in individualCellValueItemList)
            {
                if (someoneItem.Adopted)
                {
                    if (isAdopted)
                    {
                        isAdopted = false;
                        break;//二人以上採用になるのでエラー
                    }
                    isAdopted = true;
                    adoptedNum++;
                    tmp_cellValueList.Add(someoneItem.CellValue);
                    tmp_displayCellValueList.Add(someoneItem.DisplayCellValue);
                }

                if (!someoneItem.Merged)
                {
                    allMerged = false;
                }
            }

            //全員の判定終了時、採用者が決まってない又は採用者がいなかった場合
            if (allMerged == false || isAdopted == false)
            {
                // Reached when someone is unmerged or there is not exactly one adopter. All
                // earlier adoption is discarded, and every flag on the administrator row and the
                // items is set to false, so the next loop treats every item as a fresh candidate.
                // For example, two merged graders with one adopting "○" skip this reset and keep
                // ["○"] with adoptedNum 1.
                tmp_cellValueList.Clear();
                tmp_displayCellValueList.Clear();
                adoptedNum = 0;

                if (individualCellValueAdminRow != null)
                {
                    individualCellValueAdminRow["merged"] = false.ToString();
                    individualCellValueAdminRow["adopted"] = false.ToString();
                }

                foreach (IndividualCellValueItem someoneItem in individualCellValueItemList)
                {
                    someoneItem.Merged = false;
                    someoneItem.Adopted = false;
                }
            }

            List<IndividualCellValueItem> sameCellValueItemList = new List<IndividualCellValueItem>();

            bool adoptedComplete = false;
            //採用が決まってない
            if (individualCellValueAdminRow != null && !bool.Parse(individualCellValueAdminRow["merged"].ToString()))
            {
                //どちらが採用か選択済みの為、合致するアイテムまでループ
                string adminCol = individualCellValueAdminRow["cellValue"].ToString();

                //他のが全員未採用だとadoptedNum=0
                if (tmp_cellValueList.Count == 0)
                {
                    tmp_cellValueList.Add(adminCol);
                    tmp_displayCellValueList.Add(adminCol);
                    adoptedComplete = true;
                    adoptedNum++;
                }
                else if (tmp_cellValueList.Contains(adminCol))
                {
                    adoptedComplete = true;
                }
                else
                {
                    adoptedNum++;
                    tmp_cellValueList.Add(adminCol);
                    tmp_displayCellValueList.Add(adminCol);

                    // A differing administrator value adds a second candidate, which makes the
                    // cell a conflict.
                    if (adoptedNum >= 2)
                    {
                        mergeError |= Enums.MergeErrorEnum.Conflict;
                        ++errorCount_Conflict;
                    }
                }

            }

            // The first unmerged item becomes a candidate and joins sameCellValueItemList along
            // with later items of equal CellValue. For example, three row-backed graders with "○",
            // "○" and "×" give adoptedNum 2, set Conflict once, and return "○\n×".
            foreach (IndividualCellValueItem someoneItem in individualCellValueItemList)
            {
                if (!someoneItem.Merged)
                {
                    if (tmp_cellValueList.Count == 0)
                    {
                        tmp_cellValueList.Add(someoneItem.CellValue);
                        tmp_displayCellValueList.Add(someoneItem.DisplayCellValue);
                        sameCellValueItemList.Add(someoneItem);
                        adoptedNum++;
                    }
                    else if (tmp_cellValueList.Contains(someoneItem.CellValue))
                    {
                        sameCellValueItemList.Add(someoneItem);
                    }
                    else
                    {

                        // Only items with an edited row raise adoptedNum here. An item without one
                        // still adds its value to the text, so row-backed "○" plus row-less "×"
                        // gives "○\n×" with no conflict.
                        if (someoneItem.IndividualCellValueRow != null)
                        {
                            adoptedNum++;
                        }

                        tmp_cellValueList.Add(someoneItem.CellValue);
                        tmp_displayCellValueList.Add(someoneItem.DisplayCellValue);

                        if (adoptedNum >= 2)
                        {
                            mergeError |= Enums.MergeErrorEnum.Conflict;
                            ++errorCount_Conflict;
                        }
                    }
                }
            }

            // The test reads mergeError as passed in by reference, so a Conflict already set by
            // the caller also skips the flag updates.
            if ((mergeError & Enums.MergeErrorEnum.Conflict) == 0)
            {
                bool merged2 = false;
                // adoptedComplete is only ever set when the administrator row is non-null, so this
                // write cannot hit a null row.
                if (adoptedComplete)
                {
                    individualCellValueAdminRow["merged"] = true.ToString();
                    individualCellValueAdminRow["adopted"] = true.ToString();
                    merged2 = true;
                }

                // Row-backed items that agreed with the first candidate become merged. They are
                // also marked adopted only when the administrator's value settled the cell. Items
                // without an edited row keep their flags.
                foreach (IndividualCellValueItem someoneItem in sameCellValueItemList)
                {
                    if (someoneItem.IndividualCellValueRow != null)
                    {
                        someoneItem.Merged = true;
                        if (!merged2)
                        {
                            someoneItem.Adopted = false;
                        }
                        else
                        {
                            someoneItem.Adopted = true;
                            merged2 = true;
                        }
                    }
                }
            }

            // The display values are joined with "\n", and no separator is placed before the first
            // one.
            string returnStr = "";

            for (int lc = 0; lc < tmp_displayCellValueList.Count; lc++)
            {
                string cellValue = tmp_displayCellValueList[lc];
                if (lc > 0)
                {
                    returnStr += "\n";
                }
                returnStr += cellValue;
            }
            return returnStr;
            #endregion
        }

        /// <summary>
        /// Value stored in each question cell of scoringMergeTable. It is a struct, so reading it
        /// from a DataRow yields a copy, and changes must be assigned back, as SetCellValue does.
        /// </summary>
        private struct MergeTableItem
        {
            /// <summary>
            /// Each grader's item for this cell. An empty list makes GetCellColor return LightGray
            /// and keeps the cell out of GetScoringErrors.
            /// </summary>
            public List<IndividualCellValueItem> individualCellValueItemList;

            /// <summary>
            /// The scanned data cell row that GetTargetScannedDataRow returns and
            /// GetMergeScorerInfoList uses to find the image file and group.
            /// </summary>
            public ScannedDataCellValueItem adoptedCellValueItem;

            /// <summary>
            /// Flags combined with |= and tested with a bitwise &amp;.
            /// </summary>
            public Enums.MergeErrorEnum mergeError;

            /// <summary>
            /// A DataRow cell holding this struct therefore prints its error flags, not its values.
            /// </summary>
            public override string ToString()
            {
                return this.mergeError.ToString();
            }
        }

        /// <summary>
        /// Wraps one scanned data cell row. Each property re-reads and converts its column on every
        /// access, so a default instance with a null row throws on any property.
        /// </summary>
        private struct ScannedDataCellValueItem
        {
            public DataRow ScannedDataCellValueRow { get; private set; }

            public ScannedDataCellValueItem(DataRow scannedDataCellValueRow)
            {
                // Assigning a fresh default to this first clears every field, which lets the
                // auto-property setter be called inside the struct constructor.
                this = new ScannedDataCellValueItem();
                ScannedDataCellValueRow = scannedDataCellValueRow;
            }

            public long ImageFileOrderNumber { get { return Convert.ToInt64(ScannedDataCellValueRow["imageFileOrderNumber"]); } }
            public long GroupID { get { return Convert.ToInt64(ScannedDataCellValueRow["groupID"]); } }
            public string CellValue { get { return ScannedDataCellValueRow["cellValue"].ToString(); } }
            /// <summary>
            /// cellState is converted through long, and a number with no matching member is kept as
            /// an unnamed enum value.
            /// </summary>
            public Definition.Enums.CorrectStateType CellState { get { return (Definition.Enums.CorrectStateType)Convert.ToInt64(ScannedDataCellValueRow["cellState"]); } }
        }

        /// <summary>
        /// 採点結果テーブルを取得する
        /// </summary>
        /// <returns>表示用の採点結果テーブル</returns>
        public DataTable GetDisplayTable()
        {
            // Returns the field's own instance, which SetCellValue keeps updating after it is
            // handed out.
            return displayTable;
        }

        /// <summary>
        /// 指定したセルの色を取得する
        /// </summary>
        /// <param name="rowIndex">行数</param>
        /// <param name="columnIndex">列数</param>
        /// <returns></returns>
        public Color GetCellColor(int rowIndex, int columnIndex)
        {
            // The display column is mapped to scoringMergeTable by name, so both tables must share
            // column names and row order.
            string columnName = displayTable.Columns[columnIndex].ColumnName;
            
            // A Conflict cell with graders is Green and a cell with graders otherwise White. A
            // cell with no graders is LightGray, a non-struct value in a struct column is Gray,
            // and any other column type is LightGray.
            if (scoringMergeTable.Columns[columnName].DataType == typeof(MergeTableItem))
            {
                if (scoringMergeTable.Rows[rowIndex][columnName] is MergeTableItem)
                {
                    MergeTableItem cell = (MergeTableItem)scoringMergeTable.Rows[rowIndex][columnName];
                    if (cell.individualCellValueItemList.Count > 0)
                    {
                        if ((cell.mergeError & Enums.MergeErrorEnum.Conflict) != 0)
                        {
                            return Colors.Green;
                        }
                        if ((cell.mergeError & Enums.MergeErrorEnum.Conflict) != 0)
                        {
                            return Colors.Yellow;
                        }
                        return Colors.White;
                    }
                    else
                    {
                        return Colors.LightGray;
                    }
                }
                else
                {
                    return Colors.Gray;
                }
            }
            return Colors.LightGray;
        }

        /// <summary>
        /// 入力するカラムの場所を取得する
        /// </summary>
        /// <returns>カラム名</returns>
        public List<string> GetKeyColumnNameList()
        {
            // Columns typed ScorerDataList or long are skipped, and the remaining columns'
            // ToString values are returned.
            List<string> keyColumnNameList = new List<string>();
            foreach (DataColumn col in scorerTable.Columns)
            {
                if (col.DataType != typeof(ScorerDataList) && col.DataType != typeof(long))
                {
                    keyColumnNameList.Add(col.ToString());
                }
            }
            return keyColumnNameList;
        }

        public long GetSheetOrderNumber(int displayRowIndex)
        {
            // The display row index is used directly on scoringMergeTable, which relies on both
            // tables having the same row order.
            return Convert.ToInt64(scoringMergeTable.Rows[displayRowIndex]["SHEETORDERNUMBER"]);
        }

        public string GetQuestionName(int displayColumnIndex)
        {
            return displayTable.Columns[displayColumnIndex].ColumnName;
        }

        public QuestionSettingEntity.ScoringTypeEnum GetScoringType(string questionName)
        {
            // The stored property is converted through Convert.ToInt64 before the cast. A missing
            // property gives Convert.ToInt64(null), which is 0.
            return (QuestionSettingEntity.ScoringTypeEnum)Convert.ToInt64(scorerTable.Columns[questionName].ExtendedProperties["SCORINGTYPE"]);
        }

        public string[] GetScores(string questionName)
        {
            // The scores are held as one comma-separated string, so "0,1,2" yields ["0", "1",
            // "2"].
            return scorerTable.Columns[questionName].ExtendedProperties["SCORE"].ToString().Split(',');
        }

        /// <summary>
        /// 対象のスキャンデータテーブルの行を取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public DataRow GetTargetScannedDataRow(int rowIndex, string questionName)
        {
            // Cells that do not hold a MergeTableItem, such as DBNull, yield null.
            if (scoringMergeTable.Rows[rowIndex][questionName] is MergeTableItem)
            {
                MergeTableItem mergeTableItem = (MergeTableItem)scoringMergeTable.Rows[rowIndex][questionName];
                return mergeTableItem.adoptedCellValueItem.ScannedDataCellValueRow;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// セルの値を変更する（ドラッグ用）
        /// </summary>
        public void SetCellValue(string columnName, int rowIndex, string newCellValue)
        {
            if (scoringMergeTable.Rows[rowIndex][columnName] is MergeTableItem)
            {
                // The error is cleared and merge state is read from the administrator row and
                // items. Every item is then marked merged unless a row-less item hits the check
                // below. The struct is written back and the new value pushed to the scanned data
                // and display tables.
                MergeTableItem mergeTableItem = (MergeTableItem)scoringMergeTable.Rows[rowIndex][columnName];
                mergeTableItem.mergeError = Enums.MergeErrorEnum.NoError;//エラー消し

                DataRow individualCellValueAdminRow = null;
                bool isAdopted = false;

                // バンドル判定
                bool allMerged = true;

                // 個数のチェック
                for (int i = 0; i < mergeTableItem.individualCellValueItemList.Count; i++)
                {
                    IndividualCellValueItem someoneItem = mergeTableItem.individualCellValueItemList[i];
                    if (i == 0)
                    {
                        // The administrator row is looked up once, from the first item, using the
                        // column name as the question name.
                        individualCellValueAdminRow = GetDataRowFromIndividualCellValueAdminTable(someoneItem.SheetOrderNumber, columnName);
                        if (individualCellValueAdminRow != null)
                        {
                            if (!bool.Parse(individualCellValueAdminRow["merged"].ToString()))
                            {
                                allMerged = false;
                            }

                            if (bool.Parse(individualCellValueAdminRow["adopted"].ToString()))
                            {
                                isAdopted = true;
                            }
                        
                        }
                    }

                    if (!someoneItem.Merged)
                    {
                        allMerged = false;
                    }

                    if (someoneItem.Adopted)
                    {
                        isAdopted = true;
                    }
                }

                for (int i = 0; i < mergeTableItem.individualCellValueItemList.Count; i++)
                {
                    IndividualCellValueItem someoneItem = mergeTableItem.individualCellValueItemList[i];
                    // A row-less item under judgeByUser or pointAddition needs everyone merged and
                    // one adopter. Otherwise ArgumentOutOfRangeException is thrown, leaving items
                    // earlier in the list marked merged but the cleared error not written back.
                    if (someoneItem.IndividualCellValueRow == null)
                    {
                        QuestionSettingEntity.ScoringTypeEnum scoringType = GetScoringType(columnName);
                        if ((scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser) || (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser) || (scoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition)
                            || (scoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition)
                            || (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser) || (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser) || (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
                            || (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser))
                        {
                            //取り消し線、○、×、-（マーク組み入れ済み）の場合
                            if (!allMerged || !isAdopted)
                            {
                                throw new ArgumentOutOfRangeException();
                            }
                        }
                        else
                        {
                            someoneItem.Merged = true;
                        }
                    }
                    else
                    {
                        someoneItem.Merged = true;
                    }
                }

                // The modified copy is assigned back, since the struct read above was detached
                // from the row.
                scoringMergeTable.Rows[rowIndex][columnName] = mergeTableItem;

                long sheetOrderNumber = GetSheetOrderNumber(rowIndex);
                // The sheet order number is narrowed to int for the scanned data entity.
                scannedDataEntity.SetCellValue(columnName, (int)sheetOrderNumber, newCellValue);
                displayTable.Rows[rowIndex][columnName] = newCellValue;
            }
        }

        public List<MergeScorerInfo> GetMergeScorerInfoList(
          string questionName, int rowIndex,
          SheetInfoEntity sheetInfoEntity,
            string currentSaveDirectoryPath, decimal allotment, CommonConfirmerIF.ScoringConfirmerIF scoringConfirmerIF, bool administratorsMergeScorerInfo = false)
        {
            if (scoringMergeTable.Rows[rowIndex][questionName] is MergeTableItem)
            {
                // The image region of the adopted cell is located first. Then one MergeScorerInfo
                // is built per grader, or a single placeholder entry when called for the
                // administrator.
                MergeTableItem mergeTableItem = (MergeTableItem)scoringMergeTable.Rows[rowIndex][questionName];
                DataRow scannedDataCellValueRow = mergeTableItem.adoptedCellValueItem.ScannedDataCellValueRow;

                #region 画像情報の取得
                long imageFileOrderNumber = Convert.ToInt64(scannedDataCellValueRow["imageFileOrderNumber"]);
                // A chain of lookups follows: the image file row, then the group, its
                // scannedDataPageID, and the scanned page. The page's identifierValue and
                // sheetType select the sheet, the adjust points and the page size.
                DataRow imageFileRow = scannedDataEntity.GetImageFile((int)imageFileOrderNumber);

                long groupOwnerId = Convert.ToInt64(scannedDataCellValueRow["groupID"]);
                DataRow scannedDataPageID = scannedDataEntity.GetGroup((int)groupOwnerId);
                long scannedDataPageIDNum = Convert.ToInt64(scannedDataPageID["scannedDataPageID"]);
                DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage((int)scannedDataPageIDNum);

                #region 設問が所属する枠情報を取得し、枠内に位置合わせしてから画像を取得する。

                string identifirValue = scannedDataPage["identifierValue"].ToString();
                DataRow sheet = sheetInfoEntity.GetSheet(scannedDataPage.Field<string>("sheetType"));

                IEnumerable<DataRow> adjustPointRows = sheetInfoEntity.GetAdjustPoint(identifirValue, sheet.Field<long>("ID"));
                IEnumerable<DataRow> imageAdjustPointRows = scannedDataEntity.GetImageAdjustPoint((int)imageFileOrderNumber);
                DataRow sheetPage = sheetInfoEntity.GetSheetPage(scannedDataPage["identifierValue"].ToString());
                var width = Convert.ToDouble(sheetPage["width"]);
                var height = Convert.ToDouble(sheetPage["height"]);
                // The adjuster maps a sheet-coordinate rectangle onto the scanned image using the
                // sheet's and the image's adjust points.
                Core.LocationAdjuster locationAdjuster =
                    Core.LocationAdjuster.NewLocationAdjuster(adjustPointRows, imageAdjustPointRows, width, height, scannedDataEntity.isFrameLess);

                // Only the first mark category of the group and the first part mapped to it are
                // used.
                long markCategoryID = Convert.ToInt64(scannedDataEntity.GetMarkCategory((int)groupOwnerId).First()["markCategoryID"]);
                DataRow[] mapMarkCategoryPartsRows = sheetInfoEntity.GetMapMarkCategoryParts((int)markCategoryID);
                DataRow partRow = sheetInfoEntity.GetPart((int)mapMarkCategoryPartsRows.First<DataRow>().Field<long>("partId"));
                // Convert.ToInt64 rounds fractional coordinates to the nearest integer, with ties
                // going to the even one, so 12.5 becomes 12 before adjustment.
                Rect rect = new Rect(Convert.ToInt64(partRow["X"]), Convert.ToInt64(partRow["Y"]), Convert.ToInt64(partRow["width"]), Convert.ToInt64(partRow["height"]));
                int angle = Convert.ToInt32(partRow["angle"]);
                Rect optimizedRect = locationAdjuster.Adjust(new Rect(rect.Location, rect.Size));

                #endregion

                string SaveImageFileDirectoryPath =
                    new SheetSaveDirectoryPathCreatorForScoring().CreateSaveImageFileDirectoryPath(
                        imageFileRow, currentSaveDirectoryPath, scannedDataEntity, Enums.ReadErrorType.NoError,
                        SheetSaveDirectoryPathCreator.FileType.Image);

                string fileName = Path.Combine(SaveImageFileDirectoryPath, imageFileRow["fileName"].ToString());


                var connectionString = scannedDataEntity.GetConnectionString();
                // The as cast yields null for any other entity type, and reading parentDataUnitID
                // then throws NullReferenceException.
                var parentDataUnitId = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;
                var uscl = new UseMonochromeImageEntity(connectionString, parentDataUnitId);

                // The extension area in millimetres comes from user or application config,
                // defaulting to "0.0", and is parsed with the current culture.
                double extensionArea = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));

                Core.SheetImageInfo sheetImageInfo = uscl.GetSheetImageInfo(imageFileOrderNumber, groupOwnerId, fileName, optimizedRect, 96, 96, Core.SheetImageInfo.Type.Type1, questionName, angle, null,extensionArea);
                #endregion

                List<MergeScorerInfo> mergeScorerInfoList = new List<MergeScorerInfo>();

                if (!administratorsMergeScorerInfo)
                {
                    // Every grader shares the same image info. Each stroke file path combines the
                    // image file name with that grader's serial number, in the same directory as
                    // the image.
                    foreach (IndividualCellValueItem someoneItem in mergeTableItem.individualCellValueItemList)
                    {
                        MergeScorerInfo mergeScorerInfo = new MergeScorerInfo();
                        mergeScorerInfo.SheetImageInfo = sheetImageInfo;

                        mergeScorerInfo.CellValue = someoneItem.CellValue;

                        mergeScorerInfo.Allotment = allotment;
                        mergeScorerInfo.StrokeFilePath =
                            Path.Combine(SaveImageFileDirectoryPath, CommonConfirmerIF.StrokeFileNameManager.GetFileName(fileName, someoneItem.UserSerialNumber));
                        mergeScorerInfo.QuestionName = questionName;
                        mergeScorerInfo.individualCellValueItem = someoneItem;
                        mergeScorerInfoList.Add(mergeScorerInfo);
                    }
                }
                else
                {

                    // In administrator mode, one entry labelled "未採点" is built with the license
                    // serial number and a not-scoring item from GetNotScoringValue.
                    MergeScorerInfo mergeScorerInfo = new MergeScorerInfo();
                    mergeScorerInfo.SheetImageInfo = sheetImageInfo;

                    mergeScorerInfo.CellValue = "未採点";

                    mergeScorerInfo.Allotment = allotment;
                    mergeScorerInfo.StrokeFilePath =
                        Path.Combine(SaveImageFileDirectoryPath, CommonConfirmerIF.StrokeFileNameManager.GetFileName(fileName, Definition.License.License.GetLicense().SerialNumber));
                    mergeScorerInfo.QuestionName = questionName;
                    mergeScorerInfo.individualCellValueItem = IndividualCellValueItem.GetNotScoringValue(Definition.License.License.GetLicense().SerialNumber, "", 0L, questionName, false);
                    mergeScorerInfoList.Add(mergeScorerInfo);
                }
                return mergeScorerInfoList;
            }
            else
            {
                return null;
            }
        }

        public Core.SheetImageInfo GetCorrectAnswerSheetImageInfo(
            string questionName,
          Definition.SheetInfoEntity sheetInfoEntity,
            string currentSaveDirectoryPath
            )
        {
            // The as cast yields null for other entity types, which makes this call throw. When no
            // correct-answer image row exists, null is returned.
            DataRow answerFileNameData = (scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileName(questionName);

            if (answerFileNameData == null)
            {
                return null;
            }


            #region 画像情報の取得
            string SaveImageFileDirectoryPath =
                        new SheetSaveDirectoryPathCreatorForScoring().CreateSaveImageFileDirectoryPath(
                            answerFileNameData, currentSaveDirectoryPath, scannedDataEntity, Enums.ReadErrorType.NoError,
                            SheetSaveDirectoryPathCreator.FileType.Image);
            var fileName = Path.Combine(SaveImageFileDirectoryPath, answerFileNameData.Field<string>("fileName"));

            long scannedDataPageIDNum = Convert.ToInt64(answerFileNameData["scannedDataPageID"]);
            DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage((int)scannedDataPageIDNum);

            #region 設問が所属する枠情報を取得し、枠内に位置合わせしてから画像を取得する。
            //その科目が所属する「枠」が設問単位なので、A4枠や伝票枠で同じ部品を使っても別枠として扱う
            DataRow sheet = sheetInfoEntity.GetSheet(scannedDataPage.Field<string>("sheetType"));
            // The group is found on the answer page by question name, so the same part on
            // different frames is handled separately.
            long groupId = Convert.ToInt64(scannedDataEntity.GetGroupOnPage(scannedDataPageIDNum, questionName)["groupID"]);
            long markCategoryID = Convert.ToInt64(scannedDataEntity.GetMarkCategory((int)groupId).First()["markCategoryID"]);
            DataRow[] mapMarkCategoryPartsRows = sheetInfoEntity.GetMapMarkCategoryParts((int)markCategoryID);
            //mapMarkCategoryPartsRows(N).Item("partId")==部品一覧のIDで特定できる部品が一意に決まる。
            DataRow partRow = sheetInfoEntity.GetPart((int)mapMarkCategoryPartsRows.First().Field<long>("partId"));
            // Field<double> requires these columns to be typed double, and throws
            // InvalidCastException otherwise.
            Rect rect = new Rect(partRow.Field<double>("X"), partRow.Field<double>("Y"), partRow.Field<double>("width"), partRow.Field<double>("height"));


            var identifierValueString = scannedDataPage.Field<object>("identifierValue").ToString();
            IEnumerable<DataRow> adjustPointRows = sheetInfoEntity.GetAdjustPoint(identifierValueString, sheet.Field<long>("ID"));
            IEnumerable<DataRow> imageAdjustPointRows = scannedDataEntity.GetImageAdjustPoint(System.Convert.ToInt32(answerFileNameData.Field<object>("imageFileOrderNumber")));
            Rect optimizedRect;
            // With adjust points the rectangle is mapped onto the image. Without them the raw
            // sheet rectangle is used.
            if (imageAdjustPointRows.Count() > 0)
            {
                //OCROKか位置補正済み
                var scannedDataPageId = (int)answerFileNameData.Field<long>("scannedDataPageID");
                var scannedDataPageRow = scannedDataEntity.GetScannedDataPage(scannedDataPageId);
                var sheetPageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));

                float width = System.Convert.ToSingle(sheetPageRow.Field<object>("width"));
                float height = System.Convert.ToSingle(sheetPageRow.Field<object>("height"));

                Core.LocationAdjuster locationAdjuster =
                    Core.LocationAdjuster.NewLocationAdjuster(adjustPointRows, imageAdjustPointRows, width, height, scannedDataEntity.isFrameLess);

                optimizedRect = locationAdjuster.Adjust(new Rect(rect.Location, rect.Size));
            }
            else
            {
                optimizedRect = rect;
            }
            #endregion

            double extensionArea = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));

            // This image is requested at 150 on both axes, versus 96 for the graders' images, and
            // takes its angle from the scanned page rather than the part.
            Core.SheetImageInfo sheetImageInfo = new Core.SheetImageInfo(fileName, "", optimizedRect, 150, 150, Core.SheetImageInfo.Type.Type1, "", false, false, System.Convert.ToInt32(scannedDataPage["angle"]), null, extensionArea);
            #endregion

            return sheetImageInfo;
        }

        public bool ExistMergeError()
        {
            // True as soon as either counter is positive. Both counters only grow after
            // construction.
            if (errorCount_Conflict > 0)
            {
                return true;
            }

            if (errorCount_NotScoring > 0)
            {
                return true;
            }

            return false;
        }

        private void addNotScoringDict(long keySheetOrdernumber, string keyColumnname, string valueDataFolderUserid, string valueUsername)
        {
            // The key is found by a linear scan on both tuple items. If it is absent, a new list
            // is started with the first pair.
            Tuple<long, string> key = notScoringDict.Keys.Where(k => k.Item1 == keySheetOrdernumber && k.Item2 == keyColumnname).FirstOrDefault();
            if (key == null)
            {
                List<Tuple<string, string>> data = new List<Tuple<string, string>>();
                data.Add(new Tuple<string, string>(valueDataFolderUserid, valueUsername));
                notScoringDict.Add(new Tuple<long, string>(keySheetOrdernumber, keyColumnname), data);
            }
            else
            {
                notScoringDict[key].Add(new Tuple<string, string>(valueDataFolderUserid, valueUsername));
            }
        }

        public IEnumerable<string> GetNotScoringUserNameList()
        {
            // The pairs are grouped by data folder user id and the first name in each group is
            // kept, then ordered by id. For example, ("u2","B"), ("u1","A"), ("u2","C") yields
            // "A", "B". The query runs when enumerated.
            List<Tuple<string, string>> tmpDataList = new List<Tuple<string, string>>();

            foreach (Tuple<long, string> key in notScoringDict.Keys)
            {
                tmpDataList.AddRange(notScoringDict[key]);
            }

            //重複を除く
            return tmpDataList
                .GroupBy(u => u.Item1)
                .Select(group => group.First())
                .OrderBy(u => u.Item1)
                .Select(ordered => ordered.Item2);
        }

        public Tuple<int, int>[] GetScoringErrors()
        {
            List<Tuple<int, int>> list = new List<Tuple<int, int>>();
            // Collects (row, column) display indexes of cells that have graders and carry
            // Conflict, matching the cells GetCellColor paints Green.
            for (int rowIndex = 0; rowIndex < displayTable.Rows.Count; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < displayTable.Columns.Count; columnIndex++)
                {
                    string columnName = displayTable.Columns[columnIndex].ColumnName;
                    if (scoringMergeTable.Columns[columnName].DataType == typeof(MergeTableItem))
                    {
                        if (scoringMergeTable.Rows[rowIndex][columnName] is MergeTableItem)
                        {
                            MergeTableItem cell = (MergeTableItem)scoringMergeTable.Rows[rowIndex][columnName];
                            if (cell.individualCellValueItemList.Count > 0)
                            {
                                if ((cell.mergeError & Enums.MergeErrorEnum.Conflict) != 0 ||
                                    (cell.mergeError & Enums.MergeErrorEnum.Conflict) != 0)
                                {
                                    Tuple<int, int> item = new Tuple<int, int>(rowIndex, columnIndex);
                                    list.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 個別採点結果管理テーブルに、指定した値を挿入する。
        /// </summary>
        /// <param name="cellValue">挿入する値</param>
        /// <param name="sheetOrderNumber">答案番号</param>
        /// <param name="questionName">設問名</param>
        public DataRow AddNewRowForIndividualCellValueAdminTable(string cellValue, long sheetOrderNumber, string questionName)
        {
            // Both lookups use the sheet and question to find the group and the image file. The
            // new row starts unmerged and unadopted and is saved on the next
            // SaveIndividualCellValue.
            DataRow existGroupRow = scannedDataEntity.GetGroupOnSheet((int)sheetOrderNumber, questionName);

            DataRow existImageFileRow = scannedDataEntity.GetImageFileRow((int)sheetOrderNumber, questionName);

            DataRow row = individualCellValueAdminTable.NewRow();
            row["DATAUNITID"] = this.scorerEntity.DataUnitID;
            row["imageFileOrderNumber"] = existImageFileRow["imageFileOrderNumber"];
            row["groupID"] = existGroupRow["groupID"];
            row["cellValue"] = cellValue;
            row["merged"] = false.ToString();
            row["adopted"] = false.ToString();
            individualCellValueAdminTable.Rows.Add(row);
            return row;
        }

        public void RemoveNotScoringUser(long keySheetOrderNumber, string keyColumnname)
        {
            Tuple<long, string> key = notScoringDict.Keys.Where(k => k.Item1 == keySheetOrderNumber && k.Item2 == keyColumnname).FirstOrDefault();
            if (key != null)
            {
                notScoringDict.Remove(key);
            }
        }

        /// <summary>
        /// 個別採点結果管理テーブルからDataRowを取得する。
        /// </summary>
        public DataRow GetDataRowFromIndividualCellValueAdminTable(long sheetOrderNumber, string questionName)
        {
            // The joined row supplies the group ID and image file order number used for matching.
            // The casts need Int64 values and throw on DBNull, and null is returned when no row
            // matches.
            DataRow joinedDr = scannedDataEntity.Get_Group_ScannedDataCell_ImageFile((int)sheetOrderNumber, questionName);
            return individualCellValueAdminTable.AsEnumerable().Where(r =>
                (long)r["groupID"] == (long)joinedDr["Groups_groupID"] &&
                (long)r["imageFileOrderNumber"] == (long)joinedDr["ImageFile_imageFileOrderNumber"]
                ).FirstOrDefault();
        }

        public DataRow GetNotScoringDataRowForAdministrator(string administratorSerialNumber, long imageFileOrderNumber, long groupID, string cellValue,
            string questionName, long sheetOrderNumber, string administratorName, bool merged, bool adopted)
        {
            // Clone copies only the schema, so the row has the individual-result columns but
            // belongs to no table. The flags are stored as "True" or "False" strings.
            DataRow row = individualCellValueTable.Clone().NewRow();
            row["userSerialNumber"] = administratorSerialNumber;
            row["imageFileOrderNumber"] = imageFileOrderNumber;
            row["groupID"] = groupID;
            row["cellValue"] = cellValue;
            row["displayName"] = questionName;
            row["sheetOrderNumber"] = sheetOrderNumber;
            row["DATAFOLDERUSERNAME"] = administratorName;
            row["merged"] = merged.ToString();
            row["adopted"] = adopted.ToString();

            return row;
        }
    }
}
