/*
 * Builds the command-line argument string for an external custom-report program from a settings
 * DataSet. CreateArguments walks the rows of the argumentNames table in order. For each name it
 * appends one double-quoted value: a caller-supplied value, the process ID, the foreground window
 * handle, or the path of a temp file written on the spot. The helpers each create a temp file,
 * fill it with CSV, Excel, ScannedDataSet XML or a cell-colour XML table, and return its path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;

using System.Data;

using Definition;
using Core;


namespace CommonConfirmerBL.CustomReport
{
    /// <summary>
    /// コマ君カスタム出力用引数文字列を作成するクラス
    /// </summary>
    internal class ArgumentStringCreator
    {
        /// <summary>
        /// カスタム出力用の引数文字列を作成する
        /// </summary>
        /// <param name="settingDs"></param>
        /// <param name="yomitoriDataDt"></param>
        /// <param name="defaultOutputFileName"></param>
        /// <param name="defaultOutputFolderPath"></param>
        /// <param name="yomitoriDataFolderPath"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="yomitoriDGV"></param>
        /// <returns></returns>
        internal static string CreateArguments(DataSet settingDs,  System.Data.DataTable yomitoriDataDt, string defaultOutputFileName
            , string defaultOutputFolderPath, string yomitoriDataFolderPath, ScannedDataEntity scannedDataEntity , DataGridView yomitoriDGV)
        {
            // Each case adds one space only when text is already present, so there is no leading
            // or trailing space. Example: rows デフォルト保存ファイル名 then 親プロセスID, with file name out.csv
            // and process 1234, give "out.csv" "1234".
            string argumentStr = string.Empty;

            // Without an argumentNames table the result is an empty string, so the program is
            // started with no arguments.
            if (settingDs.Tables.Contains("argumentNames"))
            {
                DataTable argumentDt = settingDs.Tables["argumentNames"];

                // Row order sets argument order, so the receiving program gets values by position
                // as the settings list them. Only the first column of each row is read.
                for (int i = 0; i < argumentDt.Rows.Count; i++)
                {
                    switch (argumentDt.Rows[i][0].ToString())
                    {
                        case "CSVファイルパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + getCsvFilePath(yomitoriDataDt) + "\"";
                            break;

                        case "デフォルト保存ファイル名":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + defaultOutputFileName + "\"";
                            break;

                        case "デフォルト保存フォルダパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + defaultOutputFolderPath + "\"";
                            break;

                        case "親ウィンドウハンドル":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            // The value is the handle of whatever window is in the foreground at
                            // this moment, written as a decimal number by IntPtr.ToString.
                            argumentStr = argumentStr + "\"" + WinAPI.GetForegroundWindow().ToString() + "\"";
                            break;

                        case "親プロセスID":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + Process.GetCurrentProcess().Id.ToString() + "\"";
                            break;

                        case "エクセルファイルパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + getExcelFilePath(yomitoriDataDt) + "\"";
                            break;

                        case "読み取りデータフォルダパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + yomitoriDataFolderPath + "\"";
                            break;

                        case "ScannedDataSetXMLファイルパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            argumentStr = argumentStr + "\"" + getScannedDataSetXmlFilePath(scannedDataEntity) + "\"";
                            break;

                        case "セル背景色テーブルパス":
                            if (argumentStr.Length > 0)
                            {
                                argumentStr = argumentStr + " ";
                            }
                            // The grid's visible cell colours are copied into a table and then
                            // serialized, so the XML holds the styles as they are when the
                            // arguments are built.
                            System.Data.DataTable colorTableDt = createColorTable(yomitoriDGV);
                            argumentStr = argumentStr + "\"" + getColorTableXmlPath(colorTableDt) + "\"";
                            break;

                        default:
                            // An argument name with no case here stops the whole build with
                            // NotImplementedException, so any new name added to the settings needs
                            // a case.
                            throw new NotImplementedException();
                    }
                }
            }
            return argumentStr;
        }

        /// <summary>
        /// データテーブルをCSVファイルとして出力（もとのDataTableに格納されている読取データにフォーム特定情報を追記しない形で出力）
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static string getCsvFilePath(System.Data.DataTable dt)
        {
            // GetTempFileName creates an empty, uniquely named file and returns its path.
            // OutputCSV then writes the table into it with comma separators, and the path is
            // handed on for the launched program to read.
            string path = Path.GetTempFileName();
            Core.OutputData.OutputCSV(path, dt, ",", true);
            return path;
        }

        /// <summary>
        /// データテーブルをExcelファイルとして出力（もとのDataTableに格納されている読取データにフォーム特定情報を追記しない形で出力）
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static string getExcelFilePath(System.Data.DataTable dt)
        {
            string path = Path.GetTempFileName();
            // Same temp-file pattern as the CSV helper, but the table is written through
            // OutputExcel. The path keeps the extension GetTempFileName gives it.
            Core.OutputData.OutputExcel(path, dt, null, true);
            return path;
        }
        
        /// <summary>
        /// 読取データのScannedDataEntityのXMLファイルパスを生成する
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        private static string getScannedDataSetXmlFilePath(Definition.ScannedDataEntity scannedDataEntity)
        {
            string path = Path.GetTempFileName();
            // WriteSchema is passed so the schema is written alongside the data, letting a reader
            // rebuild the typed tables from this one file.
            scannedDataEntity.WriteXml_ScannedDataSet(path, XmlWriteMode.WriteSchema);
            return path;
           
        }

        /// <summary>
        /// ColorTable用パス取得
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static string getColorTableXmlPath(System.Data.DataTable dt)
        {
            string path = Path.GetTempFileName();
            // Including the schema records the column types, which here are
            // System.Windows.Media.Color rather than plain strings.
            dt.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        /// <summary>
        /// 色情報テーブル（ColorTable）作成
        /// </summary>
        /// <param name="dgv"></param>
        /// <returns></returns>
        private static System.Data.DataTable createColorTable(DataGridView dgv)
        {
            // Columns are created only while grid row 0 is processed, one per visible grid column,
            // and hidden columns are skipped. A grid with no rows therefore yields a table with no
            // rows and no columns.
            DataTable dt = new DataTable("color");

            foreach (DataGridViewRow dgvr in dgv.Rows)
            {
                // The empty row is added before any column may exist, and columns added later fill
                // it with DBNull. Table rows stay aligned with grid rows, so dt.Rows[dgvr.Index]
                // hits this new row. Example: a 3-row grid with visible A and B and hidden C
                // yields a 3×2 table.
                dt.Rows.Add(new object[] { });

                foreach (DataGridViewColumn column in dgv.Columns)
                {
                    // (非表示項目以外）
                    if (column.Visible)
                    {
                        if (dgvr.Index == 0)
                        {
                            dt.Columns.Add(column.Name, typeof(System.Windows.Media.Color));
                        }


                        // The A, R, G and B bytes of the cell's own style colour are copied
                        // unchanged into a WPF Color, e.g. (255, 255, 0, 0) stays opaque red.
                        System.Drawing.Color cell = dgvr.Cells[column.Name].Style.BackColor;
                        dt.Rows[dgvr.Index][column.Name] = System.Windows.Media.Color.FromArgb(cell.A, cell.R, cell.G, cell.B);

                    }
                }
            }

            return dt;
        }
    }
}
