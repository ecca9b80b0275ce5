/*
 * Builds two parallel tables from the scorer table, one row per answer sheet: scoringMergeTable
 * holds a MergeTableItem per question cell, and displayTable holds strings and has no sheet order
 * number column. Non-question columns are copied as they are. For each question cell, every
 * assigned scorer's individual result is looked up in individualCellValueDict by serial number,
 * sheet order number and column name. A missing or empty result is flagged and counted as not
 * scored. When a cell ends with no error, its adopted value is written back into
 * scannedDataEntity. If individualCellValueDict is empty, every scorer of every cell counts as not
 * scored.
 */
using Definition;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DigiRakuBL
{
    public partial class ScoringMergeBL
    {
        /// <summary>
        /// 採点結果テーブルを作る
        /// 採点表（答案×設問ごとの採点者リスト）をもとに、設問セルごとに各採点者の個別採点結果を集めて突き合わせる。
        /// 採点者の結果が食い違うセルは競合、採点していない採点者がいるセルは未採点として数える。
        /// 食い違いも未採点もないセルは、採用した値を回答欄データに書き込む。
        /// </summary>
        private void CreateTable(ScannedDataEntity scannedDataEntity, ScorerEntity scorerEntity, CommonConfirmerIF.ScoringConfirmerIF scoringConfirmerIF, bool? useDistributedScoring)
        {
            //採点表（答案×設問、設問セルは採点者リスト）
            scorerTable = scorerEntity.CreateScorerTable();

            // Both tables are replaced on every call, and their columns mirror scorerTable so that
            // values can be copied by column name.
            scoringMergeTable = new DataTable();
            displayTable = new DataTable();
            foreach (DataColumn column in scorerTable.Columns)
            {
                // Question columns are found by their data type, ScorerDataList, not by their
                // name.
                if (column.DataType == typeof(ScorerDataList))
                {
                    //設問列は突き合わせ結果を持つ
                    DataColumn mergeColumn = new DataColumn(column.ColumnName, typeof(MergeTableItem));
                    // The extended properties are copied so that each merge column carries the
                    // same question metadata as its source column.
                    foreach (object key in column.ExtendedProperties.Keys)
                    {
                        mergeColumn.ExtendedProperties.Add(key, column.ExtendedProperties[key]);
                    }
                    scoringMergeTable.Columns.Add(mergeColumn);
                }
                else
                {
                    scoringMergeTable.Columns.Add(column.ColumnName, column.DataType);
                }

                //表示用はシート通し番号を除いて文字列
                if (column.ColumnName != ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER)
                {
                    displayTable.Columns.Add(column.ColumnName, typeof(string));
                }
            }

            // The license type fixes how scorer serial numbers are formed below, so it is read
            // once rather than per scorer.
            bool isLicenseForPP = Definition.License.License.GetLicense() is DigiRakuCore.LicenseForPP;

            foreach (DataRow scorerRow in scorerTable.Rows)
            {
                long sheetOrderNumber = Convert.ToInt64(scorerRow[ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER]);
                DataRow mergeRow = scoringMergeTable.NewRow();
                DataRow displayRow = displayTable.NewRow();

                foreach (DataColumn column in scorerTable.Columns)
                {
                    string columnName = column.ColumnName;
                    // displayTable has no sheet order number column, so that value goes only to
                    // mergeRow.
                    if (column.DataType != typeof(ScorerDataList))
                    {
                        mergeRow[columnName] = scorerRow[column];
                        if (columnName != ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER)
                        {
                            displayRow[columnName] = scorerRow[column].ToString();
                        }
                        continue;
                    }

                    //回答欄データのセルが無い答案・設問は突き合わせない
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell((int)sheetOrderNumber, columnName);
                    // Cells without scanned data stay DBNull in mergeRow and unset in displayRow.
                    if (scannedDataCellRow == null)
                    {
                        continue;
                    }

                    MergeTableItem mergeTableItem = new MergeTableItem();
                    mergeTableItem.adoptedCellValueItem = new ScannedDataCellValueItem(scannedDataCellRow);
                    mergeTableItem.individualCellValueItemList = new List<IndividualCellValueItem>();
                    // Error flags are OR-ed into this value, so a cell can carry both NotScoring
                    // and whatever CreateAdoptedCellValue adds.
                    mergeTableItem.mergeError = Enums.MergeErrorEnum.NoError;

                    ScorerDataList scorerDataList = scorerRow[column] as ScorerDataList;
                    // The `as` cast yields null for a DBNull cell; the item list then stays empty,
                    // and the cell shows the scanned value without being compared.
                    if (scorerDataList != null)
                    {
                        foreach (ScorerData scorerData in scorerDataList)
                        {
                            //個別採点結果の採点者はシリアル番号で表す（採点表の登録と同じ決め方）
                            string userSerialNumber = isLicenseForPP
                                ? scorerData.DataFolderUserID.ToString("0000000")
                                : Definition.License.License.GetSerialNumber(scorerData.LicenseCode);

                            IndividualCellValueItem item;
                            Tuple<string, long, string> key = new Tuple<string, long, string>(userSerialNumber, sheetOrderNumber, columnName);
                            // A stored result whose CellValue is empty counts as not scored, the
                            // same as a missing entry.
                            if (individualCellValueDict.TryGetValue(key, out item) && !string.IsNullOrEmpty(item.CellValue))
                            {
                                if (scoringConfirmerIF != null)
                                {
                                    item.DisplayCellValue = scoringConfirmerIF.replaceCellValue_pointAdditionOrpointDeduction(item.CellValue, columnName);
                                }
                            }
                            else
                            {
                                //未採点
                                item = IndividualCellValueItem.GetNotScoringValue(userSerialNumber, scorerData.UserName, sheetOrderNumber, columnName, false);
                                // The not-scored record is keyed by the unpadded user ID and user
                                // name, not by the serial number used in the lookup key.
                                addNotScoringDict(sheetOrderNumber, columnName, scorerData.DataFolderUserID.ToString(), scorerData.UserName);
                                mergeTableItem.mergeError |= Enums.MergeErrorEnum.NotScoring;
                                // The count goes up once per missing scorer, so a cell with two
                                // unscored scorers adds 2.
                                ++errorCount_NotScoring;
                            }
                            mergeTableItem.individualCellValueItemList.Add(item);
                        }
                    }

                    string displayValue = scannedDataCellRow["cellValue"].ToString();
                    if (mergeTableItem.individualCellValueItemList.Count > 0)
                    {
                        // mergeError is passed by ref, so the NoError test that follows also sees
                        // any flag this call sets.
                        displayValue = CreateAdoptedCellValue(displayValue, mergeTableItem.individualCellValueItemList, ref mergeTableItem.mergeError);

                        //食い違いも未採点もなければ、採用した値を回答欄データに入れる
                        if (mergeTableItem.mergeError == Enums.MergeErrorEnum.NoError)
                        {
                            string adoptedCellValue = GetAdoptedCellValue(sheetOrderNumber, columnName, mergeTableItem.individualCellValueItemList);
                            // The result is null when there is no adopted admin row and no scorer
                            // item backed by a row; scanned data is then left unchanged.
                            if (adoptedCellValue != null)
                            {
                                scannedDataEntity.SetCellValue(columnName, (int)sheetOrderNumber, adoptedCellValue);
                            }
                        }
                    }

                    mergeRow[columnName] = mergeTableItem;
                    displayRow[columnName] = displayValue;
                }

                scoringMergeTable.Rows.Add(mergeRow);
                displayTable.Rows.Add(displayRow);
            }
        }

        /// <summary>
        /// 突き合わせ後に採用される値。管理者の採用行があればその値、なければ採用された（なければ最初の）採点者の値。
        /// </summary>
        private string GetAdoptedCellValue(long sheetOrderNumber, string questionName, List<IndividualCellValueItem> individualCellValueItemList)
        {
            // An admin row wins only when its "adopted" text parses as true; bool.Parse accepts
            // only "True" or "False", in any letter case.
            DataRow adminRow = GetDataRowFromIndividualCellValueAdminTable(sheetOrderNumber, questionName);
            if (adminRow != null && bool.Parse(adminRow["adopted"].ToString()))
            {
                return adminRow["cellValue"].ToString();
            }

            // Only items that have an IndividualCellValueRow can be candidates. Among them, the
            // first one flagged Adopted wins, and otherwise the first in scorer order wins.
            IEnumerable<IndividualCellValueItem> scored = individualCellValueItemList.Where(i => i.IndividualCellValueRow != null);
            IndividualCellValueItem adopted = scored.FirstOrDefault(i => i.Adopted) ?? scored.FirstOrDefault();
            return adopted == null ? null : adopted.CellValue;
        }
    }
}
