/*
 * Keeps the attendance-symbol settings, stored as DataTable XML files with an embedded schema, and
 * answers lookups on them. Two static tables hold the state. baseAttendanceSymbolDt is loaded from
 * attendanceSymbol.sssetting under %LOCALAPPDATA%\{company}\{product}. attendanceSymbolDt is
 * loaded from the file of the same name in a root save directory and holds rows keyed by
 * dataUnitID. CreateAttendanceSymbolFile checks that both files exist and parse, restores the
 * template from the Components folder beside the assembly when one is broken, and loads each table
 * once. The methods that add or edit per-unit rows dereference attendanceSymbolDt, so it must be
 * filled before they run. The lookup helpers map states, symbols, points and colours within
 * whichever table is passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml;

namespace Core
{
    public class attendanceSymbolControler
    {
        /// <summary>
        /// application.config is looked up next to the executing assembly, not in a user or root
        /// directory.
        /// </summary>
        private const string appConfigFileName = "application.config";
        private const string attendanceSymbolFileName = "attendanceSymbol.sssetting";
      	/// <summary>
      	/// The col_ fields name the DataTable columns and are also pasted into DataView filter
      	/// strings. Their values have to match the column names in the XML files already on disk.
      	/// </summary>
      	public static string col_baceID = "baceID";
        public static string col_AttendanceState = "AttendanceState";
	    public static string col_DisplaySymbol = "DisplaySymbol";
        public static string col_PointNum = "PointNum";
        public static string col_OutputSymbol = "OutputSymbol";
        public static string col_dataUnitID = "dataUnitID";
        public static string col_rgb = "rgb";

        /// <summary>
        /// Holds the base rows, as loaded from the LocalAppData file or set by
        /// setAttendanceSettingForBace_OnlyUpdate. It stays null until first loaded.
        /// </summary>
        public static DataTable baseAttendanceSymbolDt;
        /// <summary>
        /// Holds every unit's rows. It stays null until setAttedanceSymbolFileToRootSaveDirectory
        /// or setAttendanceSettingForBace_AllUpdate sets it.
        /// </summary>
        public static DataTable attendanceSymbolDt;
            
        public static string GetAppConfigFilePath()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(dir, appConfigFileName);
        }

        public static string GetAppConfigValue(string targetKey, string defaultValue = "")
        {
            var appConfigFilePath = attendanceSymbolControler.GetAppConfigFilePath();

            return attendanceSymbolControler.GetConfigValue(appConfigFilePath, targetKey, defaultValue);
        }

        /// <summary>
        /// This overload reads from a config file the caller names. The one above always uses
        /// application.config beside the executing assembly.
        /// </summary>
        public static string GetAppConfigValue(string appConfigFilePath, string targetKey, string defaultValue = "")
        {
            return attendanceSymbolControler.GetConfigValue(appConfigFilePath, targetKey, defaultValue);
        }

        public static T GetAppConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            // The default is turned into text with the invariant culture, and the stored text is
            // converted back the same way, so decimals use "." in any locale. Example:
            // GetAppConfigValue("Count", 5) with no config file gives "5" and then 5. A stored
            // "abc" makes ChangeType throw FormatException.
            var stringNmber = attendanceSymbolControler.GetAppConfigValue(targetKey, defaultValue.ToString(CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(stringNmber, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetAttendanceSymbolDirectoryPath()
        {
            // This is the same %LOCALAPPDATA%\{company}\{product} layout that CommonValues uses
            // for READSETTING.SSDATA at location 0, so both files share one directory.
            var androidInstallRootFolderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var companyNameDirectoryPath = Path.Combine(androidInstallRootFolderpath, AssemblyInfoGetter.GetCompany());
            var productNameDirectoryPath = Path.Combine(companyNameDirectoryPath, AssemblyInfoGetter.GetProductName());

            return productNameDirectoryPath;
        }
        public static string GetAttendanceSymbolDirectoryPath(string productName)
        {
            // This overload keeps the company folder from the assembly but takes the product
            // folder name from the caller.
            var androidInstallRootFolderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var companyNameDirectoryPath = Path.Combine(androidInstallRootFolderpath, AssemblyInfoGetter.GetCompany());
            var productNameDirectoryPath = Path.Combine(companyNameDirectoryPath, productName);

            return productNameDirectoryPath;
        }

        public static void CreateAttendanceSymbolFile( string rootSaveDirectoryPath)
        {
            // The directory is created before the file checks below because File.Copy does not
            // create missing folders.
            var readingSetteingFileDirectoryPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();

            //ディレクトリが無い場合、ディレクトリ作成
            if (!Directory.Exists(readingSetteingFileDirectoryPath))
            {
                Directory.CreateDirectory(readingSetteingFileDirectoryPath);
            }


            //ファイルが無い場合、読取り設定ファイルを作る
            string readingSettingFilePath = Path.Combine(readingSetteingFileDirectoryPath, attendanceSymbolFileName);
            if (!File.Exists(readingSettingFilePath))
            {
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The template is read from a Components folder beside the executing assembly.
                // File.Copy throws if the template is absent there.
                var readSettingSSDataFilePath = Path.Combine(Path.Combine(directory, "Components"), attendanceSymbolFileName);

                File.Copy(readSettingSSDataFilePath, readingSettingFilePath);
            }
            else
            {
                try
                {
                    // The using statement has an empty body. It only constructs and disposes an
                    // XControler on the file, so that a file which fails to parse raises
                    // XmlException and falls into the branch below. Other exception types are not
                    // caught here.
                    using (var xControler = new XControler(readingSettingFilePath)) ;
                }
                catch (XmlException)
                {
                    var fileControler = new FileControler();
                    // The broken file is kept as attendanceSymbol.sssetting.bak in the same
                    // directory, and then the template is copied under the original name.
                    fileControler.MoveFile(readingSettingFilePath, readingSetteingFileDirectoryPath, attendanceSymbolFileName + ".bak", false);

                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var readSettingSSDataFilePath = Path.Combine(Path.Combine(directory, "Components"), attendanceSymbolFileName);

                    File.Copy(readSettingSSDataFilePath, readingSettingFilePath);
                }
            }

            // The base table is loaded only while it is still null. Later calls keep the table
            // already in memory even if the file has changed on disk.
            if (attendanceSymbolControler.baseAttendanceSymbolDt == null)
            {
                attendanceSymbolControler.baseAttendanceSymbolDt = getAttendanceDt(readingSettingFilePath);
            }

            // Root-directory setup runs after the base table is loaded because an absent root file
            // is created from that table's schema.
            setAttedanceSymbolFileToRootSaveDirectory(rootSaveDirectoryPath);
        }

        public static DataTable getAttendanceDt(string attendanceFilePath)
        {
            var attendanceDt = new DataTable();
            // ReadXml takes the column types from the schema that WriteXml with WriteSchema
            // embeds. The typed Field<long> and Field<int> reads further down depend on the file
            // carrying that schema.
            attendanceDt.ReadXml(attendanceFilePath);
            return attendanceDt;
        }

        public static string GetAttendanceSymbolFilePath()
        {
            return System.IO.Path.Combine(attendanceSymbolControler.GetAttendanceSymbolDirectoryPath(), attendanceSymbolFileName);
        }

        public static string GetAttendanceSYmbolFilePath(string productName)
        {
            // Same file name as GetAttendanceSymbolFilePath, but under the product folder the
            // caller gives.
            return System.IO.Path.Combine(attendanceSymbolControler.GetAttendanceSymbolDirectoryPath(productName), attendanceSymbolFileName);
        }

        public static string GetConfigValue(string configFilePath, string targetKey, string defaultValue = "")
        {
            // An absent config file returns defaultValue without opening anything. When the file
            // exists, XControler.GetStringBy decides the result for an absent key.
            if (File.Exists(configFilePath))
            {
                using (var cofigControler = new XControler(configFilePath))
                {
                    return cofigControler.GetStringBy(targetKey, defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Two places are involved here. The root save directory file is checked, created or
        /// restored, and loaded. The LocalAppData directory only receives the .bak of a broken root
        /// file.
        /// </summary>
        public static void setAttedanceSymbolFileToRootSaveDirectory(string rootSaveDirectoryPath)
        {
            var attendanceSymbolFileDirectoryPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();
            var newattendanceSymbolFilePath = Path.Combine(rootSaveDirectoryPath, attendanceSymbolFileName);
            var oldAttendanceSymbolFilePath = Path.Combine(attendanceSymbolFileDirectoryPath, attendanceSymbolFileName);


            // An absent root file is written from Clone(), which copies the base table's columns
            // and schema but none of its rows. A new root save directory therefore starts with no
            // per-unit rows.
            if (!File.Exists(newattendanceSymbolFilePath))
            {
                var defaultAttendanceSymbolDt = attendanceSymbolControler.baseAttendanceSymbolDt.Clone();
                defaultAttendanceSymbolDt.WriteXml(newattendanceSymbolFilePath, XmlWriteMode.WriteSchema);
            }
            else
            {
                try
                {
                    // Same parse check as in CreateAttendanceSymbolFile. Here the broken root file
                    // is moved into the LocalAppData directory as the .bak, and the Components
                    // template, not the empty schema, replaces it.
                    using (var xControler = new XControler(newattendanceSymbolFilePath));
                }
                catch (XmlException)
                {
                    var fileControler = new FileControler();
                    fileControler.MoveFile(newattendanceSymbolFilePath, attendanceSymbolFileDirectoryPath, attendanceSymbolFileName + ".bak",false);

                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var readSettingSSDataFilePath = Path.Combine(Path.Combine(directory, "Components"), attendanceSymbolFileName);

                    File.Copy(readSettingSSDataFilePath, newattendanceSymbolFilePath);
                }
            }

            // The table is loaded only while it is null. Calling again with another root directory
            // keeps the table read from the first one.
            if (attendanceSymbolControler.attendanceSymbolDt == null)
            {
                attendanceSymbolControler.attendanceSymbolDt = getAttendanceDt(newattendanceSymbolFilePath);
            }
        }

        /// <summary>
        /// Returns the rows stored for one data unit as a detached copy. When the unit has none,
        /// the base rows are appended to attendanceSymbolDt under that unit ID and a detached copy
        /// of the base table is returned.
        /// </summary>
        public static DataTable getAttendanceSettingFromLocal(long dataunitID)
        {
            var WorkFolderPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();
            var newAttendancePath = System.IO.Path.Combine(WorkFolderPath, attendanceSymbolFileName);

            // The filter reads, for example, "dataUnitID = 42". ToTable gives a new table holding
            // only those rows, so edits to the result leave attendanceSymbolDt untouched.
            using (var queryDv = new DataView(attendanceSymbolControler.attendanceSymbolDt, col_dataUnitID + " = " + dataunitID.ToString(), null, DataViewRowState.CurrentRows))
            {
                if (queryDv.Count > 0)
                {
                    return queryDv.ToTable();
                }
            }

            // The rows added here exist only in memory; nothing in this method writes
            // attendanceSymbolDt to a file.
            attendanceSymbolControler.addAttendanceSymbolSetting(attendanceSymbolControler.baseAttendanceSymbolDt, dataunitID);
            // The copy keeps the base rows' own dataUnitID values, not dataunitID. Only the rows
            // appended to attendanceSymbolDt carry the unit ID.
            return attendanceSymbolControler.baseAttendanceSymbolDt.Copy();
        }

        public static DataTable getAttendanceSettingFromBace()
        {
            // The table is loaded lazily from the LocalAppData file. The returned table is the
            // shared static instance, not a copy, so a caller's changes to it show up in every
            // later read.
            if (attendanceSymbolControler.baseAttendanceSymbolDt == null)
            {
                var WorkFolderPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();
                var newAttendancePath = System.IO.Path.Combine(WorkFolderPath, attendanceSymbolFileName);
                attendanceSymbolControler.baseAttendanceSymbolDt = attendanceSymbolControler.getAttendanceDt(newAttendancePath);
            }
            
            return attendanceSymbolControler.baseAttendanceSymbolDt;
        }

        public static void setAttendanceSettingForBace_AllUpdate(DataTable setAttndanceSymbolDt)
        {

            var WorkFolderPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();
            var newAttendancePath = System.IO.Path.Combine(WorkFolderPath, attendanceSymbolFileName);
            // A copy is stored so that later changes to the caller's table do not reach the static
            // one. This replaces attendanceSymbolDt, not the base table, and writes it to the
            // LocalAppData file, which is the same file setAttendanceSettingForBace_OnlyUpdate
            // writes the base table to.
            attendanceSymbolControler.attendanceSymbolDt = setAttndanceSymbolDt.Copy();
            attendanceSymbolControler.attendanceSymbolDt.WriteXml(newAttendancePath, XmlWriteMode.WriteSchema);

        }
        public static void setAttendanceSettingForBace_OnlyUpdate(DataTable setAttndanceSymbolDt)
        {

            var WorkFolderPath = attendanceSymbolControler.GetAttendanceSymbolDirectoryPath();
            var newAttendancePath = System.IO.Path.Combine(WorkFolderPath, attendanceSymbolFileName);
            // A copy becomes the base table and overwrites the LocalAppData file, schema included,
            // so ReadXml can restore the column types on the next load.
            attendanceSymbolControler.baseAttendanceSymbolDt = setAttndanceSymbolDt.Copy();
            attendanceSymbolControler.baseAttendanceSymbolDt.WriteXml(newAttendancePath, XmlWriteMode.WriteSchema);

        }

        public static void setAttendanceSettingForLocal(long dataunitID,DataTable setAttndanceSymbolDt,string rootSaveDirectoryPath)
        {
            var newAttendancePath = System.IO.Path.Combine(rootSaveDirectoryPath, attendanceSymbolFileName);

            // The view stays live over attendanceSymbolDt, so the edits made through it in
            // editAttendanceSymbolSetting change the static table's rows directly.
            using (var queryDv = new DataView(attendanceSymbolControler.attendanceSymbolDt, "[" + col_dataUnitID + "] = " + dataunitID.ToString(), null, DataViewRowState.CurrentRows))
            {
                if (queryDv.Count > 0)
                {
                    attendanceSymbolControler.editAttendanceSymbolSetting(setAttndanceSymbolDt, queryDv, dataunitID);
                }
                else
                {
                    // When the unit has no rows yet, the rows of setAttndanceSymbolDt are added
                    // under this unit ID.
                    attendanceSymbolControler.addAttendanceSymbolSetting(setAttndanceSymbolDt, dataunitID);
                }
            }
            // The whole per-unit table, every unit's rows, is written to the root save directory
            // file, not only the rows for dataunitID.
            attendanceSymbolControler.attendanceSymbolDt.WriteXml(newAttendancePath, XmlWriteMode.WriteSchema);
        }

        public static void addAttendanceSymbolSetting(DataTable dt, long dataunitID)
        {
            // Each source row is appended with no check for an existing row with the same baceID
            // under this unit, and its dataUnitID is replaced by dataunitID. The source must hold
            // a long baceID and an int PointNum; Field<T> throws on DBNull or on another type in
            // those columns.
            foreach (DataRow row in dt.Rows)
            {
				var dr = attendanceSymbolControler.attendanceSymbolDt.NewRow();
				dr[attendanceSymbolControler.col_baceID] = row.Field<long>(attendanceSymbolControler.col_baceID);
                dr[attendanceSymbolControler.col_AttendanceState] = row.Field<string>(attendanceSymbolControler.col_AttendanceState);
                dr[attendanceSymbolControler.col_DisplaySymbol] = row.Field<string>(attendanceSymbolControler.col_DisplaySymbol);
                dr[attendanceSymbolControler.col_PointNum] = row.Field<int>(attendanceSymbolControler.col_PointNum);
                dr[attendanceSymbolControler.col_OutputSymbol] = row.Field<string>(attendanceSymbolControler.col_OutputSymbol);
                dr[attendanceSymbolControler.col_dataUnitID] = dataunitID;
                dr[attendanceSymbolControler.col_rgb] = row.Field<string>(attendanceSymbolControler.col_rgb);
                attendanceSymbolControler.attendanceSymbolDt.Rows.Add(dr);
            }

        }
        public static void editAttendanceSymbolSetting(DataTable dt, DataView allDv, long dataunitID)
        {
            foreach (DataRow row in dt.Rows)
            {
                // The loop runs one step past the last view row, so num == allDv.Count means no
                // row with this baceID was found. Example: the view holds baceIDs 1 and 2 and the
                // source row has baceID 3. At num 0 and 1 nothing matches, num 2 equals Count, and
                // a new row is appended.
                for (int num = 0; num < allDv.Count + 1 ; num++)
                {
                    if (num ==allDv.Count)
                    {
                        // The appended row carries dataunitID, so the live view picks it up. A
                        // later source row with the same baceID then updates that row instead of
                        // appending another.
                        var dr = attendanceSymbolControler.attendanceSymbolDt.NewRow();
                        dr[attendanceSymbolControler.col_baceID] = row.Field<long>(attendanceSymbolControler.col_baceID);
                        dr[attendanceSymbolControler.col_AttendanceState] = row.Field<string>(attendanceSymbolControler.col_AttendanceState);
                        dr[attendanceSymbolControler.col_DisplaySymbol] = row.Field<string>(attendanceSymbolControler.col_DisplaySymbol);
                        dr[attendanceSymbolControler.col_PointNum] = row.Field<int>(attendanceSymbolControler.col_PointNum);
                        dr[attendanceSymbolControler.col_OutputSymbol] = row.Field<string>(attendanceSymbolControler.col_OutputSymbol);
                        dr[attendanceSymbolControler.col_dataUnitID] = dataunitID;
                        dr[attendanceSymbolControler.col_rgb] = row.Field<string>(attendanceSymbolControler.col_rgb);
                        attendanceSymbolControler.attendanceSymbolDt.Rows.Add(dr);
                        break;
                    }
                    else if (row.Field<long>(attendanceSymbolControler.col_baceID) == long.Parse(allDv[num][attendanceSymbolControler.col_baceID].ToString()))
                    {
                        // The stored baceID is compared by reading it through ToString and
                        // long.Parse, so it matches whether the column is typed long or string. An
                        // empty or non-numeric value throws FormatException. Writing through the
                        // DataRowView changes the row in attendanceSymbolDt itself and leaves
                        // baceID as it was.
                        allDv[num][attendanceSymbolControler.col_AttendanceState] = row.Field<string>(attendanceSymbolControler.col_AttendanceState);
                        allDv[num][attendanceSymbolControler.col_DisplaySymbol] = row.Field<string>(attendanceSymbolControler.col_DisplaySymbol);
                        allDv[num][attendanceSymbolControler.col_PointNum] = row.Field<int>(attendanceSymbolControler.col_PointNum);
                        allDv[num][attendanceSymbolControler.col_OutputSymbol] = row.Field<string>(attendanceSymbolControler.col_OutputSymbol);
                        allDv[num][attendanceSymbolControler.col_dataUnitID] = dataunitID;
                        allDv[num][attendanceSymbolControler.col_rgb] = row.Field<string>(attendanceSymbolControler.col_rgb);
                        break;
                    }
                }
            }
        }
        public static int getPointNum_FromAttendanceState ( DataTable targetDt, string AttendanceState)
        {
            int num = 0;
            // The query is deferred, so Count() and First() each scan the table. When a state
            // appears more than once, the first matching row in table order wins.
            var queryList = from count in targetDt.AsEnumerable()
                            where count.Field<string> (col_AttendanceState) == AttendanceState
                            select count.Field<int>(col_PointNum);
            if (queryList.Count() > 0)
            {
                // When no row matches, the result is 0. For example, looking up a state that is
                // not in the table returns 0, the same as a row whose PointNum is 0.
                num = queryList.First();
            }

            return num;
        }

        public static string getDisplaySymbol_FromAttendanceState(DataTable targetDt, string attendanceState)
        {
            var returnAttendanceStateStr = "";
            var queryList = from count in targetDt.AsEnumerable()
                            where count.Field<string>(col_AttendanceState) == attendanceState
                            select count.Field<string>(col_DisplaySymbol);
            // An empty string comes back when no row has this state. A null attendanceState
            // matches rows whose state cell is DBNull, because Field<string> reads DBNull as null.
            if (queryList.Count() > 0)
            {
                returnAttendanceStateStr = queryList.First();
            }

            return returnAttendanceStateStr;
        }

        public static string getAttendaneState_FromDisplaySymbol(DataTable targetDt, string displaySymbol)
        {
            var returnStr = "";
            var queryList = from count in targetDt.AsEnumerable()
                            where count.Field<string>(col_DisplaySymbol) == displaySymbol
                            select count.Field<string>(col_AttendanceState);
            // This is the reverse of the lookup above. The first row with this display symbol
            // gives its state, or an empty string comes back when none matches.
            if (queryList.Count() > 0)
            {
                returnStr = queryList.First();
            }

            return returnStr;
        }
        public static Dictionary<string, Color> getAttendanceStateColorDictionary(DataTable targetDt)
        {
            var returnDict = new Dictionary<string, Color>();
            foreach (DataRow dr in targetDt.Rows)
            {
                // The rgb cell must hold three comma-separated byte values; for example,
                // "255,128,0" gives R 255, G 128, B 0. A value above 255 throws OverflowException,
                // fewer than three parts throws IndexOutOfRangeException, and extra parts are
                // ignored.
                var rgbArray = dr.Field<string>(col_rgb).Split(',');
                Color c = Color.FromRgb(Byte.Parse(rgbArray[0]), Byte.Parse(rgbArray[1]), Byte.Parse(rgbArray[2]));
                // Dictionary.Add throws ArgumentException when two rows share a state, so each
                // AttendanceState has to be unique in the table passed in.
                returnDict.Add(dr.Field<string>(col_AttendanceState), c);
            }
            return returnDict;
        }

        public static Dictionary<string, Color> getAttendanceSymbolColorDictionary(DataTable targetDt)
        {
            var returnDict = new Dictionary<string, Color>();
            foreach (DataRow dr in targetDt.Rows)
            {
                var rgbArray = dr.Field<string>(col_rgb).Split(',');
                Color c = Color.FromRgb(Byte.Parse(rgbArray[0]), Byte.Parse(rgbArray[1]), Byte.Parse(rgbArray[2]));
                // The keys here are display symbols, so those have to be unique. The rgb text is
                // parsed by the same rules as in the state dictionary.
                returnDict.Add(dr.Field<string>(col_DisplaySymbol), c);
            }
            return returnDict;
        }

    }
}
