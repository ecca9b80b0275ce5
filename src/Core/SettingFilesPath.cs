/*
 * Builds the schema file path from the folder of the executing assembly, not the current
 * directory, so the result does not depend on where the program was started.
 */
using System.IO;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// 実行ファイルの隣のComponentsフォルダにある設定ファイルのパスを返すクラスです。
    /// </summary>
    public static class SettingFilesPath
    {
        /// <summary>
        /// 帳票情報(SheetInfo)DataSetのスキーマファイルのパス
        /// </summary>
        public static string GetSheetInfoSchemaFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Components", "SheetInfoSchema.xsd");
        }
    }
}
