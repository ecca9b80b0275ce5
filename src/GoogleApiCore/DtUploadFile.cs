/*
 * Keeps an in-memory table linking each course and user to the Drive file IDs of uploaded files,
 * guarded by one reader-writer lock. AddRow appends a record under the write lock, while
 * getDviveFileldIdArray takes the read lock, copies the table and returns a filtered query over
 * that copy. The lock is static, so every instance shares it even though each instance owns its
 * own table.
 */
using System.Data;
using System.Linq;
using System.Threading;


namespace GoogleApiCore
{
    class DtUploadFile
    {

        /// <summary>
        /// Static, so AddRow calls on different instances still wait for each other.
        /// </summary>
        private static ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public DataTable DriveFileIdTable;
        public DtUploadFile()
        {
            // dtを生成
            setUploadIdTable();
        }

        private void setUploadIdTable()
        {
            DriveFileIdTable = new DataTable();

            // Columns are added without a type, so they hold strings, which matches the
            // Field<string> reads in getDviveFileldIdArray.
            DriveFileIdTable.Columns.Add("courseId");
            DriveFileIdTable.Columns.Add("FileName");
            DriveFileIdTable.Columns.Add("driveFileId");
            DriveFileIdTable.Columns.Add("userId");
        }
        public void AddRow(string courseId, string reportFilePath, string driveFileId, string userId)
        {
            _locker.EnterWriteLock();

            try
            {
                DataRow Dr = DriveFileIdTable.NewRow();
                Dr["courseId"] = courseId;
                Dr["FileName"] = reportFilePath;
                Dr["driveFileId"] = driveFileId;
                Dr["userId"] = userId;

                DriveFileIdTable.Rows.Add(Dr);
            }
            finally
            {
                _locker.ExitWriteLock();
            }

        }

        public EnumerableRowCollection<string> getDviveFileldIdArray(string courseId, string userId)
        {
            _locker.EnterReadLock();

            try
            {    // 対象の行を指定して,driveのfileidカラムのみ抽出
                // Only Copy runs under the read lock; Where and Select run later, when the caller
                // enumerates, against that snapshot, so rows added afterwards are not seen.
                EnumerableRowCollection<string> results =
                    DriveFileIdTable.Copy().AsEnumerable()
                        .Where(dfDr => dfDr.Field<string>("courseId") == courseId && dfDr.Field<string>("userId") == userId)             // 絞り込み
                        .Select(dfDr => dfDr.Field<string>("driveFileId"));　　　　// 抽出
                return results;
            }
            finally
            {
                _locker.ExitReadLock();
            }

        }
        /// <summary>
        /// タイムアウトありで書き込みロックを取得して解放するメソッド
        /// タイムアウトが起きた場合はfalseを返す
        /// </summary>
        /// 
        public bool AddWithTimeout(int key, string value, int timeout)
        {
            // 書き込みロック
            if (_locker.TryEnterWriteLock(timeout))
            {
                try
                {
                }
                finally
                {
                    // ロック解除
                    _locker.ExitWriteLock();
                }

                return true;
            }
            else
            {
                // タイムアウト
                return false;
            }
        }
    }
}
