/*
 * Produces the election result workbook from scanned ballots. getOutputDataTable turns each read
 * row into one ballot row holding a 0/1 column per candidate, a weight, the mark count and a
 * validity label from getJudgeValue. When the roster option is on, it looks voters up through
 * getNameListDataRow. getCorrectData then sums the weights of valid ballots per candidate, and
 * OutputExcelReport picks a template by candidate count and passes both tables to
 * Core.OutputData_ElectionManager.OutputExcel. Candidate columns are named "<1>", "<2>" and so on
 * by position in DisplayElectionSettingDt, and the tally relies on that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.IO;
using System.Reflection;

namespace ReportCreatorBL
{
    /// <summary>
    /// 選挙管理　出力データ作成用クラス
    /// </summary>
    public class OutpuReport_ElectionManager
    {
        /// <summary>
        /// 出力基本クラス
        /// </summary>
        /// <param name="outputFilePath">出力先</param>
        /// <param name="dataUnitName">集計単位名</param>
        /// <param name="electionManagementEntity">リーダー用エンティティ　設定ファイル情報を保持した情報</param>
        /// <param name="dataUnitEntity">データアイテンイテー名</param>
        /// <param name="namelistEntity">名簿情報</param>
        /// <param name="ReadDataTable">JMEデータの読み取りデータ編集　名簿情報等を紐付け処理等を行ったデータ(どちらもJMEで行う)</param>
        public static void OutputExcelReport(string outputFilePath, string dataUnitName, Definition.ElectionSettingEntity electionManagementEntity, Definition.DataunitEntity dataUnitEntity, Definition.NamelistEntity namelistEntity, DataTable ReadDataTable, string LicenseCompanyName)
        {
            DataTable outputTable = getOutputDataTable(electionManagementEntity, dataUnitEntity, namelistEntity, ReadDataTable);
            DataTable correctTable = getCorrectData(outputTable, electionManagementEntity.DisplayElectionSettingDt);
            // NullCount is the number of candidates whose weighted total is above zero.
            int NullCount = correctTable.AsEnumerable().Where(r => r.Field<double>("獲得票数") > 0).Count();
            // 候補者の人数によって、テンプレートファイルを検索
            string templateFile = "";
            // The template size follows the row count of ElectionSettingDt, not the display table.
            // For example, 15 candidates pick result_20.xlsx, 41 pick result_60.xlsx and 101 pick
            // result_120.xlsx.
            if (electionManagementEntity.ElectionSettingDt.Rows.Count <= 20)
            {
                // 20人以下
                templateFile = "result_20.xlsx";
            }
            else if (electionManagementEntity.ElectionSettingDt.Rows.Count >20  && electionManagementEntity.ElectionSettingDt.Rows.Count <=40)
            {
                // 40人以下
                templateFile = "result_40.xlsx";
            }
            else if (electionManagementEntity.ElectionSettingDt.Rows.Count > 40 && electionManagementEntity.ElectionSettingDt.Rows.Count <= 60)
            {
                // 60人以下
                templateFile = "result_60.xlsx";
            }
            else if (electionManagementEntity.ElectionSettingDt.Rows.Count > 60 && electionManagementEntity.ElectionSettingDt.Rows.Count <= 80)
            {
                // 80人以下
                templateFile = "result_80.xlsx";
            }
            else if (electionManagementEntity.ElectionSettingDt.Rows.Count > 80 && electionManagementEntity.ElectionSettingDt.Rows.Count <= 100)
            {
                // 100人以下
                templateFile = "result_100.xlsx";
            }
            else if (electionManagementEntity.ElectionSettingDt.Rows.Count > 100)
            {
                // 100人超
                templateFile = "result_120.xlsx";
            }
            else
            {
                templateFile = "result.xlsx";
            }

            // テンプレートファイルパス
            string currentDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Templates are read from Components/OutputTemplateFiles beside the executing
            // assembly.
            string templateFilePath = Path.Combine(Path.Combine(currentDirectoryPath, Path.Combine("Components", "OutputTemplateFiles")), templateFile);

            //合計加重の算出
            var WeightsTotal = outputTable.AsEnumerable().Where(r => r.Field<string>("有効票・無効票") == "有効").Select(r => r.Field<double>("加重")).Sum();
            
            // The total adds up weights of "有効" ballots only, so valid ballots weighted 1, 1 and
            // 2.5 give 4.5. The column can only be removed after both this total and the
            // per-candidate tally have read it.
            outputTable.Columns.Remove("加重");//加重は出力ファイルに不要なため、アウトプットテーブルから削除しておく。

            Core.OutputData_ElectionManager.OutputExcel(outputFilePath, outputTable, correctTable, templateFilePath, dataUnitName, WeightsTotal, LicenseCompanyName, NullCount);
        }

        /// <summary>
        /// 出力用のテーブル作成
        /// </summary>
        /// <param name="electionManagementEntity">指定情報保持エンティティ　設定ファイル情報を保持したエンティティ</param>
        /// <param name="dataunitEntity">集計単位エンティティ</param>
        /// <param name="namelistEntity">名簿情報</param>
        /// <param name="readDataTable">読み取り結果の情報</param>
        /// <returns></returns>
        public static DataTable getOutputDataTable(Definition.ElectionSettingEntity electionManagementEntity, Definition.DataunitEntity dataunitEntity, Definition.NamelistEntity namelistEntity, DataTable readDataTable)
        {

            // The roster option is read under the roster entity's ParentID. bool.Parse throws
            // unless the stored text is True or False.
            bool isUsedNamelist = bool.Parse(dataunitEntity.GetOptionValue(namelistEntity.ParentID, "isUsedNamelist").ToString());

            int answerLimitCount = -1;
            // 宣誓人数許可がある場合、その設定情報取得
            if (!isUsedNamelist)
            {
                // Without a roster, a single limit from "pollingValue" applies to every ballot.
                // With a roster, the limit is set per voter further down, and -1 means no limit.
                answerLimitCount = int.Parse(dataunitEntity.GetOptionValue(namelistEntity.ParentID, "pollingValue").ToString());
            }

            DataTable outputTable = OutpuReport_ElectionManager.setOutputColumns(electionManagementEntity, isUsedNamelist);
            int serialNo = 1;
            foreach (DataRow readDataDr in readDataTable.Rows)
            {
                DataRow newOutputDr = outputTable.NewRow();
                newOutputDr["SERIAL"] = serialNo;
                int answerCount = 0;

                // 候補者情報を分割
                string[] answerArray = readDataDr.Field<string>("候補者").Split('|');
                // The candidate field holds candidate numbers separated by '|'. For example,
                // "1|3|" marks <1> and <3> and gives a count of 2, while empty pieces and numbers
                // with no matching column are ignored.
                foreach (string answerData in answerArray)
                {
                    string answerColumnName = "<" + answerData + ">";
                    if (answerData.Length > 0 && outputTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(answerColumnName))
                    {
                        // The int 1 goes into a string column and is held as "1", which is the
                        // value getCorrectData compares against.
                        newOutputDr[answerColumnName] = 1;

                        answerCount++;
                    }
                }
                newOutputDr["投票数"] = answerCount;

                string judgeValue = "";

                // 対象見出しの名簿情報から　宣誓人数設定ありの場合は取得
                DataRow nameListDR = null;
                if (isUsedNamelist)
                {
                    newOutputDr["投票者番号"] = readDataDr.Field<string>("投票者番号");


                    // A missing or duplicated voter number leaves nameListDR null, leaves the name
                    // unset and the weight at 1.00, and makes the ballot roster-missing.
                    nameListDR = OutpuReport_ElectionManager.getNameListDataRow(namelistEntity, readDataDr);
                    if (nameListDR != null)
                    {
                        newOutputDr["投票者氏名"] = nameListDR.Field<string>("氏名");

                        // The limit and weight columns are optional in the roster. A weight of
                        // "2.5" makes this ballot add 2.5 to each candidate it marks, and a
                        // missing weight counts as 1.
                        if (namelistEntity.DisplayNamelistDt.Columns.Contains("有効投票数") && nameListDR.Field<string>("有効投票数").Length > 0)
                        {
                            // A roster value of "2" makes any ballot with three or more marks over
                            // the limit.
                            answerLimitCount = int.Parse(nameListDR.Field<string>("有効投票数"));
                        }
                        else
                        {
                            // 候補者数が空の場合　上限無し
                            answerLimitCount = -1;
                        }

                        // 2020/08/18 重み付けエクスポート対応
                        if (namelistEntity.DisplayNamelistDt.Columns.Contains("加重") && nameListDR.Field<string>("加重").Length > 0)
                        {
                            //名簿更新は、JMEで行われるため、ここで設定される加重は指定された値
                            newOutputDr["加重"] = double.Parse(nameListDR.Field<string>("加重"));
                        }
                        else
                        {
                            //加重がない場合は重み1
                            newOutputDr["加重"] = 1;
                        }

                    }
                }

                // 無効票カウント
                judgeValue = OutpuReport_ElectionManager.getJudgeValue(answerCount, answerLimitCount, nameListDR, isUsedNamelist);

                newOutputDr["有効票・無効票"] = judgeValue;

                outputTable.Rows.Add(newOutputDr);
                // SERIAL starts at 1 and numbers ballots in read order, invalid ones included.
                serialNo++;
            }
            return outputTable;
        }

        /// <summary>
        /// For the candidate at position n in DisplayElectionSettingDt, sums the weights of valid
        /// ballots whose "&lt;n&gt;" cell is "1". Two valid ballots weighted 1 and 2.5 that both
        /// mark &lt;1&gt; give 3.5 to the first candidate. Every candidate gets a row, even with a
        /// total of zero.
        /// </summary>
        public static DataTable getCorrectData(DataTable outputTable, DataTable DisplayElectionSettingDt)
        {
            DataTable correctTable = new DataTable();
            correctTable.Columns.Add("候補者氏名", typeof(string));
            correctTable.Columns.Add("獲得票数", typeof(double));

            int columnIndex = 1;
            foreach (DataRow electionDr in DisplayElectionSettingDt.Rows)
            {
                DataRow correctRow = correctTable.NewRow();
                correctRow["候補者氏名"] = electionDr.Field<string>("候補者氏名");
                // 加重対応 有効数⇒加重の合計に変更
                var Weights = outputTable.AsEnumerable().Where(r => r.Field<string>("有効票・無効票") == "有効"
                                                                    && r.Field<string>("<" + columnIndex.ToString() + ">") == "1")
                                                                    .Select(r => r.Field<double>("加重")).Sum();
                
                correctRow["獲得票数"] = Weights;
                correctTable.Rows.Add(correctRow);
                columnIndex++;
            }

            return correctTable;
        }
        /// <summary>
        /// Runs the same tally as getCorrectData but leaves out candidates whose total is not above
        /// zero. The column counter still advances, so later candidates keep their own columns.
        /// </summary>
        public static DataTable getCorrectData_exitNull(DataTable outputTable, DataTable DisplayElectionSettingDt)
        {
            DataTable correctTable = new DataTable();
            correctTable.Columns.Add("候補者氏名", typeof(string));
            correctTable.Columns.Add("獲得票数", typeof(double));

            int columnIndex = 1;
            foreach (DataRow electionDr in DisplayElectionSettingDt.Rows)
            {
                DataRow correctRow = correctTable.NewRow();
                correctRow["候補者氏名"] = electionDr.Field<string>("候補者氏名");
                // 獲得票数 に加重を加味を追加 2020/08/30
                var Weights = outputTable.AsEnumerable().Where(r => r.Field<string>("有効票・無効票") == "有効"
                                                                    && r.Field<string>("<" + columnIndex.ToString() + ">") == "1")
                                                                    .Select(r => r.Field<double>("加重")).Sum();
                if (Weights > 0)
                {
                    correctRow["獲得票数"] = Weights;
                    correctTable.Rows.Add(correctRow);
                }
                columnIndex++;
            }

            return correctTable;
        }

        /// <summary>
        /// 投票の有効・無効を判定
        /// </summary>
        /// <param name="answerCount"></param>
        /// <param name="limitAnswerCount"></param>
        /// <param name="namelistDr"></param>
        /// <param name="isUsedNamelist"></param>
        /// <returns></returns>
        public static string getJudgeValue(int answerCount, int limitAnswerCount, DataRow namelistDr, bool isUsedNamelist)
        {
            // Checks run in order and the first match wins: roster on with no roster row gives
            // 名簿不在, no marks gives 白票, and more marks than a limit other than -1 gives 有効投票数オーバー.
            // For example, 3 marks with a limit of 2 is over, and 3 marks with -1 is valid.
            string judgeValue = "有効";
            if (isUsedNamelist && namelistDr == null)
            {                    
                judgeValue = "名簿不在";
            }
            else if (answerCount == 0)
            {
                judgeValue = "白票";
            }
            else if (limitAnswerCount != -1 && answerCount > limitAnswerCount)
            {
                judgeValue = "有効投票数オーバー";
            }
            return judgeValue;
        }

        /// <summary>
        /// 見出し情報から取得したデータと一致した名簿のデータを取得
        /// </summary>
        /// <param name="namelistEntity"></param>
        /// <param name="readDataDr"></param>
        /// <returns></returns>
        public static DataRow getNameListDataRow(Definition.NamelistEntity namelistEntity, DataRow readDataDr)
        {
            
            var neList = from r in namelistEntity.DisplayNamelistDt.AsEnumerable()
                         where r.Field<string>("投票者番号") == readDataDr.Field<string>("投票者番号")
                         select r;

            // Exactly one roster row with the same voter number is required; zero or several
            // matches return null.
            if (neList.Count() == 1)
            {
                return neList.First();
            }
            return null;
        }

        /// <summary>
        /// 出力用データテーブルのカラム作成
        /// </summary>
        /// <param name="electionManagementEntity"></param>
        /// <param name="isUsedNamelist"></param>
        /// <returns></returns>
        public static DataTable setOutputColumns(Definition.ElectionSettingEntity electionManagementEntity, bool isUsedNamelist)
        {
            // Columns come in this order: validity, SERIAL, voter number and name when the roster
            // is used, weight, one column per candidate, then the mark count.
            DataTable outputTable = new DataTable();
            outputTable.Columns.Add("有効票・無効票", typeof(string));
            outputTable.Columns.Add("SERIAL", typeof(string));
            if (isUsedNamelist)
            {
                outputTable.Columns.Add("投票者番号", typeof(string));
                outputTable.Columns.Add("投票者氏名", typeof(string));
            }

            //加重は全データで保持しておく為、影響が出ないように固定で1を入力しておく。
            DataColumn weights2 = new DataColumn("加重", typeof(double));
            // Ballots without a roster weight keep 1.00, so without a roster each valid ballot
            // counts once.
            weights2.DefaultValue = 1.00;//加重未設定時のデフォルト
            outputTable.Columns.Add(weights2);

            for (int columnIndex = 0; columnIndex < electionManagementEntity.DisplayElectionSettingDt.Rows.Count; columnIndex++)
            {
                DataRow electioneDr = electionManagementEntity.DisplayElectionSettingDt.Rows[columnIndex];
                // 候補者は投票単位でどの様な情報を設定するか不明の為、現在は単純に通しのインデックスで判定している
                DataColumn answerColumn = new DataColumn("<" + (columnIndex + 1).ToString() + ">", typeof(string));
                // In a string column the default is held as "0", so an unmarked candidate never
                // equals "1" in the tally.
                answerColumn.DefaultValue = 0;
                outputTable.Columns.Add(answerColumn);
            }
            outputTable.Columns.Add("投票数", typeof(int));

            return outputTable;
        }
    }
}
