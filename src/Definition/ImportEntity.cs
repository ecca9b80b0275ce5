/*
 * Loads a CSV, .xls or .xlsx file into a DataSet that ImportEntity owns, then lists its table and
 * column names and builds a cleaned table from chosen rows. UpdateFileContents must run before
 * GetFileContentsTablesColumnNameList and GetFileContentsDt, because both read fileContents
 * without a null check. Each ImportItem maps a source column (targetColumnName) to an output
 * column (importItemName). Of its check settings, this class reads only insert0 and minimumDigit.
 * The held DataSet is disposed when a new file replaces it or when the entity is disposed.
 */
namespace Definition {
    using Core;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;

    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml.Serialization;
    public class ImportEntity : IDisposable {
        /// <summary>
        /// Value type, so assigning or passing an ImportItem copies all eleven fields; the flags
        /// and limits other than insert0 and minimumDigit are only carried here.
        /// </summary>
        public struct ImportItem {
            public string importItemName;
            public bool lockedImportItemName;

            public string targetColumnName;
            public bool key;
            public bool checkDigit;
            public bool insert0;
            public int maximumDigit;
            public int minimumDigit;
            public bool checkFormat;
            public string format;
            public bool checkDuplication;

            public ImportItem(string _importItemName, bool _lockedImportItemName, string _targetColumnName, bool _key, bool _checkDigit, bool _insert0, int _maximumDigit, int _minimumDigit, bool _checkFormat, string _format, bool _checkDuplication) {
                this.importItemName = _importItemName;
                this.lockedImportItemName = _lockedImportItemName;
                this.targetColumnName = _targetColumnName;
                this.key = _key;
                this.checkDigit = _checkDigit;
                this.insert0 = _insert0;
                this.maximumDigit = _maximumDigit;
                this.minimumDigit = _minimumDigit;
                this.checkFormat = _checkFormat;
                this.format = _format;
                this.checkDuplication = _checkDuplication;
            }

            public ImportItem Copy() {
                return new ImportItem() {
                    importItemName = this.importItemName,
                    lockedImportItemName = this.lockedImportItemName,
                    targetColumnName = this.targetColumnName,
                    key = this.key,
                    checkDigit = this.checkDigit,
                    insert0 = this.insert0,
                    maximumDigit = this.maximumDigit,
                    minimumDigit = this.minimumDigit,
                    checkFormat = this.checkFormat,
                    format = this.format,
                    checkDuplication = this.checkDuplication
                };
            }
        }
        /// <summary>
        /// インポートの種類. The numbers are the alert types the import window passes to the checks.
        /// </summary>
        public enum eImportType {
            /// <summary>この形式の問題設定</summary>
            QuestionSettingForMarkKun = 2,
        }

        /// <summary>
        /// Null until the first successful load, and again after Dispose or after a load that
        /// throws.
        /// </summary>
        private DataSet fileContents;
        private const string csvEncode = "Shift_JIS";

        public DataSet FileContents {
            get {
                return this.fileContents;
            }
        }

        /// <summary>
        /// The old DataSet is released first, so a failed load or an unknown extension leaves
        /// fileContents null. The extension is lowercased, so ".CSV" matches the ".csv" case; a
        /// path with no extension falls to the default case and throws.
        /// </summary>
        public void UpdateFileContents(string filePath) {
            if (this.fileContents != null) {
                this.fileContents.Dispose();
                this.fileContents = null;
            }
            switch (Path.GetExtension(filePath).ToLower()) {
                case ".csv":
                this.fileContents = this.GetCsvFileContents(filePath);
                return;
                case ".xls":
                this.fileContents = this.GetExcelFileContents(filePath);
                return;
                case ".xlsx":
                this.fileContents = this.GetExcelXlsxFileContents(filePath);
                return;
                default:
                throw new ArgumentOutOfRangeException();
            }
        }

        private DataSet GetExcelXlsxFileContents(string filePath) {
            DataSet dataSet;
            // The xlsx reader receives the path both in its constructor and in GetFileContents.
            using (FileContentsGetter_Xlsx fileContentsGetter_Xlsx = new FileContentsGetter_Xlsx(filePath)) {
                dataSet = fileContentsGetter_Xlsx.GetFileContents(filePath);
            }
            return dataSet;
        }

