/*
 * Declares the state shared by every part of ReadSettingEntity: the settings DataSet that all
 * accessors read and write, and the kana dictionaries loaded from XML files.
 */
using System.Collections.Generic;
using System.Data;
using Core;
using static Definition.Enums;
using CommonXDAO;

namespace Definition
{
    //read_sheetいかパーシャルクラス化^^;
    //save/loadメソッドとupdateメソッドを別ファイルに改定
    public partial class ReadSettingEntity
    {
        /// <summary>
        /// テンポラリフォルダ名
        /// </summary>
        private const string fixedTempFolderName = "tmpWork"; //固定値

        /// <summary>
        /// Assigned only in the constructor, and used directly by every accessor.
        /// </summary>
        private DataSet readSettingDataSet;

        private Dictionary<string, string> areaValueKanaDictionary;

        private Dictionary<string, string> areaValueKanaDictionary2;

        private Dictionary<string, string> areaValueKanaDictionary3;

        private Dictionary<string, string> areaValueKanaDictionary4;

        /// <summary>
        /// Filled by GetAreaValueKanaDakuten on each call, not by the constructor.
        /// </summary>
        private Dictionary<string, string> areaValueKanaDakuten;
    }
}
