/*
 * Reads four settings tables with SQL text that xc returns from ReadSettingQuery.sssetting, names
 * each DataTable, and can bundle them into one DataSet. SetSettingData hands a DataSet or
 * DataTable back to the base class. Two more methods test for a column and add it.
 */
using System;
using System.Data;
 
using Core;
using System.Reflection;

namespace CommonXDAO
{
    public class ReadSettingDAO : BaseDAO
    {

        private XControler xc;

        public ReadSettingDAO(string connString, DBType targetDB) : base(connString, targetDB)
        {
            this.xc = new XControler(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ReadSettingQuery.sssetting"));
        }
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    xc.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Tables land in a fixed order at indexes 0 to 3: ReadSetting, ImageFileExtension,
        /// TargetFilesSortItem, OptionValue. Each getter sets a distinct TableName first, which
        /// DataSet.Tables.Add requires because it rejects duplicate names.
        /// </summary>
        public DataSet GetDataSet()
        {
            DataSet dataSet = new DataSet();

            dataSet.Tables.Add(this.GetReadSetting());
            dataSet.Tables.Add(this.GetImageFileExtension());
            dataSet.Tables.Add(this.GetTargetFilesSortItem());
            dataSet.Tables.Add(this.GetOptionValue());

            return dataSet;
        }
        public DataTable GetReadSetting()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            DataTable dataTable = base.Execute(query);
            // The name lets callers find the table in a DataSet by name rather than by index.
            dataTable.TableName = "ReadSetting";
            return dataTable;
        }

        public DataTable GetImageFileExtension()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            DataTable dataTable = base.Execute(query);
            dataTable.TableName = "ImageFileExtension";
            return dataTable;
        }

        public DataTable GetTargetFilesSortItem()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            DataTable dataTable = base.Execute(query);
            dataTable.TableName = "TargetFilesSortItem";
            return dataTable;
        }

        public DataTable GetOptionValue()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            DataTable dataTable = base.Execute(query);
            dataTable.TableName = "OptionValue";
            return dataTable;
        }

        // 設定データの更新
        public int SetSettingData(DataSet dataSet)
        {
            // The result of ExecuteScalar is discarded and 0 is returned in every case, so the
            // return value carries no outcome.
            this.ExecuteScalar(dataSet);
            return 0;
        }

        public int SetSettingData(DataTable dataTable)
        {
            this.ExecuteScalar(dataTable);
            return 0;
        }



        public DataTable GetTableName()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            DataTable dataTable = base.Execute(query);
            dataTable.TableName = "TableName";
            return dataTable;
        }

        /// <summary>
        /// true　存在する　false＝存在しない
        /// </summary>
        public bool ExistUsesImageAlignerColumn()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Convert.ToBoolean turns a nonzero numeric scalar into true and zero into false.
            return Convert.ToBoolean(ExecuteScalar(query));
        }

        public void AddUsesImageAlignerColumnToReadSetting()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Runs through ExecuteNonQuery, so nothing is returned to the caller.
            this.ExecuteNonQuery(query);
        }

    }
}
