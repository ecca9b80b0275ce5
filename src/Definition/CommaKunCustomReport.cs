/*
 * Loads one custom report's settings from a .sssetting XML file into a DataSet, and exposes its
 * version and options. The constructor picks the file, reads it with its embedded schema, and then
 * derives the version. Option lookups such as WaitForReporterAppExit scan the loaded "option"
 * table again on each call.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
namespace Definition
{
    public class CommaKunCustomReport
    {
        /// <summary>
        /// Holds every table read from the settings file; setVersion and getOptionValue look up
        /// tables in it by name.
        /// </summary>
        DataSet settingDs;
        int settingVersion;
        string customReportName;


        public DataSet SettingDs
        { get { return settingDs; } }

        public int SettingVersion
        { get { return settingVersion; } }

        public string CustomReportName
        { get { return customReportName; } }

        public CommaKunCustomReport(string customSettingDirectoryPath, string customReportName)
        {
            this.customReportName = customReportName;
            // The copy under the application's Components\CustomReports folder wins;
            // customSettingDirectoryPath is only tried when that file is absent.
            string settingDir = Path.Combine(Path.Combine(System.Windows.Forms.Application.StartupPath, "Components"), "CustomReports");
            string fileName = customReportName + ".sssetting";
            string path = System.IO.Path.Combine(settingDir, fileName);
            if (!File.Exists(path))
            {
                path = System.IO.Path.Combine(customSettingDirectoryPath, customReportName + ".sssetting");
            }
            settingDs = new DataSet();
            // ReadSchema takes the column types from the schema inside the file; a missing
            // fallback file makes ReadXml throw.
            settingDs.ReadXml(path, XmlReadMode.ReadSchema);
            setVersion();
        }

        void setVersion()
        {
            if (settingDs.Tables.Contains("version"))
            {
                DataTable vt = settingDs.Tables["version"];
                // Only the first cell of the first row is used. For example, a cell holding "3"
                // gives version 3; text that is not an integer throws.
                settingVersion = int.Parse(vt.Rows[0][0].ToString());
            }
            else
            {
                // A file with no "version" table counts as version 0.
                settingVersion = 0;
            }
        }

        string getOptionValue(string optionName)
        {
            if (settingDs.Tables.Contains("option"))
            {
                DataTable optDt = settingDs.Tables["option"];
                // The first row whose optionName matches wins, so later duplicates are ignored.
                foreach (DataRow dr in optDt.Rows)
                {
                    if (dr["optionName"].ToString() == optionName)
                    {
                        return dr["optionValue"].ToString();
                    }
                }

            }
            // Null means either that there is no option table or that no row has this name.
            return null;
        }

        public bool WaitForReporterAppExit()
        {
            string rtrnStr = getOptionValue("waitForExit");
            if (string.IsNullOrEmpty(rtrnStr))
            {
                // A missing or empty option means wait.
                return true;
            }
            // bool.Parse accepts "true" or "false" in any case; any other text throws
            // FormatException.
            return bool.Parse(rtrnStr);
        }
    }
}
