/*
 * Records the path of CustomSetting.sssetting in a given components directory and whether that
 * file existed at construction; Exists is that snapshot and is not checked again later.
 */
using System.IO;

namespace CustomSettingBL
{
    public class InstalledCustomSetting
    {
        private string filePath;
        public string FilePath {
            get {
                return this.filePath;
            }
        }

        private bool exists;
        public bool Exists {
            get {
                return this.exists;
            }
        }


        public InstalledCustomSetting( string applicationComponentsDirectory ) {
            this.filePath = Path.Combine( applicationComponentsDirectory, "CustomSetting.sssetting" );
            this.exists = File.Exists( this.filePath );
        }
    }
}
