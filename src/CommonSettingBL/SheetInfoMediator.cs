/*
 * Declares an internal class whose ImportSheetInfo ignores targetFullPath and returns a new, empty
 * DataSet on every call.
 */
using CommonXDAO;
using Core;
using static Core.BaseDAO;
using Definition;
using Microsoft.VisualBasic;
using System.Data;
using System.Windows.Forms;

namespace CommonSettingBL
{
    /// <summary>
    /// シートファイル画像補正取り込み処理とシートファイルダウンロード処理に関わるビジネスロジック
    /// </summary>
    internal class SheetInfoMediator
    {
        public DataSet ImportSheetInfo(string targetFullPath)
        {
            return new DataSet();
        }
    }
}
