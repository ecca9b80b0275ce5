/*
 * Data folder user entity whose subuser table is decrypted before it is returned. Instances come
 * only from the static factory. The constructor lets the base load both tables, then loads them
 * again with a second DAO opened without the start-up flag, and keeps that second copy.
 */
using CommonXDAO;
using static Core.BaseDAO;
using System.Data;

namespace Definition
{
    /// <summary>
    /// ユーザーごとに異なるオブジェクトです。
    /// データフォルダにユーザーがまだ作られていない場合は、ここのオブジェクトを使用せず、通常の管理者としてのオブジェクトを使用します。
    /// 基本的には、これ(DataFolderUserEntity)を直接使用するのではなく、継承してオブジェクトを定義して使ってください。
    /// </summary>
    public class DataFolderUserEntity_PP : DataFolderUserEntity
    {
        private DataFolderUserEntity_PP(string connectionString, DBType dbType) :
            base(connectionString, dbType, false)
        {
            this.connectionString = connectionString;
            this.dbType = dbType;

            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                userDt = dao.GetDataFolderUserDt();
                userOptionDt = dao.GetDataFolderUserOptionDt();
            }
        }

        /// <summary>
        /// インスタンス化
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static DataFolderUserEntity_PP GetDataFolderUserEntity_PP(string connectionString, DBType dbType)
        {
            return new DataFolderUserEntity_PP(connectionString, dbType);
        }

        /// <summary>
        /// Takes the base's detached copy, which is already filtered to live subusers, has the PC
        /// account column and uses renamed columns, and passes it by ref to
        /// UserInfoBL.Decrypt_DataFolderUserDt. The cached userDt is a separate table and is not
        /// the one handed over.
        /// </summary>
        public override DataTable GetSubusersDt()
        {
            var dt = base.GetSubusersDt();
            UserInfoBL.Decrypt_DataFolderUserDt(ref dt);

            return dt;
        }
    }
}
