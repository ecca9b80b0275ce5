using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Definition;
using Microsoft.VisualBasic;

namespace CommonReaderUI
{
    /// <summary>
    /// 読み取りグループ毎の読み取り結果(帳票別の正常読み取り件数と読み取りエラーの画像)を表示するパネル
    /// </summary>
    public partial class UcReadResultPanel : UserControl
    {
        // 表示するグループ番号
        private int groupNo;
        // 正常読み取り件数
        private int successCount;
        // 帳票別の正常読み取り件数
        private Dictionary<string, int> successCountBySheetType = new Dictionary<string, int>();
        // 読み取りエラーになった画像ファイルの行
        private DataRow[] errorRows = new DataRow[0];

        public UcReadResultPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 読み取り結果をセットする
        /// </summary>
        /// <param name="groupNo">グループ番号</param>
        /// <param name="successCount">正常読み取り件数</param>
        /// <param name="successCountBySheetType">帳票別の正常読み取り件数</param>
        /// <param name="errorRows">読み取りエラーの画像ファイルの行</param>
        /// <param name="isErrorRowNull">errorRowsがnullか</param>
        /// <param name="isSuccessCountBySheetTypeNull">successCountBySheetTypeがnullか</param>
        public void setReadResult(int groupNo, int successCount, Dictionary<string, int> successCountBySheetType, DataRow[] errorRows, bool isErrorRowNull, bool isSuccessCountBySheetTypeNull)
        {
            this.groupNo = groupNo;
            this.successCount = successCount;
            // 次の読み取りで読み取り側の辞書が作り直されても表示が変わらないよう写しを持つ
            this.successCountBySheetType = isSuccessCountBySheetTypeNull ? new Dictionary<string, int>() : new Dictionary<string, int>(successCountBySheetType);
            // The error rows are kept as the same array, unlike the dictionary, so edits to those
            // DataRow objects appear on the next redraw.
            this.errorRows = isErrorRowNull ? new DataRow[0] : errorRows;
        }

        /// <summary>
        /// セットされた読み取り結果をツリーに描く
        /// </summary>
        public void drawTreeView()
        {
            // The group number is shown in full-width digits under Japanese locale 1041; for
            // example 12 becomes "１２".
            lblGroupName.Text = "グループ" + Strings.StrConv(groupNo.ToString(), VbStrConv.Wide, 1041) + "の読み取り結果";

            // The rebuild sits between BeginUpdate and EndUpdate so the tree repaints once, and
            // Clear lets repeated calls replace the nodes instead of adding to them.
            tvReadResult.BeginUpdate();
            tvReadResult.Nodes.Clear();

            TreeNode successNode = tvReadResult.Nodes.Add("正常読み取り：" + successCount + "件");
            foreach (KeyValuePair<string, int> sheetTypeCount in successCountBySheetType)
            {
                successNode.Nodes.Add(sheetTypeCount.Key + "：" + sheetTypeCount.Value + "件");
            }

            TreeNode errorNode = tvReadResult.Nodes.Add("読み取りエラー：" + errorRows.Length + "件");
            foreach (DataRow errorRow in errorRows)
            {
                // readErrorType must hold a long; Field<long> throws on DBNull or on any other
                // boxed type.
                string message = ReadErrorMessage.GetReadErrorMessage((Enums.ReadErrorType)errorRow.Field<long>("readErrorType"));
                string fileName = errorRow.Field<string>("fileName");
                // An empty message shows the file name alone, without empty brackets.
                errorNode.Nodes.Add(message == "" ? fileName : fileName + "（" + message + "）");
            }

            tvReadResult.ExpandAll();
            tvReadResult.EndUpdate();
        }
    }
}
