/*
 * Picks the key property names for examinee data from a list of roster entities: the first entity
 * whose GetKeyPropertyNameList returns a non-empty list wins. If none does, the result is the last
 * entity's empty list, or a new empty list when no entities are passed.
 */
using System.Collections.Generic;

namespace ReportCreatorBL
{
    /// <summary>
    /// 親パスリストからキー列名リストを作成
    /// </summary>
    internal class NamelistsKeyPropertyNamelistCreator
    {
        /// <summary>
        /// NamelistEntityのリストから、
        /// 受験者データのキープロパティ出力列名
        /// </summary>
        /// <param name="namelistEntityList"></param>
        public List<string> Create_Namelist_KeyPropertyNameList(List<Definition.NamelistEntity> namelistEntityList)
        {
            List<string> keyPropertyNameList = new List<string>();

            foreach (Definition.NamelistEntity namelistEntity in namelistEntityList)
            {
                keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();
                if (keyPropertyNameList.Count > 0)
                {
                    break;
                }
            }
            return keyPropertyNameList;
        }
    }
}
