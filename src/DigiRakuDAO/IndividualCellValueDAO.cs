/*
 * Wraps an SQLite connection, opened through BaseDAO, to create the individual cell value table.
 * The table-creation query is not written inline; it is read from a settings file that sits beside
 * the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using static Definition.Enums;
using Core;

namespace DigiRakuDAO
{
    /// <summary>
    /// デジラクデータ.スクレイプ済みデータ群のDAOクラス
    /// </summary>
    public class IndividualCellValueDAO : BaseDAO
    {
        /// <summary>
        /// 親単位
        /// </summary>
        private long parentDataUnit;

        /// <summary>
        /// クエリDAO
        /// </summary>
        private XControler xc;

        public IndividualCellValueDAO(string connectionString,
                                      long     parentDataUnit)
                                     : base(connectionString,
                                            BaseDAO.DBType.SQLite)
        {
            this.parentDataUnit = parentDataUnit;
            // The query file is found in the executing assembly's folder, not the working
            // directory, so it must be deployed next to the DLL.
            this.xc = new XControler(Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ScannedDataQuery.sssetting"
            ));
        }
        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// 個別セル値テーブルの作成
        /// </summary>
        public void CreateIndividualCellValueTable()
        {
            // This method's own name is the lookup key, so renaming the method changes the key
            // passed to GetStringBy.
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            this.ExecuteNonQuery(query);
        }
    }
}
