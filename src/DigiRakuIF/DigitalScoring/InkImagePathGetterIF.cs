/*
 * Resolves and saves ink image files through InkImagePathGetterBL, either once for a full saved
 * path or through one instance per image directory.
 */
using System.IO;
using DigiRakuBL;

namespace DigitalScoring
{
    public class InkImagePathGetterIF
    {
        /// <summary>
        /// Separate from the local of the same name in the static GetFilePath, which never touches
        /// this field.
        /// </summary>
        InkImagePathGetterBL inkImagePathGetter;

        public static string GetFilePath(string savedFilePath)
        {
            // Splits the path, e.g. C:\data\a.png into directory C:\data and file name a.png, and
            // builds a business object for that directory only.
            InkImagePathGetterBL inkImagePathGetter = new InkImagePathGetterBL(System.IO.Path.GetDirectoryName(savedFilePath));
            return inkImagePathGetter.GetFilePath(Path.GetFileName(savedFilePath));
        }

        public InkImagePathGetterIF(string imageFileDirectoryPath)
        {
            inkImagePathGetter = new InkImagePathGetterBL(imageFileDirectoryPath);
        }

        public string CreateTempFilePath(string targetFileName)
        {
            return inkImagePathGetter.CreateTempFilePath(targetFileName);
        }

        //Windows保存前に一時ファイルを削除する
        public void DeleteTempFiles()
        {
            inkImagePathGetter.DeleteTempFiles();
        }

        //画像保存処理
        public void SaveFile()
        {
            inkImagePathGetter.SaveFile();
        }
    }
}
