/*
 * Holds one data folder path, taken from the RootSaveDirectoryPath user setting or passed in, and
 * reports on or creates that directory.
 */
using System;
using System.IO;
using Core;

namespace DataFolderBL
{
    public class DataFolder
    {
        private string folderPath;

        public string FolderPath{ get { return folderPath; } }

        public DataFolder() 
        {
            folderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
        }

        public DataFolder(string folderPath) 
        {
            this.folderPath = folderPath;
        }

        /// <summary>
        /// Reads the setting afresh rather than any instance path, so a DataFolder built from an
        /// explicit path does not affect this result.
        /// </summary>
        public static bool CheckIsSelected()
        {
            if (string.IsNullOrEmpty(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""))) {
                return false;
            }
            return true;
        }

        public bool FolderExists 
        {
            get {
                return Directory.Exists(folderPath);
            }
        }

        /// <summary>
        /// An empty path, as from an unset setting, makes FolderExists false and makes
        /// CreateDirectory throw ArgumentException.
        /// </summary>
        public void CreateDataFolder()
        {
            if ( !FolderExists) {
                Directory.CreateDirectory(folderPath);
                
            }
        }

        public static string GetDefaultDataFolderParent()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ScanetData");
        }
    }
}
