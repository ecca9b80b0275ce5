/*
 * Keeps in-memory copies of a data folder's user table and user-option table, loaded once through
 * ScannedDataDAO, and answers queries and edits against those copies. Users are soft-deleted:
 * ISDELETED holds the string form of a bool, and most queries skip rows where it parses as true.
 * Each edit changes the cached table first, then opens a fresh DAO and writes the whole table
 * back, so later reads on this instance see the change without reloading. Options are keyed by
 * user ID and option name; the PC account name is the only option this class writes itself.
 */
using CommonXDAO;
using static Core.BaseDAO;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition
{

    /// <summary>
    /// ユーザーごとに異なるオブジェクトです。
    /// データフォルダにユーザーがまだ作られていない場合は、ここのオブジェクトを使用せず、通常の管理者としてのオブジェクトを使用します。
    /// 基本的には、これ(DataFolderUserEntity)を直接使用するのではなく、継承してオブジェクトを定義して使ってください。
    /// </summary>
    public class DataFolderUserEntity
    {
        /// <summary>
        /// Cached user rows, read as DATAFOLDERUSERID (long), DATAFOLDERUSERNAME,
        /// DATAFOLDERUSERLICENSECODE, DATAFOLDERUSERLEVEL (long) and ISDELETED (text). The add and
        /// delete methods change rows here and then write this table back.
        /// </summary>
        protected DataTable userDt;
        /// <summary>
        /// Cached option rows, each made of DATAFOLDERUSERID, OPTIONNAME and a text OPTIONVALUE;
        /// setOptionValue adds rows or overwrites them here.
        /// </summary>
        protected DataTable userOptionDt;

        /// <summary>
        /// Kept so that each edit method can open its own short-lived DAO against the same store.
        /// </summary>
        protected string connectionString;
        protected DBType dbType;

        /// <summary>
        /// Loads both tables once. isAppStartUpOrSaveFolderChange reaches only this DAO; DAOs
        /// opened by later edits use the default. The constructor is protected, so instances come
        /// from the factory or a subclass.
        /// </summary>
        protected DataFolderUserEntity(string connectionString, DBType dbType, bool isAppStartUpOrSaveFolderChange = false)
        {
            this.connectionString = connectionString;
            this.dbType = dbType;

            using (var dao = new ScannedDataDAO(connectionString, dbType, isAppStartUpOrSaveFolderChange))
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
        public static DataFolderUserEntity GetDataFolderUserEntity(string connectionString, DBType dbType, bool isAppStartUpOrSaveFolderChange = false)
        {
            return new DataFolderUserEntity(connectionString, dbType, isAppStartUpOrSaveFolderChange);
        }




        /// <summary>
        /// Returns the first OPTIONVALUE for this user and option name, or "" when no row matches;
        /// user 7 with no such option gives "". Unlike the user queries, this lookup does not look
        /// at ISDELETED.
        /// </summary>
        private string getOptionValue(string optionName, long userID)//ユーザー
        {
            var options = userOptionDt.AsEnumerable().
                            Where(row => (long)row.Field<long>("DATAFOLDERUSERID") == userID).
                            Where(row => (string)row.Field<string>("OPTIONNAME") == optionName).
                            Select(row => (string)row.Field<string>("OPTIONVALUE"));
            if (options.Count() == 0)
            {
                return "";
            }
            else
            {
                return options.First();
            }
        }

        /// <summary>
        /// 管理者を取得します
        /// </summary>
        /// <returns></returns>
        public DataTable GetAdministratorDt()
        {
            return getUsersDt(Enums.DataFolderUserLevel.administrator);
        }

        /// <summary>
        /// サブユーザーを取得します
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetSubusersDt()
        {
            return getUsersDt(Enums.DataFolderUserLevel.subuser);
        }

        /// <summary>
        /// Builds a detached copy of the users: Clone copies only the schema, and ImportRow then
        /// copies each live row of the level, so changes to the result leave userDt alone. A PC
        /// account name column is added and two columns are renamed for display, so callers must
        /// read the new names.
        /// </summary>
        private DataTable getUsersDt(Enums.DataFolderUserLevel userLevel)
        {
            DataTable ds = new DataTable();
            ds = userDt.Clone();

            // ISDELETED is compared as parsed text; bool.Parse throws on any row whose value is
            // not "True" or "False" in some case.
            var dt = userDt.AsEnumerable().Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                Where(row => (int)row.Field<long>("DATAFOLDERUSERLEVEL") == (int)userLevel);

            foreach (var row in dt)
            {
                ds.ImportRow(row);
            }

            ds.Columns.Add("PCアカウント名", typeof(string));
            foreach (DataRow dr in ds.Rows)
            {
                // Filled per row from the option table, so a user with no stored PC account name
                // gets "".
                dr["PCアカウント名"] = getOptionValue("PCアカウント名", (long.Parse(dr["DATAFOLDERUSERID"].ToString())));
            }


            // The rename comes after the option lookup, which still needs DATAFOLDERUSERID; that
            // column keeps its name, and getAdministartorUserID relies on it.
            ds.Columns["DATAFOLDERUSERNAME"].ColumnName = "採点者名";
            ds.Columns["DATAFOLDERUSERLICENSECODE"].ColumnName = "ライセンスコード";
            return ds;
        }

        /// <summary>
        /// データフォルダに管理者を登録します
        /// </summary>
        /// <param name="licenseCode"></param>
        /// <returns>作成したユーザーのID</returns>
        public long AddAdministrator(string licenseCode)
        {
            long newUserID;
            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                // The new ID is the store's current maximum plus one, read through the DAO and not
                // from userDt; a maximum of 4 gives user 5.
                long currentMaxUserID = dao.GetMaxDataFolderUserID();

                newUserID = currentMaxUserID + 1;
                DataRow dr = this.userDt.NewRow();
                dr["DATAFOLDERUSERID"] = newUserID;
                dr["DATAFOLDERUSERNAME"] = "";//管理ユーザー名はなし
                dr["DATAFOLDERUSERLICENSECODE"] = licenseCode;
                // The level is stored as the enum value; the query methods read it back as a long.
                dr["DATAFOLDERUSERLEVEL"] = Enums.DataFolderUserLevel.administrator;
                // false.ToString() gives "False", which the bool.Parse filters read back as a live
                // user.
                dr["ISDELETED"] = false.ToString();

                userDt.Rows.Add(dr);
                // Writes the whole cached table, the new row included, through the same DAO that
                // supplied the ID.
                dao.UpdateDataFolderUser(userDt);
            }
            return newUserID;
        }

        /// <summary>
        /// データフォルダにサブユーザーを登録します
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseCode"></param>
        /// <returns>作成したユーザーのID</returns>
        public long AddSubuser(string userName, string licenseCode)
        {
            long newUserID;

            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                long currentMaxUserID = dao.GetMaxDataFolderUserID();

                newUserID = currentMaxUserID + 1;
                DataRow dr = this.userDt.NewRow();
                dr["DATAFOLDERUSERID"] = newUserID;
                dr["DATAFOLDERUSERNAME"] = userName;
                dr["DATAFOLDERUSERLICENSECODE"] = licenseCode;
                dr["DATAFOLDERUSERLEVEL"] = Enums.DataFolderUserLevel.subuser;
                dr["ISDELETED"] = false.ToString();

                userDt.Rows.Add(dr);
                dao.UpdateDataFolderUser(userDt);
            }
            return newUserID;
        }

        /// <summary>
        /// ユーザーを削除（論理削除）します
        /// </summary>
        /// <param name="userID"></param>
        public void DeleteUser(long userID)
        {
            // Marks every row with this ID, since the loop does not stop at the first match. An
            // unknown ID leaves the table unchanged, but it is still written. The row stays in the
            // table, so the maximum ID used by the add methods keeps counting past deleted users.
            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                foreach (DataRow dr in this.userDt.Rows)
                {
                    long currentUserID = (long)dr["DATAFOLDERUSERID"];
                    if (userID == currentUserID)
                    {
                        dr["ISDELETED"] = true.ToString();
                    }
                }
                dao.UpdateDataFolderUser(userDt);
            }
        }

        /// <summary>
        /// ユーザーを削除（論理削除）します
        /// </summary>
        /// <param name="userIDList"></param>
        public void DeleteUsers(List<long> userIDList)
        {
            // Same soft delete for several IDs. An empty list changes nothing, yet the table is
            // still written.
            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                foreach (DataRow dr in this.userDt.Rows)
                {
                    long currentUserID = (long)dr["DATAFOLDERUSERID"];
                    if (userIDList.Contains(currentUserID))
                    {
                        dr["ISDELETED"] = true.ToString();
                    }
                }
                dao.UpdateDataFolderUser(userDt);
            }
        }



        /// <summary>
        /// 削除せず上書きにします。  src:02_Core/BL/UserInfoBL.cs(OverwriteDataFolderUser(string licenseCode),OverwriteDataFolderUser_Original(string licenseCode))
        /// 
        /// </summary>
        public long OverwriteAdministrator(string licenseCode)
        {
            // Order matters: look up the live administrator, which throws when there is none;
            // soft-delete it; add a fresh administrator row with a new ID; then record the PC
            // account name. That last step uses the code from License.License.GetLicense(), not
            // the licenseCode argument, and it acts only if a live user has that code.
            long administartorUserID = getAdministartorUserID();
            DeleteUser(administartorUserID);

            long newAdministartorUserID = AddAdministrator(licenseCode);
            SetPcAccountName(License.License.GetLicense().LicenseCode);

            return newAdministartorUserID;
        }

        /// <summary>
        /// データフォルダに管理ユーザーが存在するかチェックします
        /// </summary>
        /// <returns></returns>
        public bool CheckExistsAdministrator()
        {
            // True when at least one live administrator row exists.
            return GetAdministratorDt().Rows.Count > 0;
        }

        /// <summary>
        /// 管理者のライセンスキーを取得します
        /// </summary>
        /// <returns></returns>
        public License.License GetAdministratorLicense()
        {
            // Reads the renamed license column from getUsersDt. When several live administrators
            // exist the first row wins; none gives null, unlike the static overload, which throws.
            var dt = getUsersDt(Enums.DataFolderUserLevel.administrator);
            if (dt.Rows.Count > 0)
            {
                return new License.License(dt.Rows[0]["ライセンスコード"].ToString());
            }
            return null;
        }

        /// <summary>
        /// 管理者のライセンスキーを取得します(staticメソッド)
        /// </summary>
        /// <returns></returns>
        static public License.License GetAdministratorLicense(string connectionString, DBType dbType)
        {
            // Static overload that asks the store directly, with no cached tables, and throws when
            // it returns no row.
            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                DataTable dt = dao.GetAdministratorLicense();
                if (dt.Rows.Count > 0)
                {
                    return new License.License(dt.Rows[0]["DATAFOLDERUSERLICENSECODE"].ToString());
                }
                else throw new Exception("管理ユーザーが見つかりません。");
            }
        }





        /// <summary>
        /// Takes the first live administrator's ID, using the column name that getUsersDt leaves
        /// unchanged, and throws when there is none.
        /// </summary>
        private long getAdministartorUserID()
        {
            var dt = getUsersDt(Enums.DataFolderUserLevel.administrator);
            if (dt.Rows.Count > 0)
            {
                return (long)dt.Rows[0]["DATAFOLDERUSERID"];
            }
            else throw new Exception("管理ユーザーが見つかりません。");
        }

        /// <summary>
        /// サブユーザーのライセンスキーを含むか
        /// </summary>
        /// <returns></returns>
        public bool CheckContainsSubuser(string licenseCode)
        {
            // Here the level is compared with the literal 1, not with an Enums value; only live
            // rows with this exact license code count.
            var dt = userDt.AsEnumerable().
                            Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                            Where(row => (int)row.Field<long>("DATAFOLDERUSERLEVEL") == 1).
                            Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode);
            return dt.Count() > 0;
        }

        /// <summary>
        /// 同名のサブユーザーを含むか
        /// src:02_Core/BL/UserInfoBL.cs(ContainsSamenameSubuser(string userName))
        /// </summary>
        /// <returns></returns>
        public bool CheckContainsSamenameSubuser(string userName)
        {
            var dt = userDt.AsEnumerable().
                            Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                            Where(row => (int)row.Field<long>("DATAFOLDERUSERLEVEL") == 1).
                            Where(row => row.Field<string>("DATAFOLDERUSERNAME") == userName);
            return dt.Count() > 0;

        }

        public string getSubusersOptionValue(string licenseCode, string optionName)//src:02_Core/BL/UserInfoBL.cs(getPcAccountName(string licenseCode))
        {
            // Matches any live user with this license code, whatever its level, and reads the
            // option for the first match. An unknown code gives "", the same as a missing option.
            var userID = userDt.AsEnumerable().
                            Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                            Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode).
                            Select(row => (long)row.Field<long>("DATAFOLDERUSERID"));
            if (userID.Count() > 0)
            {
                return getOptionValue(optionName, userID.First());
            }
            else return "";
        }

        /// <summary>
        /// Equality with the stored option value. An unknown code or a missing option yields "",
        /// which matches only an empty pcAccountName.
        /// </summary>
        public bool CheckContainsSubuser(string licenseCode, string optionName, string pcAccountName)//src:02_Core/BL/UserInfoBL.cs(checkEmptyPcAccountName(string licenseCode)
        {
            string pcAccountInfo = getSubusersOptionValue(licenseCode, optionName);
            return (pcAccountInfo == pcAccountName);
        }
        /// <summary>
        /// True when no live user has the code, or when that user's option is missing or empty.
        /// </summary>
        public bool CheckEmptySubusersOptionValue(string licenseCode, string optionName)//src:02_Core/BL/UserInfoBL.cs(checkEmptyPcAccountName(string licenseCode)
        {
            string pcAccountInfo = getSubusersOptionValue(licenseCode, optionName);
            return (string.IsNullOrEmpty(pcAccountInfo));
        }


        /// <summary>
        /// Stores the current Windows user name, from Environment.UserName, as PCアカウント名 for the
        /// first live user with this code. Nothing is written when no live user has the code.
        /// </summary>
        public void SetPcAccountName(string licenseCode)
        {
            var userID = userDt.AsEnumerable().
                            Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                            Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode).
                            Select(row => (long)row.Field<long>("DATAFOLDERUSERID"));
            if (userID.Count() > 0)
            {
                setOptionValue("PCアカウント名", System.Environment.UserName, userID.First());
            }
        }



        /// <summary>
        /// Upsert: adds a row when none exists for this user and option name, otherwise overwrites
        /// the first match. The whole option table is then written through a new DAO.
        /// </summary>
        private void setOptionValue(string optionName, string optionValue, long userID)
        {
            var options = userOptionDt.AsEnumerable().
                            Where(row => (long)row.Field<long>("DATAFOLDERUSERID") == userID).
                            Where(row => (string)row.Field<string>("OPTIONNAME") == optionName);
            if (options.Count() == 0)
            {
                DataRow dr = userOptionDt.NewRow();
                dr["OPTIONNAME"] = optionName;
                dr["OPTIONVALUE"] = optionValue;
                dr["DATAFOLDERUSERID"] = userID;

                userOptionDt.Rows.Add(dr);
            }
            else
            {
                DataRow opDr = options.First();
                opDr["OPTIONVALUE"] = optionValue;
            }

            using (var dao = new ScannedDataDAO(connectionString, dbType))
            {
                dao.UpdateDataFolderUserOption(userOptionDt);
            }
        }

        public long GetUserID(License.License license)
        {
            // For LicenseForPP the ID comes from its Authority, not from userDt.
            if (license is LicenseForPP)
            {
                return (license as LicenseForPP).Authority.UserID;
            }
            else
            {
                var licenseCode = license.LicenseCode;

                var userID = userDt.AsEnumerable().
                                Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                                Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode).
                                Select(row => (long)row.Field<long>("DATAFOLDERUSERID"));

                // First live user with this code; First() throws InvalidOperationException when
                // none exists.
                return userID.First();
            }
        }

        public bool CheckUserIsAdministrator(License.License license)
        {
            if (license is LicenseForPP)
            {
                // LicenseForPP decides from its own data, without reading userDt.
                return (license as LicenseForPP).IsAdministrator();
            }
            else
            {
                var licenseCode = license.LicenseCode;

                var userLevel = userDt.AsEnumerable().
                                Where(row => bool.Parse(row.Field<string>("ISDELETED")) == false).
                                Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode).
                                Select(row => (long)row.Field<long>("DATAFOLDERUSERLEVEL"));

                // DefaultIfEmpty(0) turns an unknown code into level 0, which counts as
                // administrator only if that enum member's value is 0.
                return ((int)userLevel.DefaultIfEmpty(0).First() == (int)Enums.DataFolderUserLevel.administrator);
            }
        }

        /// <summary>
        /// Creates both tables through one DAO; it is static, so it needs no instance and can run
        /// before any user tables exist.
        /// </summary>
        public static void CreateDbTable(string connectionString, DBType dbType, bool isAppStartUpOrSaveFolderChange = false)
        {
            using (var dao = new ScannedDataDAO(connectionString, dbType, isAppStartUpOrSaveFolderChange))
            {
                dao.CreateTableDATAFOLDERUSER();
                dao.CreateTableDATAFOLDERUSEROPTION();
            }
        }



        public IEnumerable<string> GetAllUsersCode(bool containDeletedUser)
        {
            // True includes soft-deleted users. Both queries are lazy, so they read userDt only
            // when the result is enumerated.
            if (containDeletedUser)
            {
                return this.userDt.AsEnumerable()
                    .Select(r => r["DATAFOLDERUSERLICENSECODE"].ToString());
            }
            else
            {
                return this.userDt.AsEnumerable()
                    .Where(r => Convert.ToBoolean(r["ISDELETED"].ToString()) == false)
                    .Select(r => r["DATAFOLDERUSERLICENSECODE"].ToString());
            }

        }

        public bool IsRegistedSubUser()
        {
            // True when any live row has the subuser level. Convert is applied to the raw cell
            // values instead of Field<T>.
            return this.userDt.AsEnumerable()
                .Any(r => Convert.ToBoolean(r["ISDELETED"]) == false
                          && Convert.ToInt64(r["DATAFOLDERUSERLEVEL"]) == (long)Enums.DataFolderUserLevel.subuser);
        }
    }
}
