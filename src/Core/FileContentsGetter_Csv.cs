/*
 * Reads a delimited text file into a DataTable of string columns, one table row per parsed line. A
 * constructor creates the parser, GetFileContents configures it and reads it to the end, and
 * Dispose closes it. The delimiter is a protected field, so a subclass can change it before
 * reading.
 */
using System;
using System.Text;
using System.Data;
using Microsoft.VisualBasic.FileIO;

namespace Core
{
    /// <summary>
    /// CSVファイルの内容を取得するクラス
    /// </summary>
    public class FileContentsGetter_Csv : IDisposable
    {
        /// <summary>
        /// パーサ
        /// </summary>
        TextFieldParser parser;
        /// <summary>
        /// 区切り記号
        /// </summary>
        protected string delimiter = ",";
        /// <summary>
        /// Dispose後かどうか
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath"></param>
        public FileContentsGetter_Csv(string filePath)
        {
            this.parser = new TextFieldParser(filePath);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encoding"></param>
        public FileContentsGetter_Csv(string filePath, Encoding encoding)
        {
            this.parser = new TextFieldParser(filePath, encoding);
        }

        /// <summary>
        /// CSVファイルの内容を取得する
        /// </summary>
        /// <returns></returns>
        public DataTable GetFileContents()
        {
            DataTable tbl = new DataTable();

            // The parser is set up here rather than in the constructors, so whatever value the
            // delimiter field holds at this point is the one used.
            this.parser.TextFieldType = FieldType.Delimited;
            this.parser.SetDelimiters(delimiter);
            this.parser.TrimWhiteSpace = false;

            //終端まで繰り返す
            while (!parser.EndOfData)
            {
                //行を読み出す
                string[] rowData = parser.ReadFields();

                //必要ならば列を追加する
                for (int i = tbl.Columns.Count; i <= rowData.Length - 1; i++)
                {
                    // Columns grow with the widest row so far, e.g. a 3-field row creates 1列目 to
                    // 3列目, then a 5-field row adds 4列目 and 5列目, leaving those cells DBNull in
                    // earlier rows.
                    tbl.Columns.Add((i + 1).ToString() + "列目", System.Type.GetType("System.String"));
                }

                //行を追加する
                System.Data.DataRow row = tbl.NewRow();
                // A row shorter than the table leaves its trailing cells DBNull.
                for (int i = 0; i <= rowData.Length - 1; i++)
                {
                    row[i] = rowData[i];
                }
                tbl.Rows.Add(row);
            }

            // An empty file yields a table with no columns and no rows.
            return tbl;
        }

        /// <summary>
        /// オブジェクト後処理
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// オブジェクト後処理
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the parser is closed only once.
            if (this.disposed) return;
            if (disposing)
            {
                //CSVファイルとクローズする
                parser.Close();
                parser.Dispose();
            }
            disposed = true;
        }
    }
}
