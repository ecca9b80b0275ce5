/*
 * Holder for the frameless writing areas of one tab: a name, a tab index and the rectangles
 * grouped by layer order in a SortedDictionary, so enumerating CreateRectangles visits layers in
 * ascending key order. The properties read and write their backing fields with no checks.
 */
using System.Collections.Generic;

namespace BeldeBex
{
    /// <summary>
    /// 枠なし記述欄管理クラス
    /// </summary>
    public class FrameLessRec
    {
        #region クラスメンバー
        /// <summary>
        /// タブ単位設定名
        /// </summary>
        private string _tabRecName = "";
        /// <summary>
        /// 枠なし記述欄管理記憶
        /// KEY    ： レイヤーの順序
        /// </summary>
        private SortedDictionary<int, List<createRectangle>> _createRectangles = new SortedDictionary<int, List<createRectangle>>();
        /// <summary>
        /// タブインデックス
        /// </summary>
        private int _tabIndex = 0;

        #endregion
    
        /// <summary>
        /// 記述欄集合体名
        /// </summary>
        public string TabRecName
        {
            get
            {
                return _tabRecName;
            }
            set
            {
                _tabRecName = value;
            }
        }
        /// <summary>
        /// 矩形属性集合
        /// </summary>
        public SortedDictionary<int, List<createRectangle>> CreateRectangles
        {
            get
            {
                return _createRectangles;
            }
            // The setter replaces the whole dictionary, so lists held by the previous one can no
            // longer be reached through this object.
            set
            {
                _createRectangles = value;
            }
        }
        /// <summary>
        /// タブインデックス
        /// プロパティ
        /// </summary>
        public int TabInex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                _tabIndex = value;
            }
        }
    }




}
