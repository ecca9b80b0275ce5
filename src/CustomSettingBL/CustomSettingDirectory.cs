/*
 * Locates the CustomSetting folder under a root save directory and, on construction, moves an
 * older copy of it into place. The root comes either from the RootSaveDirectoryPath user setting
 * or from the caller. Both constructors fix the path first and then run the migration, because the
 * migration tests Exists and so depends on that path. Afterwards callers check, create or delete
 * the folder through the path held here.
 */
using System;
using System.IO;

namespace CustomSettingBL
{
    /// <summary>
    /// Customsettingを展開するディレクトリ(CustomSetting)
    /// </summary>
    public class CustomSettingDirectory
    {
        // Customsettingが展開されたディレクトリ　
        private string directoryPath;

        // ディレクトリ名 
        private const string directoryName = "CustomSetting";



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomSettingDirectory()
        {

            // An empty or missing setting gives the relative path "CustomSetting", which is
            // resolved against the process working directory.
            directoryPath = Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), directoryName);

            checkExistsAndMove_OldSetting();
        }



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="rootSaveDirectoryPath"></param>
        public CustomSettingDirectory(string rootSaveDirectoryPath)
        {
            directoryPath = Path.Combine(rootSaveDirectoryPath, directoryName);

            checkExistsAndMove_OldSetting();
        }


        /// <summary>
        /// 旧設定の移行
        /// </summary>
        private void checkExistsAndMove_OldSetting()
        {
            // 移行先の設定があるのなら終了
            if (Exists)
            {
                // The target is already installed or migrated, so the old folder is left
                // untouched.
                return;
            }

            // 移行元の設定がなかったら終了
            string source = Path.Combine(Core.ConfigControler.GetUserConfigDirectoryPath(), directoryName);
            if (!Directory.Exists(source)) return;

            // 設定ファイルを移動
            Core.DirectoryCopier.CopyDirectory(source, directoryPath);

            //旧設定を退避
            string moveFileName = Path.Combine(Directory.GetParent(source).FullName, "_" + directoryName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            // Renaming the source to "_CustomSetting_" plus a timestamp, in the same parent, keeps
            // the old data but stops the next construction from copying it again.
            Directory.Move(source, moveFileName);
        }



        /// <summary>
        ///　Customsettingが展開されたディレクトリ
        /// </summary>
        public string DirectoryPath
        {
            get
            {
                return directoryPath;
            }
        }



        /// <summary>
        /// ディレクトリが存在しているかどうか
        /// </summary>
        public bool Exists
        {
            get
            {
                return System.IO.Directory.Exists(directoryPath);
            }
        }



        /// <summary>
        /// ディレクトリ作成
        /// </summary>
        public void CreateDirectory()
        {
            if (this.Exists)
            {
                return;
            }
            System.IO.Directory.CreateDirectory(directoryPath);
        }



        /// <summary>
        /// ディレクトリ削除
        /// </summary>
        public void RemoveDirectory()
        {
            if (!this.Exists)
            {
                return;
            }
            // The delete is recursive, so all files and subfolders go with it.
            System.IO.Directory.Delete(directoryPath, true);
        }




    }
}
