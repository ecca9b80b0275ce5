/*
 * Tests up to three database connections (sheet info, read setting, scanned data) against one
 * database type and returns how many succeeded. Each non-empty connection string goes to its own
 * check in CommonSettingBL.CheckAccessBL. Empty or null strings are skipped: they add nothing to
 * the count and no exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using CommonSettingBL;

namespace CommonSettingIF
{
    public class CheckAccessIF
    {
        public static int CheckAccess(BaseDAO.DBType targetDbType, out Exception[] exceptions,
            string connStrSheetInfo = "", string connStrReadSetting = "", string connStrScannedData = "")
        {
            // Exceptions are gathered from every check, even one that also returned true, so the
            // count and the error list are independent of each other.
            var excList = new List<Exception>();
            int returnValue = 0;

            if (!string.IsNullOrEmpty(connStrSheetInfo))
            {
                Exception e;
                if (CommonSettingBL.CheckAccessBL.CheckConnectSheetInfo(
                    connStrSheetInfo, out e, targetDbType))
                {
                    returnValue++;
                }
                if (e != null) excList.Add(e);
            }
            if (!string.IsNullOrEmpty(connStrReadSetting))
            {
                Exception e;
                if (CommonSettingBL.CheckAccessBL.CheckConnectReadSetting(
                    connStrReadSetting, out e, targetDbType))
                {
                    returnValue++;
                }
                if (e != null) excList.Add(e);
            }
            if (!string.IsNullOrEmpty(connStrScannedData))
            {
                Exception e;
                if (CommonSettingBL.CheckAccessBL.CheckConnectScannedData(
                    connStrScannedData, out e, targetDbType))
                {
                    returnValue++;
                }
                if (e != null) excList.Add(e);
            }
            // Example: passing only the sheet-info and scanned-data strings, where only the first
            // connects, returns 1. Passing no strings returns 0 with an empty exceptions array,
            // never null.
            exceptions = excList.ToArray();

            return returnValue;
        }
    }
}