        private DataSet GetExcelFileContents(string filePath) {
            DataSet fileContents;
            using (FileContentsGetter_Excel fileContentsGetter_Excel = new FileContentsGetter_Excel(filePath)) {
                fileContents = fileContentsGetter_Excel.GetFileContents();
            }
            return fileContents;
        }

        private DataSet GetCsvFileContents(string filePath) {
            DataSet dataSet = new DataSet();
            // CSV text is decoded with the Shift_JIS code page rather than the default encoding.
            using (FileContentsGetter_Csv fileContentsGetter_Csv = new FileContentsGetter_Csv(filePath, Encoding.GetEncoding(csvEncode))) {
                dataSet.Tables.Add(fileContentsGetter_Csv.GetFileContents());
                // A CSV yields exactly one table, renamed to this fixed name so callers can select
                // it like an Excel sheet.
                dataSet.Tables[0].TableName = "CSVファイル";
            }
            return dataSet;
        }

        public List<string> GetFileContentsTableNameList() {
            List<string> list = new List<string>();
            // Returns an empty list instead of failing when no file has been loaded.
            if (this.fileContents != null) {
                for (int i = 0; i < this.fileContents.Tables.Count; i++) {
                    list.Add(this.fileContents.Tables[i].TableName);
                }
            }
            return list;
        }

        public List<string> GetFileContentsTablesColumnNameList(string tableName) {
            List<string> list = new List<string>();
            // An unknown table name gives an empty list.
            if (this.fileContents.Tables.Contains(tableName)) {
                DataTable dataTable = this.fileContents.Tables[tableName];
                for (int i = 0; i < dataTable.Columns.Count; i++) {
                    list.Add(dataTable.Columns[i].ColumnName);
                }
            }
            return list;
        }

        private bool disposed;

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // The disposed flag makes repeated calls no-ops; with disposing false nothing is
            // released.
            if (!this.disposed) {
                if (disposing && this.fileContents != null) {
                    this.fileContents.Dispose();
                    this.fileContents = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// startRow and endRow are inclusive zero-based row indexes into the source table, so
        /// startRow 1 and endRow 3 copy rows 1, 2 and 3. An index outside the source rows throws,
        /// and an unknown table name returns the columns with no rows.
        /// </summary>
        public DataTable GetFileContentsDt(List<ImportItem> importItemList, string tableName, int startRow, int endRow) {
            DataTable dataTable = new DataTable();
            for (int i = 0; i < importItemList.Count; i++) {
                // The output has one column per item, named by importItemName, so two items with
                // the same name cannot both be added.
                dataTable.Columns.Add(importItemList[i].importItemName);
            }
            if (this.fileContents.Tables.Contains(tableName)) {
                DataTable dataTable2 = this.fileContents.Tables[tableName];
                int num = startRow;
                while (num < endRow + 1) {
                    DataRow dataRow = dataTable2.Rows[num];
                    DataRow dataRow2 = dataTable.NewRow();
                    for (int j = 0; j < importItemList.Count; j++) {
                        ImportItem importItem = importItemList[j];
                        // Trimming and removing CR and LF turns " 12\r\n" into "12"; a DBNull cell
                        // becomes an empty string.
                        string text = dataRow[importItem.targetColumnName].ToString().Trim().Replace("\r", "")
                            .Replace("\n", "");
                        // Padding applies only to non-empty values: "42" with minimumDigit 5
                        // becomes "00042", while a value already at least minimumDigit long is
                        // left unchanged.
                        if (importItem.insert0 && text.Length > 0) {
                            while (text.Length < importItem.minimumDigit) {
                                text = "0" + text;
                            }
                        }
                        // Every output cell is stored as a string.
                        dataRow2[importItem.importItemName] = text;
                    }
                    dataTable.Rows.Add(dataRow2);
                    num++;
                }
            }
            return dataTable;
        }
    }
}
