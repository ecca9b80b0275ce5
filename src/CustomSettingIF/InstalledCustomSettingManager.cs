/*
 * Imports the setting file shipped in the components directory, but only when that file exists and
 * no custom setting is already imported.
 */
using CustomSettingBL;

namespace CustomSettingIF {
    public class InstalledCustomSettingManager {
        public void SetInstalledCustomSetting( string applicationRootSaveDirectory, string applicationComponentsDirectory ) {
            InstalledCustomSetting installedCustomSetting = new InstalledCustomSetting( applicationComponentsDirectory );
            if( installedCustomSetting.Exists ) {
                ImporterModel importer = new ImporterModel( applicationRootSaveDirectory );
                // An existing import wins, so it is never replaced by the bundled file.
                if( importer.IsImported() ) {
                    return;
                }
				// The result of the import is discarded.
				importer.RemoveAndImport( installedCustomSetting.FilePath );
			}
        }
    }
}
