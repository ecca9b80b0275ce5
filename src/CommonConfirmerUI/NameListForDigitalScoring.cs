using Definition;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 数字リストを置き換える時に使うデータの構造体
    /// </summary>
    public struct digitDataForDM
    {
        /// <summary>
        /// 書き換えに使用するインデックス
        /// </summary>
        public int digitIdx;
        /// <summary>
        /// 過去に数字入力で置き換えた文字列 後で全角へ置き換える為
        /// </summary>
        public string lastReplaceStr;
        /// <summary>
        /// 選択肢から選択した文字列  全角文字で帰ってくるので半角に置き換える
        /// </summary>
        public char[] selectionStrList;
        /// <summary>
        /// 文字の上書きに用いる 入力置き換えをやめる場合は初期化します
        /// </summary>
        public string ReplaceStr;
    }

    // 解答を置き換える際に使うデータの構造体
    public struct markValueReplaceDM
    {
        /// <summary>
        /// 解答のテキストボックス
        /// </summary>
        public TextBox txtBox;
        /// <summary>
        /// 解答の横に並んでいる楕円群
        /// </summary>
        public List<GroupBox> gpbList;
        /// <summary>
        /// 置き換え後の楕円群
        /// </summary>
        public string tmpTxt;
        /// <summary>
        /// 解答の最大文字数
        /// </summary>
        public int maximumDigit;
        /// <summary>
        /// 何個覗き終わったか
        /// </summary>
        public int cIdx;
        /// <summary>
        /// 置き換え文字に「?」が含まれているか
        /// </summary>
        public bool existQuestionMark;
    }
}
