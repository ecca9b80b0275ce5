/*
 * Builds a summary table of scanned-data folders found under a root folder. Each folder's
 * ScannedDataInfo.xml is read into one shared DataTable, and the rows it adds are tagged with that
 * folder's path. A folder whose XML is missing or fails to load gets a placeholder row, and that
 * row's index is recorded. After a message box, those rows are rebuilt from the folder's
 * SCANNEDDATABOOK.SSDATA database, and a fresh XML file is written for each. SetReadDataTitle
 * rewrites the title in one folder's XML file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonXDAO;
using Core;
using static CommonXDAO.ScannedDataDAO;

namespace CommonSettingBL
{
    public class TransactionSettings
    {
        public static DataTable GetTransactionSummary(string rootFolder)
        {
            string[] folders = FileControler.GetSubFolders(rootFolder, "SCANNEDDATABOOK.SSDATA");         
            return CreateScannedDataInfoTable(folders);
        }

        public static void SetReadDataTitle(string WriteTitle,string WriteTitlePath)
        {
            DataTable dt = new DataTable();
            string path = Path.Combine(WriteTitlePath, "ScannedDataInfo.xml");
            dt.ReadXml(path);
            // The loop runs only for index 0, so only the first row's title is replaced. The file
            // is then written back together with its schema.
            for (int i = 0; i < 1; i++)
            {
                DataRow dr1 = dt.Rows[i];
                dr1.SetField("title", WriteTitle);
            }
            dt.WriteXml(path, XmlWriteMode.WriteSchema);
        }

        private static DataTable CreateScannedDataInfoTable(
            IEnumerable<string> scannedDataDirectoryPaths)
        {
            DataTable dt = new DataTable();
            dt.TableName = "ScannedDataInfo";
            dt.Columns.Add("title", typeof(string));
            dt.Columns.Add("sheetType", typeof(string));
            dt.Columns.Add("creationTime", typeof(string));
            dt.Columns.Add("sheetCount", typeof(int));
            dt.Columns.Add("folderPath", typeof(string));
            dt.Columns["title"].Caption = "タイトル";
            dt.Columns["sheetType"].Caption = "シート型番";
            dt.Columns["creationTime"].Caption = "作成日時";
            dt.Columns["sheetCount"].Caption = "読み取り枚数";

            // Holds the row indexes of placeholder rows. Each index is taken as Rows.Count just
            // before addDataRow, so it points at the row that call appends.
            List<int> errorRowNumber = new List<int>();
            foreach (string directoryPath in scannedDataDirectoryPaths)
            {
                string path = Path.Combine(directoryPath, "ScannedDataInfo.xml");
                if (File.Exists(path))
                {
                    // ReadXml appends to the same table each time, so the rows from startRow up to
                    // endRow are exactly the ones this folder supplied. Only those rows get this
                    // folder's path below.
                    int startRow = dt.Rows.Count;
                    try
                    {
                        dt.ReadXml(path);
                    }
                    catch (Exception)
                    {
                        // A file that exists but cannot be read is handled the same way as a
                        // missing one. Its folder still gets a placeholder row, and the loop below
                        // also stamps that row's folderPath.
                        errorRowNumber.Add(dt.Rows.Count);
                        addDataRow( directoryPath, ref dt);
                    }
                    int endRow = dt.Rows.Count;
                    for (int i = startRow; i < endRow; i++)
                    {
                        var row = dt.Rows[i];
                        row.SetField<string>("folderPath", directoryPath);
                    }
                }
                else
                {
                    errorRowNumber.Add(dt.Rows.Count);
                    addDataRow(directoryPath, ref dt);
                }
            }

            if(errorRowNumber.Count>0)
            {
                MessageBox.Show("読み取りデータ一覧の取得に失敗しました。\r\n" +
                    "データが破損している可能性があるため、データの修復を行います。\r\n" +
                    "修復の際タイトル（読み取りデータ名）には読み取りデータのフォルダ名を使用します。","",MessageBoxButtons.OK);

                // The repair loop is the DoWork handler given to FormLoadingRing. The handler
                // captures dt, so the rows it repairs are changed in the same table this method
                // returns.
                using (FormLoadingRing form = new FormLoadingRing(new DoWorkEventHandler((sender2, e2) =>
                    {
                        foreach (var item in errorRowNumber)
                        {
                            // Every recorded index points to a row built by addDataRow, which
                            // always sets folderPath to the folder that needs repair.
                            string path = dt.Rows[item]["folderPath"].ToString();

                            //SCANNEDDATABOOK.SSDATAから値を取得。
                            Array array = createEntity(path);

                            //行内にデータを入れる。
                            createScannedDatatable(ref dt, item, path, array);

                            //ScannedDataInfo.xmlを作成
                            createScannedDataInfoXml(path, array);
                        }
                        
                    }), null))
                { form.ShowDialog(); }
            }

            return dt;
        }


        /// <summary>
        /// Placeholder values come from the folder itself: its name becomes the title and its
        /// creation time the date. sheetType is a fixed placeholder text, and sheetCount is -1,
        /// which sets these rows apart from counts read from XML.
        /// </summary>
        private static void addDataRow(string dirPath, ref DataTable dt)
        {
            //フォルダ情報から仮の行を追加
            DataRow dr1 = dt.NewRow();
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(dirPath);
            dr1.SetField<string>("title", dirInfo.Name);
            dr1.SetField<string>("sheetType", "SN-XXXX");
            dr1.SetField<string>("creationTime", dirInfo.CreationTime.ToString("yyyy/MM/dd HH:mm:ss"));
            dr1.SetField<int>("sheetCount", -1);
            dr1.SetField<string>("folderPath", dirPath);
            dt.Rows.Add(dr1);
        }

        /// <summary>
        /// obj is expected in the layout createEntity returns: index 0 holds the sheet count and
        /// index 1 the joined sheet types. The title and date again come from the folder, not from
        /// the database.
        /// </summary>
        private static void createScannedDatatable(ref DataTable dt, int rowNumber,string folderPath, Array obj)
        {
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(folderPath);
            dt.Rows[rowNumber]["title"] = dirInfo.Name;
            dt.Rows[rowNumber]["sheetType"] = obj.GetValue(1).ToString();
            dt.Rows[rowNumber]["creationTime"] = dirInfo.CreationTime
            .ToString("yyyy/MM/dd HH:mm:ss");
            dt.Rows[rowNumber]["sheetCount"] = Convert.ToInt32(obj.GetValue(0));
        }
        /// <summary>
        /// Opens the folder's database with the ACE OLE DB provider. It returns a two-element array
        /// of the count of distinct sheetOrderNumber values among error-free image rows and the
        /// comma-joined distinct sheetType values of the scanned pages.
        /// </summary>
        private static Array createEntity(string path)
        {
            string provider = "Microsoft.ACE.OLEDB.12.0";
            string connectionString = StringControler.CreateConnectionString(provider, Path.Combine(path, "SCANNEDDATABOOK.SSDATA"));
            
            int sum_unit;
            string pageTypes;
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, Core.BaseDAO.DBType.Access,false))
            {
              
                DataTable file = dao.GetImageFile();

                // An image row counts only when its readErrorType text is exactly "0".
                var order =  file.AsEnumerable().Where(x => x["readErrorType"].ToString() == "0").Select(x => x);
                // CopyToDataTable throws when no rows pass the filter, so an empty copy of the
                // schema is used instead and such a folder is repaired with a count of 0.
                DataTable copyDT = order.Any() ? order.CopyToDataTable() : file.Clone();

                //部数の取得
                DataTable dt = copyDT.DefaultView.ToTable(true, "sheetOrderNumber");
                // Counts distinct order numbers, not rows. For example, error-free rows with
                // sheetOrderNumber 1, 1 and 2 give sum_unit 2.
                sum_unit =　dt.Rows.Count;

                #region 基幹情報の取得

                    //sheetTypeをカンマ区切りで連結
                    DataTable sheetType = dao.GetScannedDataPage().DefaultView.ToTable(true, "sheetType");
                    // For example, distinct page types A and B give "A,B". With no pages the
                    // result is an empty string.
                    pageTypes = string.Join(",", sheetType.AsEnumerable().Select(row => row.Field<string>("sheetType")));

                #endregion
            }
            
            object[] objArray = new object[2];
            objArray[0] = sum_unit;
            objArray[1] = pageTypes;
            return objArray.ToArray();
        }

        /// <summary>
        /// Writes a one-row ScannedDataInfo.xml into the folder. It holds the same four columns as
        /// the summary table, minus folderPath, so the next summary read finds a readable file
        /// there.
        /// </summary>
        private static void createScannedDataInfoXml(string folderPath, Array obj)
        {
            DataTable dt = new DataTable();
            dt.TableName = "ScannedDataInfo";
            dt.Columns.Add("title", typeof(string));
            dt.Columns.Add("sheetType", typeof(string));
            dt.Columns.Add("creationTime", typeof(string));
            dt.Columns.Add("sheetCount", typeof(int));

            DataRow newDatarow = dt.NewRow();
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(folderPath);
            newDatarow.SetField<string>("title", dirInfo.Name);
            newDatarow.SetField<string>("sheetType", obj.GetValue(1).ToString());
            newDatarow.SetField<string>("creationTime", dirInfo.CreationTime
            .ToString("yyyy/MM/dd HH:mm:ss"));
            newDatarow.SetField<int>("sheetCount", Convert.ToInt32(obj.GetValue(0)));
            dt.Rows.Add(newDatarow);
            createScannedDatainfoxml(dt, folderPath);
        }

        private static string[] getSubFolderSummary(string rootFolder)
        {
            return null;
        }

        private static void createScannedDatainfoxml(DataTable dt, string path)
        {
            string newScannedDataInfoPath = Path.Combine(path, "ScannedDataInfo.xml");

            XControler.DatatableToXML(dt, newScannedDataInfoPath);
        }
    }
}
