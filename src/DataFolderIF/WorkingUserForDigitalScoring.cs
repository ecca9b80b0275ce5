/*
 * Records and queries the scoring work a user is doing against a scanned-data store, through
 * static wrappers over the DataFolderBL working-user routines. Each public method opens its own
 * ScannedDataDAO from the given connection string and database type inside a using block, so no
 * connection is kept between calls. The update methods first decide how the user is keyed. A
 * LicenseForPP license is keyed by its Authority.UserID. Any other license is passed as the
 * license object itself, or turned into a user ID looked up by its license code. A static
 * force-end flag, set through SetForceEndFlag, stops the offline-style updates from inserting a
 * first row for a user when none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using Definition.License;
using DataFolderBL;

//----- ･ｰ･ｰ･ｰ ﾏ笳・ｧ ･､･ｰ･ｨ･ｳ･､FromDigitization ･ｪ･ｯ･ｦ･ｹ･鬣ｽ ･ｧ･・ｽ ･骭髦ｪ郢ｧ蜉ｱﾂ竏・ｽｦ ･ｰ･ｰ･ｰ -----
using Core;
using static Core.BaseDAO;
using CommonXDAO;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Data;
using Core.Forms;

namespace DataFolderIF
{
    /// <summary>
    /// Holds only static members, so the class keeps no per-instance state even though it derives
    /// from WorkingUser.
    /// </summary>
    public class WorkingUserForDigitalScoring : WorkingUser
    {
        /// <summary>
        /// 陟ｦ譎冗・陋ｹ謳ｾ･謔熙ｸｺ・ｨ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ陜玲じ・､・ｺ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ
        /// </summary>
        private static bool _IsForceEndFlag = false;
        /// <summary>
        /// 陟ｦ譎冗・陋ｹ謳ｾ･謔熙ｸｺ・ｨ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ陜玲じ・､・ｺ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ隴趣ｽｴ陋ｻ螟奇ｽ｡・ｨ
        /// </summary>
        public static bool IsForceEndFlag
        {
            get
            {
                return _IsForceEndFlag;
            }
        }

        /// <summary>
        /// 陟ｦ譎冗・陋ｹ謳ｾ･謔熙ｸｺ・ｨ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ陜玲じ・､・ｺ郢晢ｽｻ郢晢ｽｻ郢晢ｽｻ郢ｧ蜻茨ｽｽ螟奇ｽｮ陷会ｽｲ
        /// </summary>
        /// <param name="isForceEndFlag"></param>
        public static void SetForceEndFlag(bool isForceEndFlag)
        {
            // Nothing else in this class changes the flag, so a caller that sets it true must set
            // it back to false before later updates can insert rows again.
            _IsForceEndFlag = isForceEndFlag;
        }

        /// <summary>
        /// 陜る摎・・ｮ・ｹ髮取㊤・岩求・ｰ郢ｧ・ｭ郢晢ｽｼ邵ｺ・ｨ邵ｺ蜥ｲ竏ｪ陟趣ｽｶ邵ｺ・ｮ陷会ｽｶ鬯ｮ蛹・ｽｽ螢ｹﾂﾂ 隴ｰ・ｴ隰ｨ・｣譁絶・邵ｺ蜥ｲ竏ｪ陟趣ｽｶ繝ｻ・ｶ陷ｷ讙取肩陋ｻ譎｢・ｹ譎・・郢昜ｻ｣縲堤ｹ晢ｽｳ郢ｧ・ｰ郢ｧ蜑・ｸ願募・髮句ｸ吶・
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="userLicense"></param>
        /// <param name="workingState"></param>
        public static void UpdateWorkingState(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, Definition.Enums.WorkingState workingState)
        {
            // An unregistered license makes the whole call a no-op: no connection is opened and
            // nothing is written.
            if (userLicense.IsRegistedLicense)
            {
                // The DAO is disposed when the block ends, after every read and write for this
                // call.
                using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
                {
                    // LicenseForPP licenses are keyed by the numeric user ID from their authority;
                    // other licenses are passed whole to the BL routines, which identify the user
                    // from the license.
                    if (userLicense is DigiRakuCore.LicenseForPP)
                    {
                        long userID = ((DigiRakuCore.LicenseForPP)userLicense).Authority.UserID;

                        // Offline scoring is an upsert: the user's row is updated if one exists,
                        // otherwise one is inserted, always with data unit 0 in this overload.
                        if (workingState == Definition.Enums.WorkingState.offlineScoring)
                        {
                            if (DataFolderBL.WorkingUser.ExistsWorkingUser_PP(scannedDataDAO, userID))
                            {
                                DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userID, workingState, 0);
                            }
                            else
                            {
                                DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userID, workingState, 0);
                            }
                        }
                        else
                        {
                            // For any other state, the rows the user already has decide whether to
                            // update, insert or do nothing.
                            IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectWorkingUser_PP(scannedDataDAO, userID);
                            if (rows.Count() > 0)
                            {
                                // Only a row whose WORKINGSTATE differs from offlineScoring leads
                                // to an update. For example, if the user has just one row and it
                                // holds offlineScoring, existsWorkingState is false and nothing is
                                // written, so a non-offline state never replaces an
                                // offline-scoring record here.
                                bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                                if (existsWorkingState)
                                {
                                    DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userID, workingState, 0);
                                }
                            }
                            else
                            {
                                // With no rows at all, a row is inserted unless the force-end flag
                                // is set, so while the flag is true this path cannot create a
                                // record.
                                if (!IsForceEndFlag)
                                {
                                    DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userID, workingState, 0);
                                }
                            }
                        }

                        /// MultiOS謗ｱ菴懶ｽｺ諛ｶ・冗ｸｺ・ｯ髮具ｽ｣郢ｧ螳夲ｽｽ・ｱ陋ｻ・ｹ陝・ｧ・ｽ陷ｿ迢暦ｽｼ・ｻ郢晢ｽｻ郢晢ｽｻ郢昶・ﾎ晉ｹ晉暦ｽｩ蛛ｵ笳・･ｴ郢晢ｽｻ郢晢ｽｻ莉｣・ｴ蜊鯉ｽｽ・ｾ郢ｧ蛛ｵ闡怜ｳ・ｽｹ鬨ｾ蜑・ｽｹﾂ郢ｧ・｢郢晏干・ｽﾎ鍋ｸｺ蜷ｶ竏ｪ郢ｧ・ｸ陷ｷ蝓滂ｽｶ・ｯ繝ｻ竏岩弍隰ｳ・ｶ髯ｷ蝓滂ｽｾ荵晢ｽｪ・｡邵ｺ蠕｡窶ｲ郢ｧ繝ｻﾎ晉ｸｺ・ｩ郢ｧ蝣包ｽ∫ｸｺ髦ｪ・・ｹ晢ｽｪ邵ｺ蜷ｶ竏ｴ邵ｺ蟶吶・隰厄ｽｽ繝ｻ・｢
                    }
                    else
                    {
                        // Same decision tree as the LicenseForPP branch, with the license object
                        // used as the key instead of a user ID.
                        if (workingState == Definition.Enums.WorkingState.offlineScoring)
                        {
                            if (DataFolderBL.WorkingUser.ExistsWorkingUser(scannedDataDAO, userLicense))
                            {
                                DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userLicense, workingState, 0);
                            }
                            else
                            {
                                DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userLicense, workingState, 0);
                            }
                        }
                        else
                        {
                            IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectWorkingUser(scannedDataDAO, userLicense);
                            if (rows.Count() > 0)
                            {
                                bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                                if (existsWorkingState)
                                {
                                    DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userLicense, workingState, 0);
                                }
                            }
                            else
                            {
                                if (!IsForceEndFlag)
                                {
                                    DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userLicense, workingState, 0);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 陜る摎・・ｮ・ｹ髮取㊤・岩求・～邵ｺ閧ｲ陜ｳ隴ｽ蠕娯・郢敖郢晢｣ｰ郢ｧ・ｳ郢晢ｽｼ邵ｺ?d
        /// 陞ｳ蠕｡・ｿ譎冗・隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢晏干ﾎ懃ｹ晢｣ｰ郢ｧ・ｸ郢ｧ貅倥・隴ｰ・ｴ隰ｨ・｣譁絶・邵ｺ・ｮ陷会ｽｶ鬯ｮ蟷｢・定恆・ｪ陷会｣ｰ闔・・
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="userLicense"></param>
        /// <param name="workingState"></param>
        public static void UpdateWorkingState(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, Definition.Enums.WorkingState workingState, long dataunitID)
        {
            // Same rules as the overload without a data unit, except that every update and insert
            // records dataunitID instead of 0.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
                {
                    if (userLicense is DigiRakuCore.LicenseForPP)
                    {
                        long userID = ((DigiRakuCore.LicenseForPP)userLicense).Authority.UserID;

                        // Upsert for offline scoring, as in the first overload, but the stored
                        // data unit is the one passed in.
                        if (workingState == Definition.Enums.WorkingState.offlineScoring)
                        {
                            if (DataFolderBL.WorkingUser.ExistsWorkingUser_PP(scannedDataDAO, userID))
                            {
                                DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                            }
                            else
                            {
                                DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                            }
                        }
                        else
                        {
                            // Rows are selected by user only, not by dataunitID, so a row
                            // belonging to another data unit can decide whether this call updates.
                            IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectWorkingUser_PP(scannedDataDAO, userID);
                            if (rows.Count() > 0)
                            {
                                // Example: rows holding offlineScoring for every data unit give
                                // false, so the call writes nothing even though dataunitID
                                // differs.
                                bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                                if (existsWorkingState)
                                {
                                    DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                                }
                            }
                            else
                            {
                                // When the user has no rows, the force-end flag alone decides
                                // whether a row for dataunitID is created.
                                if (!IsForceEndFlag)
                                {
                                    DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                                }

                            }

                            /// MultiOS謗ｱ菴懶ｽｺ諛ｶ・冗ｸｺ・ｯ髮具ｽ｣郢ｧ螳夲ｽｽ・ｱ陋ｻ・ｹ陝・ｧ・ｽ陷ｿ迢暦ｽｼ・ｻ郢晢ｽｻ郢晢ｽｻ郢昶・ﾎ晉ｹ晉暦ｽｩ蛛ｵ笳・･ｴ郢晢ｽｻ郢晢ｽｻ莉｣・ｴ蜊鯉ｽｽ・ｾ郢ｧ蛛ｵ闡怜ｳ・ｽｹ鬨ｾ蜑・ｽｹﾂ郢ｧ・｢郢晏干・ｽﾎ鍋ｸｺ蜷ｶ竏ｪ郢ｧ・ｸ陷ｷ蝓滂ｽｶ・ｯ繝ｻ竏岩弍隰ｳ・ｶ髯ｷ蝓滂ｽｾ荵晢ｽｪ・｡邵ｺ蠕｡窶ｲ郢ｧ繝ｻﾎ晉ｸｺ・ｩ郢ｧ蝣包ｽ∫ｸｺ髦ｪ・・ｹ晢ｽｪ邵ｺ蜷ｶ竏ｴ邵ｺ蟶吶・隰厄ｽｽ繝ｻ・｢

                        }
                    }
                    else
                    {
                        // Same decision tree keyed by the license object; the stored data unit is
                        // dataunitID.
                        if (workingState == Definition.Enums.WorkingState.offlineScoring)
                        {
                            if (DataFolderBL.WorkingUser.ExistsWorkingUser(scannedDataDAO, userLicense))
                            {
                                DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userLicense, workingState, dataunitID);
                            }
                            else
                            {
                                DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userLicense, workingState, dataunitID);
                            }
                        }
                        else
                        {
                            // As in the LicenseForPP branch, the selection covers all of the
                            // user's rows, whatever their data unit.
                            IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectWorkingUser(scannedDataDAO, userLicense);
                            if (rows.Count() > 0)
                            {
                                bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                                if (existsWorkingState)
                                {
                                    DataFolderBL.WorkingUser.UpdateWorkingUser(scannedDataDAO, userLicense, workingState, dataunitID);

                                }

                            }
                            else
                            {
                                // The force-end flag blocks only this insert; updates of existing
                                // rows still happen while it is set.
                                if (!IsForceEndFlag)
                                {
                                    DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userLicense, workingState, dataunitID);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static long UpdateOnlineWorkingState(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, Definition.Enums.WorkingStateOnline workingState, long dataunitID)
        {
            // Returns 0 without touching the store when the license is unregistered. Otherwise it
            // returns the resolved user ID, which callers can pass to
            // UpdateOnlineSetUserIDWorkingState to skip the license check and lookup.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
                {
                    long userID;
                    if (userLicense is DigiRakuCore.LicenseForPP)
                    {
                        userID = ((DigiRakuCore.LicenseForPP)userLicense).Authority.UserID;
                    }
                    else
                    {
                        // Non-LicenseForPP licenses are turned into a numeric ID by license code,
                        // so both license kinds go through the same online routines below.
                        userID = scannedDataDAO.GetDataFolderUserID(userLicense.LicenseCode);
                    }
                    
                    // Online rows are selected per user and data unit, unlike the offline
                    // overloads, which select by user only.
                    IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectOlineWorkingUser_PP(scannedDataDAO, userID, dataunitID);
                    if (rows.Count() > 0)
                    {
                        // As in the offline overloads, only a row whose WORKINGSTATE differs from
                        // offlineScoring leads to an update; if every selected row holds that
                        // value, nothing is written.
                        bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                        if (existsWorkingState)
                        {
                            DataFolderBL.WorkingUser.UpdateOnlineWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                        }

                    }
                    else
                    {
                        // With no row for this user and data unit, one is inserted; the force-end
                        // flag is not consulted on the online path.
                        DataFolderBL.WorkingUser.InsertOnlineWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                    }

                    return userID;
                }
            }
            else { return 0; }
        }

        /// <summary>
        /// Same select, update and insert rules as UpdateOnlineWorkingState, but for a user ID the
        /// caller already holds, so no registration check or ID lookup is done.
        /// </summary>
        public static void UpdateOnlineSetUserIDWorkingState(string connectionString, Core.BaseDAO.DBType dbType, long userID, Definition.Enums.WorkingStateOnline workingState, long dataunitID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                IEnumerable<DataRow> rows = DataFolderBL.WorkingUser.selectOlineWorkingUser_PP(scannedDataDAO, userID, dataunitID);
                if (rows.Count() > 0)
                {
                    bool existsWorkingState = rows.Any(row => (Convert.ToInt64(row["WORKINGSTATE"]) != Convert.ToInt64(Definition.Enums.WorkingState.offlineScoring)));
                    if (existsWorkingState)
                    {
                        DataFolderBL.WorkingUser.UpdateOnlineWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                    }

                }
                else
                {
                    DataFolderBL.WorkingUser.InsertOnlineWorkingUser(scannedDataDAO, userID, workingState, dataunitID);
                }
            }
        }

        /// <summary>
        /// 陞ｳ蠕｡・ｿ譎冗・郢敖郢晢｣ｰ郢ｧ・ｳ郢晢ｽｼ邵ｺ・ｮ閧ｲ陜ｳ陷会ｽｶ鬯ｮ蛹・ｽｽ螢ｹﾂ竏ｬ笘・ｸｺ・ｸ邵ｺ蜥ｲ竏ｪ陟趣ｽｶ譎｢・ｹ譎・・郢昜ｻ｣縲堤ｹ晢ｽｳ郢ｧ・ｰ郢昶・ﾎ懃ｹ晢ｽｪ邵ｺ譯趣ｽｿ譎冗・隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・郢晢ｽｪ郢ｧ蜻亥庶陞ｲ諛翫€・
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="userLicense"></param>
        /// <param name="dataunitIDList"></param>
        public static void UpdateWorkingState_OfflineScoring(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, IList<long> dataunitIDList)
        {

            // Replaces the user's online working entries with one offline-scoring row per listed
            // data unit; an unregistered license changes nothing.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
                {
                    // 郢敖郢晢｣ｰ郢ｧ・ｳ郢昴・・ｿ譎冗・郢晢ｽｪ郢ｧ蜻亥庶陞ｲ顔・
                    DataFolderBL.WorkingUser.RemoveOnlineWorkingUser(scannedDataDAO, userLicense);

                    // 隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・邵ｺ遶邊ｹ昴・邵ｺ阨ｪ邵ｺ・ｫ邵ｲ讙取｡・ｾｩ闕ｻ髦ｪ蟲讒ｭ邵ｺ繧・ｹ晢ｽｪ竏晄椌挙・ｿ蛟･・守ｸｲ迢暦ｽｼ螟奇ｽｼ・ｲ
                    foreach (long id in dataunitIDList)
                    {
                        // Each ID is inserted without an existence check, so a data unit listed
                        // twice is passed to InsertWorkingUser twice. An empty list still removes
                        // the online entries and adds nothing.
                        DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, userLicense, Definition.Enums.WorkingState.offlineScoring, id);
                    }
                }
            }

        }

        /// <summary>
        /// 陞ｳ蠕｡・ｿ譎冗・郢敖郢晢｣ｰ郢ｧ・ｳ郢晢ｽｼ邵ｺ・ｮ閧ｲ陜ｳ陷会ｽｶ鬯ｮ蛹・ｽｽ螢ｹﾂ竏ｬ笘・ｸｺ・ｸ邵ｺ蜥ｲ竏ｪ陟趣ｽｶ譎｢・ｹ譎・・郢昜ｻ｣縲堤ｹ晢ｽｳ郢ｧ・ｰ郢昶・ﾎ懃ｹ晢ｽｪ邵ｺ譯趣ｽｿ譎冗・隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・郢晢ｽｪ郢ｧ蜻亥庶陞ｲ諛翫€・
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="userLicense"></param>
        /// <param name="dataunitIDList"></param>
        public static void UpdateWorkingState_OfflineScoring_PP(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long dataFolderUserID, IList<long> dataunitIDList)
        {

            // Same as UpdateWorkingState_OfflineScoring but keyed by the supplied
            // dataFolderUserID; the license is used only for the registration check.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
                {
                    // 郢敖郢晢｣ｰ郢ｧ・ｳ郢昴・・ｿ譎冗・郢晢ｽｪ郢ｧ蜻亥庶陞ｲ顔・
                    DataFolderBL.WorkingUser.RemoveOnlineWorkingUser(scannedDataDAO, dataFolderUserID);

                    // 隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・邵ｺ遶邊ｹ昴・邵ｺ阨ｪ邵ｺ・ｫ邵ｲ讙取｡・ｾｩ闕ｻ髦ｪ蟲讒ｭ邵ｺ繧・ｹ晢ｽｪ竏晄椌挙・ｿ蛟･・守ｸｲ迢暦ｽｼ螟奇ｽｼ・ｲ
                    foreach (long id in dataunitIDList)
                    {
                        // As in the license-keyed version, the insert runs once per list entry
                        // with no duplicate check.
                        DataFolderBL.WorkingUser.InsertWorkingUser(scannedDataDAO, dataFolderUserID, Definition.Enums.WorkingState.offlineScoring, id);
                    }
                }
            }

        }

        /// <summary>
        /// 髯ｦ・ｪ陝・ｽｴ陋ｹ謔溘・髯ｦ・ｪ陝・ｽｴ陋ｹ謔滂ｽｻ・･邵ｺ迢暦ｽｸ・ｻ邵ｺ莉｣・ｻ・･IDUSER邵ｺ閧ｲ竏ｪ繝ｻ・ｶ邵ｺ・ｾ邵ｺ譏ｴ竊
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="dataFolderUserID"></param>
        /// <returns></returns>
        public static bool CheckExistSameIdUser(string connectionString, Core.BaseDAO.DBType dbType, long dataFolderUserID)
        {
            // Opens a connection only for this check; the result comes straight from the BL
            // routine for online working rows of this user ID.
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUser.CheckExistsOnlineWorkingUser_PP(scannedDataDAO, dataFolderUserID);
            }
        }


        /// <summary>
        /// 髯ｦ・ｪ陝・ｽｴ陋ｹ謔溘・髯ｦ・ｪ陝・ｽｴ陋ｹ謔滂ｽｻ・･邵ｺ迢暦ｽｸ・ｻ邵ｺ莉｣・ｻ・･IDUSER邵ｺ閧ｲ竏ｪ繝ｻ・ｶ邵ｺ・ｾ邵ｺ譏ｴ竊
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="dataFolderUserID"></param>
        /// <returns></returns>
        public static bool CheckExistsOfflineScoringWorkingUser_PP(string connectionString, Core.BaseDAO.DBType dbType, long dataFolderUserID)
        {
            // Connection-per-call wrapper; whether an offline-scoring row exists for the user ID
            // is decided entirely by the BL routine of the same name.
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOfflineScoringWorkingUser_PP(scannedDataDAO, dataFolderUserID);
            }
        }

        /// <summary>
        /// 隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・邵ｺ遶翫・ｧ晢ｽ｡陜暦ｽｪ邵ｺ・ｮ郢昶髷ｯ郢晏現隰ｨ蟠趣ｼ隴ｰ・ｴ隰ｨ・｣譁絶・郢ｧ・｢郢ｧ蠕後・郢晏現・醍ｸｲ譎｢・ｹ譎・・郢昜ｻ｣縲堤ｹ晢ｽｳ郢ｧ螳夲ｽｮ隲､髦ｪ竏ｪ陟趣ｽｶ邵ｺ・ｮ郢昴・ﾎ樒ｹ晉崕・｡邵ｺ螟絶・邵ｺ迢暦ｽｸ・ｻ邵ｺ莉｣・ｻ・･郢ｧ・ｱ郢ｧ・ｯ郢ｧ・ｹ陋ｻ莨懶ｼ・
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="userLicense"></param>
        /// <param name="dataUnitID"></param>
        /// <returns></returns>
        public static bool CheckExistsScoringWorkingUser(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long dataUnitID)
        {
            // Wrapper that keys the check by license and data unit; the BL routine decides what
            // counts as a match.
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser(scannedDataDAO, userLicense, dataUnitID);
            }
        }

        public static bool CheckExistsScoringWorkingUser_PP(string connectionString, Core.BaseDAO.DBType dbType, long dataFolderUserID, long dataUnitID)
        {
            // Same check as the license-keyed version, but keyed by a numeric user ID.
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(scannedDataDAO, dataFolderUserID, dataUnitID);
            }
        }

        /// <summary>
        /// Returns the matching rows rather than a bool, so callers can inspect which users are
        /// involved for the data unit.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long dataUnitID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(scannedDataDAO, userLicense, dataUnitID);
            }
        }

        /// <summary>
        /// Same as the data-unit lookup, but the rows are selected by user ID.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringGradedWorkingUserForUserID_PP(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long userID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForUserID_PP(scannedDataDAO, userLicense, userID);
            }
        }

        /// <summary>
        /// Returns rows from the BL merging check for the data unit; the array is passed back
        /// unchanged.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringMerging_PP(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long dataUnitID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOnlineScoringMerging_PP(scannedDataDAO, userLicense, dataUnitID);
            }
        }

        public static bool CheckSubUserAndNotOfflineScoring(License license, string onlineOrOffline)
        {
            // True only when the mode string is not the offline literal and the license counts as
            // a sub user. For a LicenseForPP that means a serial number different from the fixed
            // literal; for other licenses it means User equals sub. Example: a non-LicenseForPP
            // license with User sub and mode オンライン gives true, while the same license with オフライン
            // gives false.
            bool result = false;
            if (license is DigiRakuCore.LicenseForPP)
            {
                // Both tests use exact string equality, so a null mode string, or one that differs
                // in width or spacing, counts as not offline.
                if ((license.SerialNumber != "0000000") && (onlineOrOffline != "オフライン"))
                {
                    result = true;
                }
            }
            else
            {
                if ((license.User == Definition.License.Enums.User.sub) && (onlineOrOffline != "オフライン"))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Connection-per-call wrapper for the pre-scorer setting check, keyed by license and data
        /// unit.
        /// </summary>
        public static bool CheckExistsPreScorerSettingWorkingUser(string connectionString, Core.BaseDAO.DBType dbType, License userLicense, long dataUnitID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser(scannedDataDAO, userLicense, dataUnitID);
            }
        }

        /// <summary>
        /// Same check keyed by a numeric user ID and data unit.
        /// </summary>
        public static bool CheckExistsPreScorerSettingWorkingUser_PP(string connectionString, Core.BaseDAO.DBType dbType, long dataFolderUserID, long dataUnitID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser_PP(scannedDataDAO, dataFolderUserID, dataUnitID);
            }
        }

        /// <summary>
        /// Overload taking only the user ID; the BL overload with the same shape decides the scope
        /// of the check.
        /// </summary>
        public static bool CheckExistsPreScorerSettingWorkingUser_PP(string connectionString, Core.BaseDAO.DBType dbType, long dataFolderUserID)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connectionString, dbType))
            {
                return DataFolderBL.WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser_PP(scannedDataDAO, dataFolderUserID);
            }
        }
    }
}
