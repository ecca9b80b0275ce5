/*
 * Probes three data stores by opening a DAO on the given connection string and database type and
 * issuing one read through it. A read that returns normally yields true with a null exception,
 * while any exception from the read is caught, handed back through the out parameter, and turns
 * into false. Each DAO sits in a using block, so it is disposed whether or not the read throws.
 * The DAO constructors run outside the try, so an exception raised while constructing one leaves
 * the method instead of becoming false. The three methods share no state and can be called in any
 * order.
 */
using CommonXDAO;
using static Core.BaseDAO;
using System;

namespace CommonSettingBL
{
    public class CheckAccessBL
    {
        /// <summary>
        /// シートの情報にコネクションを張った時のエラーを確認
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>エラーが起きたか、出ていた例外（エラーが起きていない場合はnull）</returns>
        public static bool CheckConnectSheetInfo(string connectionString, out Exception exception,DBType targetDbType)
        {
            //とりあえずexception内容取るのみ
            using (SheetInfoDAO sheetInfoDAO = new SheetInfoDAO(connectionString,targetDbType))
            {
                try
                {
                    // The returned sheets are discarded; the call only makes the connection and
                    // query actually run.
                    sheetInfoDAO.GetAllSheets();
                    exception = null;
                    return true;
                }
                catch (Exception ex)
                {
                    // Every exception type is caught here, so the caller must inspect the out
                    // value to tell a bad connection string from a missing table.
                    exception = ex;
                    return false;
                }
            }
        }

        /// <summary>
        /// 読取設定にコネクションを張った時のエラーを確認
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>エラーが起きたか、出ていた例外（エラーが起きていない場合はnull）</returns>
        public static bool CheckConnectReadSetting(string connectionString, out Exception exception,DBType targetDbType)
        {
            using (ReadSettingDAO readSettingDAO = new ReadSettingDAO(connectionString,targetDbType))
            {
                try
                {
                    // As above, the read result is ignored and only whether it throws matters.
                    readSettingDAO.GetReadSetting();
                    exception = null;
                    return true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return false;
                }
            }
        }

        /// <summary>
        /// マーク読みデータにコネクションを張った時のエラーを確認
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>エラーが起きたか、出ていた例外（エラーが起きていない場合はnull）</returns>
        public static bool CheckConnectScannedData(string connectionString, out Exception exception,DBType targetDbType)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString,targetDbType,false))
            {
                try
                {
                    // Only success or failure of this page read is reported; the data itself is
                    // dropped.
                    scannedDataDAO.GetScannedDataPage();
                    exception = null;
                    return true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return false;
                }
            }
        }
    }
}
