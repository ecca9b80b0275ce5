/*
 * Builds the custom-setting directory paths by delegating to
 * CustomSettingBL.CustomSettingDirectory, using either its default root or a caller-supplied root
 * save directory. Sheet paths are that directory with a "sheet" subfolder appended.
 */
using System.IO;

namespace CustomSettingIF {
    public class CustomSettingDirectory {
        public static string GetCustomSettingDirectoryPath() {
            return new CustomSettingBL.CustomSettingDirectory().DirectoryPath;
        }

        /// <summary>
        /// Private, so it is reachable only through the rooted sheet overload below.
        /// </summary>
        private static string GetCustomSettingDirectoryPath(string rootSaveDirectoryPath) {
            return new CustomSettingBL.CustomSettingDirectory(rootSaveDirectoryPath).DirectoryPath;
        }

        public static bool ExistsCustomSettingDirectoryPath() {
            return new CustomSettingBL.CustomSettingDirectory().Exists;
        }

		public static string GetCustomSheetDirectoryPath() {
			return Path.Combine(GetCustomSettingDirectoryPath(), "sheet");
		}

		public static string GetCustomSheetDirectoryPath(string rootSaveDirectoryPath) {
			return Path.Combine(GetCustomSettingDirectoryPath(rootSaveDirectoryPath), "sheet");
		}
	}
}
