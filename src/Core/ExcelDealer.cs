/*
 * Wraps Excel automation over COM to check whether Excel can start, record its version, and read
 * worksheets into DataTable or DataSet objects. The constructor runs a trial start through
 * StartupExcelProcess followed by QuitExcelApplication, which leaves StartableExcelProcess,
 * ExcelAppVersion and UsableFileType_XLSX set for callers. The instance fields hold one chain of
 * Application, Workbooks, Workbook, Sheets and Worksheet. StartupExcelProcess, AddNewBook and
 * OpenExcelFile build that chain from the top down, so StartupExcelProcess must set xlApp before
 * the other two are called. The reader methods never touch these fields; each one creates, uses
 * and quits its own Excel instance per call.
 */
using System;
using System.Data;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Core
{
    public partial class ExcelDealer : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Shared Excel instance. StartupExcelProcess creates it only while it is null, so repeated
        /// startups reuse one process.
        /// </summary>
        protected Excel.Application xlApp;
        protected Excel.Workbooks xlBooks;
        protected Excel.Workbook xlBook;
        protected Excel.Workbook xlBook2;
        protected Excel.Sheets xlSheets;
        protected Excel.Worksheet xlSheet;
        protected Excel.Sheets xlSheets2;
        protected Excel.Worksheet xlSheet2;
        protected Excel.Range xlRange;
        protected Excel.Range xlRange2;
        protected Excel.Range pasteRange;
        protected Excel.PivotCaches xlPivotCaches;
        protected Excel.PivotCache xlPivotCache;

        /// <summary>
        /// True only when the last trial in setStartableExcelProcess or SetExcelAppVersion got
        /// through StartupExcelProcess without an exception.
        /// </summary>
        private bool startableExcelProcess;
        /// <summary>
        /// Parsed from Application.Version in StartupExcelProcess; it stays at its default of 0 if
        /// no startup has reached the parse.
        /// </summary>
        private double excelAppVersion;
        private bool usableFileType_XLSX;//許容するファイルが拡張子xlsxであるかどうか

        /// <summary>
        /// インスタンス化されると初めにExcel.Applicationをnullに初期化し、
        /// 動作可能なExcelプロセスが起動できるかどうかをチェックし、
        /// QuitExcelApplication()で全てのExcel関連のメモリを開放して終了する
        /// </summary>
        public ExcelDealer()
        {
            //IDisposable用
            disposed = false;

            //早見用=========================
            //==========================
            xlApp = null;
            xlBooks = null;
            xlBook = null;
            xlBook2 = null;
            xlSheets = null;
            xlSheet = null;
            xlSheets2 = null;
            xlSheet2 = null;
            xlRange = null;
            xlRange2 = null;
            xlPivotCaches = null;
            xlPivotCache = null;
            //============================
            //===========================
            setStartableExcelProcess();
            //===========================
            //============================
        }

        /// <summary>
        /// 動作可能なExcelプロセスが起動できるかどうかをstaticにチェックする
        /// </summary>
        public static bool CheckStartableExcelProcess()
        {
            try
            {
                // Starts a throwaway instance from the CLSID, quits it and hands it to
                // MRComObject. Any exception from creation, cast or quit yields false. It shares
                // nothing with the instance fields, so it can be called without constructing
                // ExcelDealer.
                Excel.Application tempApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                tempApp.Quit();
                MRComObject(ref tempApp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 動作可能なExcelプロセスが起動できるかどうかをチェックし、動作可能であったためtrue、動作不可能（Excel.Application内でException）であったためfalse
        /// </summary>
        public bool StartableExcelProcess
        {
            get
            {
                return startableExcelProcess;
            }
        }

        /// <summary>
        /// 動作可能なExcelプロセスが起動できるかどうかをチェック
        /// </summary>
        private void setStartableExcelProcess()
        {
            // Any exception from StartupExcelProcess marks the process as not startable, including
            // a failed version parse.
            try
            {
                StartupExcelProcess();
                startableExcelProcess = true;
            }
            catch
            {
                startableExcelProcess = false;
            }
            finally
            {
                // Runs on success and failure alike, so the trial ends with QuitExcelApplication
                // even after the version was read.
                QuitExcelApplication();
            }
        }

        /// <summary>
        /// Excelプロセスを起動し、バージョンとxlsxの使用可否を取得する
        /// </summary>
        ///<param name="visible">Excelを起動してユーザーの目に見えるようにするかどうか</param>
        ///<param name="displayAlerts">Excelの警告ダイヤログをユーザーに表示するかどうか</param>
        public void StartupExcelProcess(bool visible = false, bool displayAlerts = false)
        {
            // Reuses an existing xlApp, so a second call does not start a second Excel. Visible
            // and DisplayAlerts are still reapplied on every call.
            if (xlApp == null)
            {
                xlApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            }
            xlApp.Visible = visible;
            xlApp.DisplayAlerts = displayAlerts;

            // Version arrives as a string such as "12.0", which parses to 12.
            excelAppVersion = double.Parse(xlApp.Version);

            // A version of 12 or above enables xlsx: "12.0" gives true and "11.0" gives false.
            usableFileType_XLSX = (excelAppVersion >= 12);

            // This Workbooks reference is what AddNewBook and OpenExcelFile later replace.
            xlBooks = xlApp.Workbooks;
        }

        /// <summary>
        /// 動作可能なExcelプロセスのExcelバージョン（Excel2007は12.0、Excel~2003は11.0）
        /// </summary>
        public double ExcelAppVersion
        {
            get
            {
                return excelAppVersion;
            }
        }

        /// <summary>
        /// Excelプロセスが動作するこのバージョンのExcelまたはファイルがXLSXを拡張子として使えるならtrue
        /// </summary>
        public bool UsableFileType_XLSX
        {
            get
            {
                return usableFileType_XLSX;
            }
        }

        /// <summary>
        /// Excelプロセスを起動してバージョンを取得し、起動できるかどうかを設定する
        /// </summary>
        public void SetExcelAppVersion()
        {
            // Repeats the constructor's trial so version and startability can be refreshed later.
            // It ends with QuitExcelApplication in every case.
            try
            {
                StartupExcelProcess();
                startableExcelProcess = true;
            }
            catch
            {
                startableExcelProcess = false;
            }
            finally
            {
                QuitExcelApplication();
            }
        }

        /// <summary>
        /// Excelを読み込み、1枚目のシートをDataTableに返す
        /// <para>2枚目以降は捨てる</para>
        /// </summary>
        /// <param name="path">Excelファイルの絶対パス・拡張子まで</param>
        /// <returns></returns>
        public DataTable ExcelReader(string path)
        {
            DataTable dt = new DataTable();
            // Uses a private Excel instance separate from xlApp, so reading works whether or not
            // the shared process is running.
            Excel.Application excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            try
            {
                excelApp.Visible = false;
                Excel.Workbook book = excelApp.Workbooks.Open(path);
                Excel.Worksheet ss = book.Sheets[1];
                ss.Select();
                // lastRow is the row of the sheet's last used cell. With data in A1:C5 it is 5,
                // and lastCol from UsedRange is 3.
                int lastRow = ss.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                int lastCol = ss.UsedRange.Columns.Count;
                // Columns are first added under placeholder names and then renamed from row 1, so
                // the table has exactly lastCol columns. Two equal header texts make the rename
                // throw, because a DataTable rejects duplicate column names.
                for (int i = 0; i < lastCol; i++)
                {
                    dt.Columns.Add("ダミー" + i.ToString());
                }
                for (int i = 0; i < lastCol; i++)
                {
                    Excel.Range cell = ss.Cells[1, i + 1];
                    dt.Columns[i].ColumnName = cell.Value2;
                }
                Excel.Range range = ss.Range["A2"].Resize[lastRow, lastCol];
                // Row 1 is the header, so data runs from row 2 to lastRow. In the A1:C5 example
                // that gives 4 DataRows, each filled cell by cell into the column at index j - 1.
                for (int i = 2; i <= lastRow; i++)
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 1; j <= lastCol; j++)
                    {
                        range = ss.Cells[i, j];
                        // Value2 gives raw cell values, so dates arrive as serial numbers rather
                        // than DateTime.
                        dr[dt.Columns[j - 1].ColumnName] = range.Value2;
                    }
                    dt.Rows.Add(dr);
                }
                book.Close();
                excelApp.Quit();
            }
            catch (Exception e)
            {
                // On any failure it writes a message to the console, quits the private Excel and
                // rethrows, so callers still see the exception.
                Console.Write("Excelファイルを読み込めませんでした。");
                excelApp.Quit();
                throw e;
            }
            return dt;
        }
        /// <summary>
        /// Excelを読み込み、2枚目のシートをDataTableに返す
        /// </summary>
        /// <param name="path">Excelファイルの絶対パス・拡張子まで</param>
        /// <returns></returns>
        public DataTable ExcelReader2ndSeet(string path)
        {
            DataTable dt = new DataTable();
            Excel.Application excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            try
            {
                excelApp.Visible = false;
                Excel.Workbook book = excelApp.Workbooks.Open(path);
                // Same steps as ExcelReader, but for the second sheet, and header texts pass
                // through ToString. The workbook needs at least two sheets; otherwise the indexer
                // throws and the catch quits Excel.
                Excel.Worksheet ss = book.Sheets[2];
                ss.Select();
                int lastRow = ss.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                int lastCol = ss.UsedRange.Columns.Count;
                for (int i = 0; i < lastCol; i++)
                {
                    dt.Columns.Add("ダミー" + i.ToString());
                }
                for (int i = 0; i < lastCol; i++)
                {
                    Excel.Range cell = ss.Cells[1, i + 1];
                    dt.Columns[i].ColumnName = cell.Value2.ToString();
                }
                Excel.Range range = ss.Range["A2"].Resize[lastRow, lastCol];
                for (int i = 2; i <= lastRow; i++)
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 1; j <= lastCol; j++)
                    {
                        range = ss.Cells[i, j];

                        dr[dt.Columns[j - 1].ColumnName] = range.Value2;
                    }
                    dt.Rows.Add(dr);
                }
                excelApp.Quit();
            }
            catch (Exception e)
            {
                Console.Write("Excelファイルを読み込めませんでした。");
                excelApp.Quit();
                throw e;
            }
            return dt;
        }
        /// <summary>
        /// Excelを読み込み、3枚目のシートをDataTableに返す
        /// </summary>
        /// <param name="path">Excelファイルの絶対パス・拡張子まで</param>
        /// <returns></returns>
        public DataTable ExcelReader3rdSeet(string path)
        {
            DataTable dt = new DataTable();
            Excel.Application excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            try
            {
                excelApp.Visible = false;
                Excel.Workbook book = excelApp.Workbooks.Open(path);
                // Sheets are indexed from 1, so this is the third sheet. A workbook with fewer
                // than three sheets fails here and goes to the catch.
                Excel.Worksheet ss = book.Sheets[3];
                ss.Select();
                int lastRow = ss.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                int lastCol = ss.UsedRange.Columns.Count;
                for (int i = 0; i < lastCol; i++)
                {
                    dt.Columns.Add("ダミー" + i.ToString());
                }
                for (int i = 0; i < lastCol; i++)
                {
                    Excel.Range cell = ss.Cells[1, i + 1];
                    dt.Columns[i].ColumnName = cell.Value2.ToString();
                }
                Excel.Range range = ss.Range["A2"].Resize[lastRow, lastCol];
                for (int i = 2; i <= lastRow; i++)
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 1; j <= lastCol; j++)
                    {
                        range = ss.Cells[i, j];

                        dr[dt.Columns[j - 1].ColumnName] = range.Value2;
                    }
                    dt.Rows.Add(dr);
                }
                excelApp.Quit();
            }
            catch (Exception e)
            {
                Console.Write("Excelファイルを読み込めませんでした。");
                excelApp.Quit();
                throw e;
            }
            return dt;
        }
        /// <summary>
        /// Excelを読み込み、全てのシートをDataSetに返す
        /// </summary>
        /// <param name="path">絶対パス</param>
        /// <returns></returns>
        public DataSet ExcelReaderAllSheet(string path)
        {
            DataSet ds = new DataSet();
            Excel.Application excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            try
            {
                excelApp.Visible = false;
                Excel.Workbook book = excelApp.Workbooks.Open(path);

                // Sheet indexes are 1-based, so s runs from 1 to Count inclusive. Each sheet
                // becomes one DataTable named after the sheet, added in workbook order.
                for (int s = 1; s <= book.Sheets.Count; s++)
                {
                    DataTable dt = new DataTable();
                    
                    Excel.Worksheet ss = book.Sheets[s];
                    ss.Select();
                    dt.TableName = ss.Name;

                    int lastRow = ss.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                    int lastCol = ss.UsedRange.Columns.Count;

                    for (int i = 0; i < lastCol; i++)
                    {
                        dt.Columns.Add("ダミー" + i.ToString());
                    }
                    for (int i = 0; i < lastCol; i++)
                    {
                        Excel.Range cell = ss.Cells[1, i + 1];
                        // Convert.ToString accepts any header type, so a numeric header such as 1
                        // becomes the name "1".
                        dt.Columns[i].ColumnName = Convert.ToString((object)cell.Value2);
                    }
                    Excel.Range range = ss.Range["A2"].Resize[lastRow, lastCol];
                    for (int i = 2; i <= lastRow; i++)
                    {
                        DataRow dr = dt.NewRow();
                        for (int j = 1; j <= lastCol; j++)
                        {
                            range = ss.Cells[i, j];
                            dr[dt.Columns[j - 1].ColumnName] = range.Value2;
                        }
                        dt.Rows.Add(dr);
                    }
                    ds.Tables.Add(dt);
                }
                book.Close();
                excelApp.Quit();

            }
            catch (Exception e)
            {
                Console.Write("Excelファイルを読み込めませんでした。");
                excelApp.Quit();
                throw e;
            }
            return ds;
        }

        /// <summary>
        /// 新しく起動開始したExcelプロセス（Excel.Application）をもつExcel.Workbook（ブック）を生成する
        /// </summary>
        public void AddNewBook()
        {
            // Existing sheet, sheets, book and books references go to MRComObject from child to
            // parent before new ones are fetched. The method relies on xlApp having been set by
            // StartupExcelProcess.
            MRComObject(ref xlSheet);
            MRComObject(ref xlSheets);
            MRComObject(ref xlBook);
            MRComObject(ref xlBooks);

            xlBooks = xlApp.Workbooks;
            xlBook = xlBooks.Add();


            xlSheets = xlBook.Sheets;
            // Sheets is 1-based, so index 1 is the first sheet of the new workbook.
            xlSheet = (Excel.Worksheet)xlSheets[1];
        }

        /// <summary>
        /// Excel.Application（環境によっては画面非表示）の表示・非表示の切り替え
        /// </summary>
        public bool ApplicationVisiblity
        {
            get
            {
                // Reads and writes the shared xlApp directly, so StartupExcelProcess must have set
                // it first.
                return xlApp.Visible;
            }
            set
            {
                xlApp.Visible = value;
            }
        }

        /// <summary>
        /// Excelファイルをpathで指示された絶対パスでOpenする
        /// </summary>
        /// <param name="fName">fName：絶対パス＆拡張子まで</param>
        public void OpenExcelFile(string fName)
        {
            // An empty name returns without touching any field, which leaves the previous workbook
            // chain in place. A null name throws at the Length check.
            if (fName.Length < 1)
                return;

            // Each field goes to MRComObject just before it is replaced, walking from Workbooks
            // down to the first Worksheet. After a successful call the fields describe the file
            // opened last.
            MRComObject(ref xlBooks);
            xlBooks = xlApp.Workbooks;

            MRComObject(ref xlBook);
            xlBook = xlBooks.Open(fName);
            MRComObject(ref xlSheets);
            xlSheets = xlBook.Sheets;

            MRComObject(ref xlSheet);
            xlSheet = (Excel.Worksheet)xlSheets[1];
        }
    }

}
